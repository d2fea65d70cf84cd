/*
 * Writes an attribute's name, entity type, data type and value choices to a serializer context,
 * and enumerates the attributes of each attribute-extendable type for export. DependOn yields
 * nothing, so attributes declare no prerequisite types.
 */
using System.Collections.Generic;
using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Receives a EPiServer <see cref="IAttribute"/> and serializes the data from it.
    /// </summary>
    public class AttributeSerializer : IEntitySerializer, IGetEntities
    {
        /// <see cref="IEntitySerializer.Serialize"/>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            var attribute = (IAttribute)value;

            context.WriteNameValue("Name", attribute.Name);
            context.WriteNameValue("EntityType", context.ToInvariantString(attribute.EntityType));
            // The data type is written as the entity provider handler's name for it, unlike
            // EntityType, which goes through ToInvariantString.
            context.WriteNameValue("DataType", EntityProviderHandler.Instance.GetTypeName(attribute.DataType.Type));

            context.SerializeDataCollection<IAttributeValueChoice>("Choices", attribute.Choices, choice =>
                                                                                                      {
                                                                                                          context.WriteNameValue("Text", choice.Text);
                                                                                                          // Boolean choices are read with GetValue<bool>, so
                                                                                                          // the invariant string comes from a bool; every
                                                                                                          // other type is converted from GetValue<object>.
                                                                                                          // AttributeDeserializer parses this text back with
                                                                                                          // ParseInvariant.
                                                                                                          context.WriteNameValue("Value", choice.Attribute.DataType.Type == typeof(bool) ?
                                                                                                                                          context.ToInvariantString(choice.GetValue<bool>()) : context.ToInvariantString(choice.GetValue<object>()));
                                                                                                      });
        }

        /// <see cref="IGetEntities.GetAll"/>
        public IEnumerable<IEntity> GetAll()
        {
            // The null checks on the type list and on each attribute list skip missing lists
            // instead of throwing. Enumeration is lazy, so the handlers are queried only as the
            // caller iterates.
            var extendableTypes = ImplementationModule.GetExtendableTypes(typeof(IAttributeExtendableEntity));
            if (extendableTypes != null)
            {
                foreach (var extendableType in extendableTypes)
                {
                    var attributes = AttributeHandler.Instance.GetAttributes(extendableType);

                    if (attributes != null)
                    {
                        foreach (var attribute in attributes)
                        {
                            yield return attribute;
                        }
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
