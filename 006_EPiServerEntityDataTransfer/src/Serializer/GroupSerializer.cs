using EPiServer.Common;
using EPiServer.Common.Security;

namespace EPiServer.EntityDataTransfer.Serializer
{
    /// <summary>
    /// Serializer class for <see cref="Group"/>
    /// </summary>
    public class GroupSerializer : IEntitySerializer
    {
        /// <summary>
        /// Serializes <paramref name="value"/> using <paramref name="context"/>.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="value"></param>
        public void Serialize(ISerializerContext context, IEntity value)
        {
            IGroup group = (IGroup)value;
            context.WriteNameValue("Name", group.Name);
        }
    }
}
