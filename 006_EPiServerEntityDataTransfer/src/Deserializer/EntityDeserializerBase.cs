using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Categories;
using EPiServer.Common.Security;
using EPiServer.Common.Tags;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Base class for implementing <see cref="IEntityDeserializer"/> which handles deserialization of common metadata like:
    /// <para>
    /// <list type="bullet">
    /// <item><see cref="IAttributeExtendableEntity">Attributes</see></item>
    /// <item><see cref="ITaggableEntity">Tags</see></item>
    /// <item><see cref="ICategorizableEntity">Categories</see></item>
    /// </list>
    /// </para>
    /// </summary>
    public class EntityDeserializerBase
    {
        /// <summary>
        /// Deserializes <paramref name="entity"/> common metadata <see cref="IAttributeExtendableEntity">attributes</see>,
        /// <see cref="ITaggableEntity">tags</see> and <see cref="ICategorizableEntity">categories</see>
        /// using current <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Current deserialization context.</param>
        /// <param name="entity">Entity which metadata should be set.</param>
        /// <param name="author">Author used for current deserialization context.</param>
        protected virtual void DeserializeCommonMetadata(IDeserializerContext context, IEntity entity, IAuthor author)
        {
            // Each metadata kind is applied only when the entity implements the matching
            // interface. Other entities are skipped without error.
            var attributable = entity as IAttributeExtendableEntity;
            if (attributable != null)
            {
                DeserializeAttributeValues(context, attributable);
            }

            var taggable = entity as ITaggableEntity;
            if (taggable != null)
            {
                DeserializeTags(context, taggable, author);
            }

            var categorizeable = entity as ICategorizableEntity;
            if (categorizeable != null)
            {
                DeserializeCategories(context, categorizeable);
            }


        }

        /// <summary>
        /// Deserializes <see cref="IAttributeExtendableEntity">attributes</see>
        /// using current <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Current deserialization context.</param>
        /// <param name="attributedEntity">Entity which attribute values should be set.</param>
        protected virtual void DeserializeAttributeValues(IDeserializerContext context, 
            IAttributeExtendableEntity attributedEntity)
        {
            Dictionary<string, IAttribute> validAttributes = null;

            // Attribute name -> Attribute value(s)
            IDictionary<string, IList<object>> attributeValuesCollection = new Dictionary<string, IList<object>>();

            context.DeserializeCollection("AttributeValues", () =>
            {
                // The attribute list is fetched lazily and only once, so an entity with no
                // serialized values never has its attributes loaded.
                if (validAttributes == null)
                {
                    // ToDictionary throws if two attributes share a name.
                    validAttributes = attributedEntity.GetAttributes().ToDictionary(a => a.Name);
                }

                string attributeName = context.RequiredValue<string>("Attribute");
                string attributeValue = context.RequiredValue<string>("Value");

                IAttribute part;

                // Attribute names that the target entity does not define are silently ignored.
                if (validAttributes.TryGetValue(attributeName, out part))
                {
                    // Values are parsed with the invariant culture to match how the serializer
                    // wrote them.
                    object value = context.ParseInvariant(part.DataType.Type, attributeValue);

                    // One attribute can appear several times, once per value, so its values are
                    // gathered into a list.
                    if (attributeValuesCollection.ContainsKey(attributeName))
                    {
                        attributeValuesCollection[attributeName].Add(value);
                    }
                    else
                    {
                        attributeValuesCollection.Add(attributeName, new List<object>() { value });
                    }
                }
            });

            
            // Attributes exist on Category... 
            // And can only be set on the entity if the entity belongs to the Category.
            foreach (var entryItem in attributeValuesCollection)
            {
                // Every key was checked against validAttributes while collecting, so this lookup
                // cannot miss. validAttributes is non-null whenever the collection holds any
                // entries.
                IAttribute existingAttribute = validAttributes[entryItem.Key];

                // Make sure to only apply the source attribute value if it's allowed by the current target choices, when any are defined.
                var existingChoices = GetExistingChoiceValue(existingAttribute).ToList();
                var actualAttributeValues = existingChoices.Count == 0
                                            ? entryItem.Value.ToList()
                                            : existingChoices
                                            .Intersect(entryItem.Value)
                                            .ToList();

                attributedEntity.SetAttributeValue(entryItem.Key, actualAttributeValues);
            }
        }

        /// <summary>
        /// Deserializes <see cref="ITaggableEntity">tags</see>
        /// using current <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Current deserialization context.</param>
        /// <param name="taggable">Entity which tags should be set.</param>
        /// <param name="author">Author for the tags.</param>
        protected virtual void DeserializeTags(IDeserializerContext context, ITaggableEntity taggable, IAuthor author)
        {
            context.DeserializeCollection("Tags", tag =>
            {
                // Each tag is attached with the entity's author, so the source tagger is not kept.
                taggable.EntityTags.Add(new EntityTag((ITag)tag, null, author));
            });
        }

        /// <summary>
        /// Deserializes <see cref="ICategorizableEntity">categories</see>
        /// using current <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Current deserialization context.</param>
        /// <param name="categorizable">Entity which categories should be set.</param>
        protected virtual void DeserializeCategories(IDeserializerContext context, ICategorizableEntity categorizable)
        {
            context.DeserializeCollection("Categories", category =>
            {
                // Categories are added to the existing ones; nothing is cleared first, so an
                // existing entity may end up with duplicates.
                categorizable.Categories.Add((ICategory)category);
            });
        }

        /// <summary>
        /// Retrieves the possible values for certain <see cref="IAttribute">attribute</see>.
        /// </summary>
        /// <param name="existingAttribute"></param>
        /// <returns></returns>
        private IEnumerable<object> GetExistingChoiceValue(IAttribute existingAttribute)
        {
            foreach (var choice in existingAttribute.Choices)
            {
                // Choice values are boxed objects, so the Intersect above compares them with
                // object equality. Parsed values must have the same runtime type as the choices to
                // match.
                yield return choice.GetValue<object>();
            }
        }
    }
}
