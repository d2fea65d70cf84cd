using System;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="AnonymousAuthor"/>
    /// </summary>
    public class AnonymousAuthorDeserializer : IEntityDeserializer
    {
        private SecurityHandler _securityHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="AnonymousAuthorDeserializer"/>.
        /// </summary>
        /// <param name="securityHandler"></param>
        public AnonymousAuthorDeserializer(SecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            _securityHandler = securityHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="AnonymousAuthor"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            // Both values are required, so a record missing either one fails before any lookup is
            // made.
            string userName = context.RequiredValue<string>("Name");
            string pseudonym = context.RequiredValue<string>("Pseudonym");

            // The author is tied to a user by user name, so the name must exist on the target
            // installation.
            IUser user = _securityHandler.GetUserByUserName(userName);

            // When the user name is unknown on the target, the pseudonym is kept as a guest author
            // and the user link is dropped.
            if (user == null)
            {
                // We could also throw an exception here, if so there must be some some kind of mechanism for remapping user names.
                return new GuestAuthor(pseudonym);
            }

            // First try and return any existing AnonymousAuthor
            AnonymousAuthor author = AuthorHandler.Instance.GetAuthors(user, EntityStatus.Published)
                                                  .OfType<AnonymousAuthor>()
                                                  .Where(a => a.Name == pseudonym)
                                                  .FirstOrDefault();

            // as a fallback, create a new AnonymousAuthor
            return author ?? new AnonymousAuthor(user, pseudonym);
        }
    }
}
