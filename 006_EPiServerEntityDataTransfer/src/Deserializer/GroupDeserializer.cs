using System;

using EPiServer.Common;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Deserializer
{
    /// <summary>
    /// Deserializer class for <see cref="Group"/>
    /// </summary>
    public class GroupDeserializer : IEntityDeserializer
    {
        private SecurityHandler _securityHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="GroupDeserializer"/>.
        /// </summary>
        /// <param name="securityHandler"></param>
        public GroupDeserializer(SecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            _securityHandler = securityHandler;
        }

        /// <summary>
        /// Returns a deserialized <see cref="IEntity">entity</see> of type <see cref="Group"/>
        /// based on <see cref="IDeserializerContext">context</see>.
        /// </summary>
        /// <param name="context">Context holding data to be deserialized.</param>
        /// <param name="originalId"></param>
        /// <returns></returns>
        public IEntity Deserialize(IDeserializerContext context, Guid originalId)
        {
            string name = context.RequiredValue<string>("Name");

            // Groups are matched by name only, and an existing group is returned unchanged.
            IEntity target = _securityHandler.GetGroupByName(name);

            if (target == null)
            {
                // A new group is returned unsaved; storing it is left to the caller.
                target = new Group(name);
                return target;
            }

            return target;
        }
    }
}
