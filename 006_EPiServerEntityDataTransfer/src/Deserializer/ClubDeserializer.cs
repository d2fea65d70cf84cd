/*
 * Recreates a club from a deserializer context and also handles a Delete command that removes
 * clubs. Header, body, status, author, metadata and owner are set before SaveEntity, because the
 * news and message blogs and the poll links are filled into the saved instance. ExecuteCommand
 * ignores every command except Delete.
 */
using System;
using EPiServer.Common;
using EPiServer.Community.Club;
using EPiServer.Community.Poll;
using EPiServer.EntityDataTransfer.Transfer;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializes a club.
    /// </summary>
    public class ClubDeserializer : EntityDeserializerBase, IEntityDeserializer, IEntityCommand
    {
        private ClubHandler _clubHandler;

        /// <summary>
        /// Creates a new instance of the deserializer.
        /// </summary>
        /// <param name="clubHandler"></param>
        public ClubDeserializer(ClubHandler clubHandler)
        {
            if (clubHandler == null)
            {
                throw new ArgumentNullException("clubHandler");
            }

            _clubHandler = clubHandler;
        }

        /// <see cref="IEntityDeserializer.Deserialize"/>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string header = context.RequiredValue<string>("Header");
            string body = context.RequiredValue<string>("Body");

            IAuthor author = (IAuthor)context.Deserialize("Author");

            var entity = new Club(header, body, author);
            EntityStatus status = context.Value<EntityStatus>("Status");
            // A status of None becomes Pending; any other value is kept as read.
            entity.Status = status == EntityStatus.None ? EntityStatus.Pending : status;

            DeserializeCommonMetadata(context, entity, author);

            var owner = (Common.Security.IUser)context.Deserialize("Owner");
            // A null owner, or one with ID -1, leaves Owner as the Club constructor set it.
            if (owner != null && owner.ID != -1)
            {
                entity.Owner = owner;
            }

            // The saved club replaces the local one, since its NewsBlog and MessageBlog are
            // deserialized into below and polls are attached to it.
            entity = (Club)context.SaveEntity(entity, originalId);

            context.DeserializeInto("NewsBlog", entity.NewsBlog);
            context.DeserializeInto("MessageBlog", entity.MessageBlog);

            context.DeserializeCollection("Polls", p =>
                                                       {
                                                           // Each deserialized poll is linked to the saved club
                                                           // through the handler.
                                                           _clubHandler.AddClubPoll(entity, (Poll) p);
                                                       });

            return entity;
        }

        /// <see cref="IEntityCommand.ExecuteCommand"/>
        public void ExecuteCommand(IDeserializerContext context)
        {
            if (context.RequiredValue<string>("Command") != "Delete")
            {
                return;
            }

            int totalNumClubs;

            // Only clubs with Approved status and Show hide status are fetched, so clubs with any
            // other status or hide status are not removed by Delete.
            var clubs = _clubHandler.GetClubs(
                    EntityStatus.Approved,
                    ClubHideStatus.Show,
                    null,
                    1,
                    int.MaxValue,
                    out totalNumClubs);

            foreach (var club in clubs)
            {
                _clubHandler.RemoveClub(club);
            }
        }
    }
}
