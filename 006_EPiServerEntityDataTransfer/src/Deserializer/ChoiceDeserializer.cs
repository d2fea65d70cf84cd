/*
 * Builds a poll choice from its Text and Order values and publishes it under its original id
 * before returning it, without saving it here.
 */
using EPiServer.Common;
using EPiServer.Community.Poll;
using System;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializes a poll choice.
    /// </summary>
    public class ChoiceDeserializer : IEntityDeserializer
    {
        /// <see cref="IEntityDeserializer.Deserialize"/>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string text = context.RequiredValue<string>("Text");

            var entity = new Choice(text);

            // Order is read as an int; the serializer writes it as an invariant string.
            entity.Order = context.RequiredValue<int>("Order");

            context.PublishEntity(entity, originalId);

            return entity;
        }
    }
}
