/*
 * Writes a user's profile fields, status, group memberships and OpenID identifiers to a serializer
 * context, and lists the users returned by an uncached query for export. Users declare no
 * dependent types.
 */
using System.Collections.Generic;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Receives a EPiServer <see cref="IUser"/> and serializes the data from it.
    /// </summary>
    public class UserSerializer : IEntitySerializer, IGetEntities
    {
        /// <see cref="IEntitySerializer.Serialize"/>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            var user = (IUser)value;

            context.WriteNameValue("UserName", user.UserName);
            context.WriteNameValue("GivenName", user.GivenName);
            context.WriteNameValue("SurName", user.SurName);
            context.WriteNameValue("EMail", user.EMail);
            // Birth date, culture and status go through ToInvariantString, so their text does not
            // vary with the exporting machine's culture.
            context.WriteNameValue("BirthDate", context.ToInvariantString(user.BirthDate));
            context.WriteNameValue("Culture", context.ToInvariantString(user.Culture));
            context.WriteNameValue("Alias", user.Alias);
            context.WriteNameValue("Status", context.ToInvariantString(user.Status));

            // Groups are written as nested entities through SerializeCollection, while OpenIDs use
            // SerializeDataCollection with a callback that writes just ClaimedIdentifier and
            // FriendlyIdentifierForDisplay for each one.
            context.SerializeCollection<IGroup>("Groups", user.Groups);

            context.SerializeDataCollection<EPiServer.Common.Security.OpenID.OpenID>("OpenIDs", user.OpenIDs, i =>
                                                                         {
                                                                             context.WriteNameValue("ClaimedIdentifier", i.ClaimedIdentifier);
                                                                             context.WriteNameValue("FriendlyIdentifierForDisplay", i.FriendlyIdentifierForDisplay);
                                                                         });
        }

        /// <see cref="IGetEntities.GetAll"/>
        public IEnumerable<IEntity> GetAll()
        {
            var query = new UserQuery();
            // The query's cached result is dropped first, so the list reflects current data; a
            // null result yields no users.
            QueryHandler.Instance.RemoveQueryResultCache(query);
            var users = QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(query);
            if (users != null)
            {
                foreach (var user in users)
                {
                    yield return user;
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
