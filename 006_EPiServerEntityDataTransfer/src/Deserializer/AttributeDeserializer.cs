/*
 * Rebuilds an attribute from a deserializer context, reusing an existing attribute with the same
 * name on the same entity type instead of adding a duplicate. A new attribute is added through the
 * handler first, then its choices are read from the Choices collection and stored with a final
 * update.
 */
using System;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Attributes;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializes data from a serializer context.
    /// </summary>
    public class AttributeDeserializer : IEntityDeserializer
    {
        private AttributeHandler _attributeHandler;

        /// <summary>
        /// Creates a new instance of the deserializer. 
        /// </summary>
        /// <param name="attributeHandler"></param>
        public AttributeDeserializer(AttributeHandler attributeHandler)
        {
            if (attributeHandler == null)
            {
                throw new ArgumentNullException("attributeHandler");
            }

            _attributeHandler = attributeHandler;
        }

        /// <see cref="IEntityDeserializer.Deserialize"/>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string name = context.RequiredValue<string>("Name");
            System.Type entityType = context.RequiredValue<System.Type>("EntityType");
            System.Type dataType = context.RequiredValue<System.Type>("DataType");

            IAttribute attribute = new Common.Attributes.Attribute(name, entityType, dataType);

            // Matching is by exact, case-sensitive name within the entity type; when one is found,
            // the serialized choices are not read and the existing attribute is returned
            // unchanged.
            var existingAttribute = _attributeHandler.GetAttributes(attribute.EntityType).Where(i => i.Name == attribute.Name).FirstOrDefault();
            if (existingAttribute != null)
            {
                return existingAttribute;
            }

            // The attribute returned by AddAttribute replaces the local one, so the choices below
            // attach to the added instance.
            attribute = _attributeHandler.AddAttribute(attribute);

            context.DeserializeCollection("Choices", () =>
                                                         {
                                                             string choiceName = context.RequiredValue<string>("Text");
                                                             // Each Value is parsed back to the attribute's data
                                                             // type with invariant culture, the same culture the
                                                             // serializer used to write it.
                                                             object value = context.ParseInvariant(dataType, context.RequiredValue<string>("Value"));

                                                             var choice = new AttributeValueChoice(attribute, choiceName, value);
                                                             attribute.Choices.Add(choice);
                                                         });

            // The update receives a clone of the attribute that now carries the choices.
            _attributeHandler.UpdateAttribute((IAttribute)((ICloneable)attribute).Clone());
            return attribute;
        }
    }
}
