using System;
using System.Collections.Generic;
using EPiServer.Common;

namespace EPiServer.EntityDataTransfer
{
    /// <summary>
    /// IGetEntities - provide interface to get all entities of an implementation
    /// </summary>
    public interface IGetEntities
    {
        /// <summary>
        /// Every entity of the implementing serializer's type, read when an export asks for that
        /// type by name.
        /// </summary>
        IEnumerable<IEntity> GetAll();
        /// <summary>
        /// Types whose entities must come before this type's entities in an export; it may be
        /// empty.
        /// </summary>
        IEnumerable<Type> DependOn();
    }
}
