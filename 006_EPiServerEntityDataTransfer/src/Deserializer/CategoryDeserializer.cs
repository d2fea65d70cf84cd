/*
 * Resolves a serialized category to an existing one with the same name under the same parent, or
 * builds a new Category with that parent when none matches; the new category is not saved here.
 */
using System;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Categories;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializes a category.
    /// </summary>
    public class CategoryDeserializer : IEntityDeserializer
    {
        private CategoryHandler _categoryHandler;

        /// <summary>
        /// Creates a new instance of the deserializer.
        /// </summary>
        /// <param name="categoryHandler"></param>
        public CategoryDeserializer(CategoryHandler categoryHandler)
        {
            if (categoryHandler == null)
            {
                throw new ArgumentNullException("categoryHandler");
            }

            _categoryHandler = categoryHandler;
        }

        /// <see cref="IEntityDeserializer.Deserialize"/>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string name = context.RequiredValue<string>("Name");
            // The parent is deserialized first, so a nested category's parent is resolved before
            // the name lookup; a null parent sends the search to the parameterless category list.
            ICategory parent = (ICategory)context.Deserialize("Parent");

            IEntity entity = GetCategory(name, parent);

            if (entity == null)
            {
                entity = new Category(name)
                                               {
                                                   Parent = parent
                                               };
            }

            return entity;
        }

        private ICategory GetCategory(string categoryName, ICategory parentCategory)
        {
            // With no parent, the parameterless GetCategories list is searched; otherwise only the
            // list the handler returns for that parent.
            var collection = parentCategory == null ? _categoryHandler.GetCategories() : _categoryHandler.GetCategories(parentCategory);
            // Names compare ordinally ignoring case, so "News" matches "news"; if several match,
            // the first one wins.
            return collection.Where(c => string.Equals(c.Name, categoryName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }
    }
}
