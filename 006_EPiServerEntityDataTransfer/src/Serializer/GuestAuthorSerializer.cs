using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="GuestAuthor"/>
    /// </summary>
    public class GuestAuthorSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            IAuthor author = (IAuthor)value;
            context.WriteNameValue("Name", author.Name);
            context.WriteNameValue("Email", author.Email);
        }
    }
}
