using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="AnonymousAuthor"/>
    /// </summary>
    public class AnonymousAuthorSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            AnonymousAuthor author = (AnonymousAuthor)value;

            // The user name is written rather than an id, because the deserializer finds the user
            // by name.
            context.WriteNameValue("Name", author.User.UserName);
            context.WriteNameValue("Pseudonym", author.Name);
        }
    }
}
