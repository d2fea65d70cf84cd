using EPiServer.Common;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="UserAuthor"/>
    /// </summary>
    public class UserAuthorSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            UserAuthor author = (UserAuthor)value;
            context.WriteNameValue("Name", author.Name);
            context.WriteNameValue("Email", author.Email);

            // The name is used as a fallback when no user is linked, so a user name is always
            // written.
            string userName = author.User != null ? author.User.UserName : author.Name;
            context.WriteNameValue("UserName", userName);
        }
    }
}
