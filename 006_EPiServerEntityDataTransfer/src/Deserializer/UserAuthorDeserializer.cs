using System;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Represents a deserializer for an author
    /// </summary>
    public class UserAuthorDeserializer : IEntityDeserializer
    {
        private SecurityHandler _securityHandler;

        /// <summary>
        /// Initializes a new instance of UserAuthorDeserializer
        /// </summary>
        /// <param name="securityHandler">An instance of the EPiServer.Common.Security.SecurityHandler</param>
        public UserAuthorDeserializer(SecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            _securityHandler = securityHandler;
        }

        /// <summary>
        /// Deserializes an author from an IDeserializerContext
        /// </summary>
        /// <param name="context">The context to serialize from</param>
        /// <returns>An EPiServer.Common.IEntity</returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string username = context.RequiredValue<string>("UserName");
            string name     = context.RequiredValue<string>("Name");
            // Email is optional, unlike UserName and Name, and is used only when a guest author is
            // created.
            string email    = context.Value<string>("Email");

            IUser user = _securityHandler.GetUserByUserName(username);
            // No local user has this user name, so the author is imported as a guest with the
            // exported display name.
            if (user == null)
            {
                GuestAuthor guestAuthor = new GuestAuthor(name);
                guestAuthor.Email = email;

                return guestAuthor;
            }

            // The first visible UserAuthor of the user is reused; if there is none, a new, unsaved
            // one is created.
            UserAuthor author = AuthorHandler.Instance.GetAuthors(user, EntityStatus.Visible).OfType<UserAuthor>().FirstOrDefault();

            return (author != null ? author : new UserAuthor(user));
        }
    }
}
