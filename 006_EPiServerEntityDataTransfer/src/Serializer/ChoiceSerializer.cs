using EPiServer.Common;
using EPiServer.Common.Data;
using EPiServer.Community.Poll;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Receives a EPiServer <see cref="Choice"/> and serializes the data from it.
    /// </summary>
    public class ChoiceSerializer : IEntitySerializer
    {
        /// <see cref="IEntitySerializer.Serialize"/>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            var choice = (Choice)value;

            context.WriteNameValue("Text", choice.Text);
            // Order is written as invariant text because the deserializer requires it as an int.
            context.WriteNameValue("Order", context.ToInvariantString(choice.Order));
        }
    }
}
