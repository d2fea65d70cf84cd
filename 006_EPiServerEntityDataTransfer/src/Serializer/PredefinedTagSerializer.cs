using System;
using System.Collections.Generic;
using EPiServer.Common;
using EPiServer.Common.Categories;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="PredefinedTag"/>
    /// </summary>
    public class PredefinedTagSerializer : IEntitySerializer, IGetEntities
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            IPredefinedTag predefinedTag = (IPredefinedTag) value;
            context.Serialize("Tag", predefinedTag.Tag);
            context.SerializeCollection("Categories", predefinedTag.Categories);
            // The type is written as an invariant string, which the deserializer reads back as a
            // Type.
            context.WriteNameValue("Type", context.ToInvariantString(predefinedTag.Type));
        }

        /// <summary>
        /// Gets all entites of current <see cref="IEntitySerializer"/> associated type.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IEntity> GetAll()
        {
            // Predefined tags are exported for every type that can be extended as taggable.
            var types = ImplementationModule.GetExtendableTypes(typeof(ITaggableEntity));
            if (types != null)
            {
                foreach (var type in types)
                {
                    var predefinedTags = TagHandler.Instance.GetPredefinedTags(type, null, null);
                    if (predefinedTags != null)
                    {
                        foreach (var predefinedTag in predefinedTags)
                        {
                            yield return predefinedTag;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns types of items current <see cref="IEntitySerializer"/> depends on.
        /// Used to ensure serialization order in conjunction with the <see cref="ISerializerContext"/>.
        /// </summary>
        public IEnumerable<Type> DependOn()
        {
            // No dependencies are declared, so the tags and categories are written inline instead.
            yield break;
        }
    }
}
