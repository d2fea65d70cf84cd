using System;

using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="GuestAuthor"/>
    /// </summary>
    public class GuestAuthorDeserializer : IEntityDeserializer
    {
        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="GuestAuthor"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string name = context.RequiredValue<string>("Name");

            var author = new GuestAuthor(name);
            // Email is optional and may be null.
            author.Email = context.Value<string>("Email");

            return author;
        }
    }
}
