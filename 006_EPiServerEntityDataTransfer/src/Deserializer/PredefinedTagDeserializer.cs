/*
 * Rebuilds a predefined tag from transfer data, reusing an existing one when the target type
 * already has a predefined tag with the same tag name. The tag and the category list are read
 * through the context first. Then the handler's predefined tags for the type are scanned. Only
 * when none match is a new predefined tag added, its categories attached and the handler asked to
 * update it.
 */
using System;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Categories;
using EPiServer.Common.Tags;
using EPiServer.Common.Cache;
using System.Collections.Generic;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="PredefinedTag"/>
    /// </summary>
    public class PredefinedTagDeserializer : IEntityDeserializer
    {
        private TagHandler _tagHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="PredefinedTagDeserializer"/>.
        /// </summary>
        /// <param name="tagHandler"></param>
        public PredefinedTagDeserializer(TagHandler tagHandler)
        {
            if (tagHandler == null)
            {
                throw new ArgumentNullException("tagHandler");
            }

            _tagHandler = tagHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="PredefinedTag"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            var tag = (ITag)context.Deserialize("Tag");
            IList<ICategory> categoryList = new List<ICategory>();
            // Categories are collected here even when a matching existing tag is returned below;
            // in that case they are not applied.
            context.DeserializeCollection("Categories", c => {categoryList.Add((ICategory)c);});

            var type = context.RequiredValue<Type>("Type");

            var predefinedTags = _tagHandler.GetPredefinedTags(type, null, null);

            foreach (IPredefinedTag entity in predefinedTags)
            {
                // Matching is by tag name only. The first match is returned unchanged, so its
                // categories are not updated from the source data.
                if (entity.Tag.Name == tag.Name)
                {
                    return entity;
                }
            }

            IPredefinedTag target = new PredefinedTag(tag, type);
            // The object returned by AddPredefinedTag is cloned, and it is the copy that gets the
            // categories and is passed to UpdatePredefinedTag below.
            target = (IPredefinedTag)((ICloneable)_tagHandler.AddPredefinedTag(target)).Clone();
            // Repeated categories are dropped using the categories' own equality, e.g. [A, B, A]
            // becomes [A, B], so each is added once.
            categoryList = categoryList.Distinct().ToList();

            foreach (ICategory cat in categoryList)
            {
                target.Categories.Add(cat);
            }
            
            // The update call is made only when at least one category was attached; with none, the
            // freshly added tag is returned as is.
            if (categoryList.Count > 0)
            {
                _tagHandler.UpdatePredefinedTag(target);
            }
            return target;
        }
    }
}
