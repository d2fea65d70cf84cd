/*
 * Resolves a user by user name. An existing user is returned untouched; otherwise a new User is
 * built from the transferred profile fields, groups and OpenIDs. When no password is supplied, a
 * random one is generated from a fixed character set. The new user is returned without being saved
 * by this method.
 */
using System;

using EPiServer.Common;
using EPiServer.Common.Security;
using System.Globalization;
using System.Security.Cryptography;
using EPiServer.Common.Security.OpenID;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="User"/>
    /// </summary>
    public class UserDeserializer : IEntityDeserializer
    {
        /// <summary>
        /// Number of characters in a generated password.
        /// </summary>
        private const int _passwordLength = 15;
        /// <summary>
        /// Pool of characters a generated password is drawn from; each position picks one entry by
        /// index.
        /// </summary>
        private const string _passwordCharset = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!#¤$&/()=+{}[]*'^~.,;:-_<>|";
        private SecurityHandler _securityHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="UserDeserializer"/>.
        /// </summary>
        /// <param name="securityHandler"></param>
        public UserDeserializer(SecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            _securityHandler = securityHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="User"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string userName = context.RequiredValue<string>("UserName");

            IUser user = _securityHandler.GetUserByUserName(userName);

            // An existing user is returned as found. None of the other fields, groups or OpenIDs
            // in the data are applied to it.
            if (user != null)
            {
                return user;
            }

            // A missing Password value falls back to a freshly generated random password.
            string password = context.Value<string>("Password") ?? RandomPassword();
            string givenName = context.Value<string>("GivenName");
            string surName = context.Value<string>("SurName");
            string email = context.Value<string>("EMail");
            // These optional fields use Value rather than RequiredValue, so what a missing
            // BirthDate, Culture or Status yields is decided by the context.
            DateTime birthDate = context.Value<DateTime>("BirthDate");
            CultureInfo culture = context.Value<CultureInfo>("Culture");
            string alias = context.Value<string>("Alias");
            EntityStatus status = context.Value<EntityStatus>("Status");

            user = new User(userName, password, givenName, surName, email, birthDate, culture, alias, status);

            // Each group is deserialized as an entity and added to the new user's Groups
            // collection.
            context.DeserializeCollection("Groups", g => 
            {
                user.Groups.Add((IGroup)g);
            });

            // Every OpenID entry must carry a claimed identifier; the display form is optional.
            context.DeserializeCollection("OpenIDs", () =>
            {
                string claimedIdentifier = context.RequiredValue<string>("ClaimedIdentifier");
                string friendlyIdentifierForDisplay = context.Value<string>("FriendlyIdentifierForDisplay");
                user.OpenIDs.Add(new OpenID(claimedIdentifier, friendlyIdentifierForDisplay));
            });

            return user;
        }

        private static string RandomPassword()
        {
            // A cryptographic random generator refills four bytes for every password character.
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            byte[] randomBytes = new byte[4];
            char[] passwordChars = new char[_passwordLength];
            for (int i = 0; i < _passwordLength; i++)
            {
                rng.GetBytes(randomBytes);
                // The four bytes form an unsigned 32-bit number that is reduced modulo the charset
                // length to choose an index. For example, a value of 100 with a 30-character set
                // picks index 10.
                uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
                passwordChars[i] = _passwordCharset[(int)(randomValue % (uint)_passwordCharset.Length)];
            }
            return new string(passwordChars);
        }
    }
}
