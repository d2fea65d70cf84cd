/*
 * Writes a category's name and parent, and enumerates the category tree for export. GetAll starts
 * from the handler's parameterless category list and walks it depth first, yielding each category
 * before its children, with no declared dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Categories;
using EPiServer.Common.Data;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Receives a EPiServer category and serializes the data from it.
    /// </summary>
    public class CategorySerializer : IEntitySerializer, IGetEntities
    {
        private CategoryHandler _categoryHandler;

        /// <summary>
        /// Creates a new instance of the deserializer. 
        /// </summary>
        public CategorySerializer(CategoryHandler categoryHandler)
        {
            if (categoryHandler == null)
            {
                throw new System.ArgumentNullException("categoryHandler");
            }

            _categoryHandler = categoryHandler;
        }

        /// <see cref="IEntitySerializer.Serialize"/>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            var category = (ICategory)value; 
            context.WriteNameValue("Name", category.Name);
            // The parent is written as a nested entity, which CategoryDeserializer turns back into
            // the parent it uses for its name lookup.
            context.Serialize("Parent", category.Parent);
        }

        /// <see cref="IGetEntities.GetAll"/>
        public IEnumerable<IEntity> GetAll()
        {
            return GetAllCategories(_categoryHandler.GetCategories());

        }

        /// <summary>
        /// Pre-order recursion: for A with children B and C, and B with child D, the order is A, B,
        /// D, C, so each parent comes out before its children.
        /// </summary>
        private IEnumerable<IEntity> GetAllCategories(CategoryCollection categories)
        {
            foreach (ICategory category in categories)
            {
                yield return category;

                // A null Children list ends that branch.
                if (category.Children != null)
                {
                   foreach (IEntity childCategory in GetAllCategories(category.Children))
                   {
                       yield return childCategory;
                   }
                }
            }
        }

        /// <see cref="IGetEntities.DependOn"/>
        public IEnumerable<System.Type> DependOn()
        {
            yield break;
        }
    }
}
