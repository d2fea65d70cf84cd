/*
 * Supplies the shared metadata step for entity serializers: attributes, tags and categories, each
 * written only when the entity implements the matching interface. Attribute values are flattened
 * into name/value string pairs, one pair per value, using the context's invariant string form.
 * These pairs are then written as an AttributeValues collection of Attribute and Value entries.
 * Subclasses call SerializeCommonMetadata after their own fields and may override either virtual
 * method.
 */
using System.Collections.Generic;

using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Categories;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Base class for implementing <see cref="IEntitySerializer"/> which handles serialization of common metadata like:
    /// <para>
    /// <list type="bullet">
    /// <item><see cref="IAttributeExtendableEntity">Attributes</see></item>
    /// <item><see cref="ITaggableEntity">Tags</see></item>
    /// <item><see cref="ICategorizableEntity">Categories</see></item>
    /// </list>
    /// </para>
    /// </summary>
    public class EntitySerializerBase
    {
        /// <summary>
        /// Serializes common metadata using <paramref name="context"/> and <paramref name="entity"/>.
        /// </summary>
        /// <param name="context">Current serialization context.</param>
        /// <param name="entity">Entity holding common metadata.</param>
        protected virtual void SerializeCommonMetadata(ISerializerContext context, IEntity entity)
        {
            // Sections are written in the same order that
            // EntityDeserializerBase.DeserializeCommonMetadata reads them: attributes, then tags,
            // then categories.
            var attributable = entity as IAttributeExtendableEntity;
            if (attributable != null)
            {
                SerializeAttributeValues(context, attributable);
            }

            var taggable = entity as ITaggableEntity;
            if (taggable != null)
            {
                // Tags are written as a collection of entities rather than name/value pairs; the
                // deserializer adds each one back as an EntityTag.
                context.SerializeCollection("Tags", taggable.Tags);
            }

            var categorizeable = entity as ICategorizableEntity;
            if (categorizeable != null)
            {
                // Categories are likewise written as an entity collection, which the deserializer
                // adds back to the entity's Categories.
                context.SerializeCollection("Categories", categorizeable.Categories);
            }

        }

        /// <summary>
        /// Serializes <see cref="IAttributeExtendableEntity">attributes</see> using <paramref name="context"/> and <paramref name="attributedEntity"/>.
        /// </summary>
        /// <param name="context">Current serialization context.</param> 
        /// <param name="attributedEntity">Entity holding attributes.</param>
        protected virtual void SerializeAttributeValues(ISerializerContext context, IAttributeExtendableEntity attributedEntity)
        {
            // A null entity writes nothing. Because this check comes before the context check, a
            // null context with a null entity does not throw.
            if (attributedEntity == null)
            {
                return;
            }

            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }
                // Each value becomes its own pair, so a multi-valued attribute yields several
                // pairs with the same name, e.g. ("Color", "red") and ("Color", "blue"). The
                // deserializer regroups these by name.
                List<KeyValuePair<string, string>> attributeValueCollection = new List<KeyValuePair<string, string>>();
                foreach (var attribute in attributedEntity.GetAttributes())
                {
                    // An attribute with no values adds no pairs and so does not appear in the
                    // output.
                    var attributeValues = attributedEntity.GetAttributeValues<object>(attribute.Name);
                    foreach (var attributeValue in attributeValues)
                    {
                        KeyValuePair<string, string> temp = new KeyValuePair<string, string>(attribute.Name,
                                                           context.ToInvariantString(attributeValue));
                        attributeValueCollection.Add(temp);
                    }
                }

                // The callback receives each item as object, so it is cast back to the pair before
                // its key and value are written.
                context.SerializeDataCollection<KeyValuePair<string, string>>("AttributeValues", attributeValueCollection,
                                 attributeValue =>
                                 {
                                     KeyValuePair<string, string> attributeValueKeyValuePairTemp
                                         = (KeyValuePair<string, string>)attributeValue;
                                     context.WriteNameValue("Attribute", attributeValueKeyValuePairTemp.Key);
                                     context.WriteNameValue("Value", attributeValueKeyValuePairTemp.Value);
                                 });

        }
    }
}
