/*
 * Read-only entity provider for subclasses of PageEntity. The factory gets it from the provider
 * registry and passes a reader positioned on a row. The provider checks the requested type and
 * creates the instance by reflection from the row's GUID, ID and site ID. Lookups by ID go back
 * through PageEntityHandler and its cache. Every add, update or remove call throws
 * NotSupportedException.
 */
using System;
using System.Data.Common;
using EPiServer.Common;
using EPiServer.Common.Data;

namespace EPiServer.DemoSite.PageEntity
{
    public class PageEntityProvider : IEntityProvider
    {
        /// <summary>
        /// One shared instance, created with the class and returned by GetProviderInstance.
        /// </summary>
        private static readonly PageEntityProvider _entityProviderInstance = new PageEntityProvider();

        public static IEntityProvider GetProviderInstance()
        {
            return _entityProviderInstance;
        }

        public IEntity GetEntityInstance(Type type, int id)
        {
            ValidateIsSupportedType(type);
            return PageEntityHandler.GetPageEntity(id);
        }

        public object GetEntityInstance(Type type, DbDataReader reader)
        {
            ValidateIsSupportedType(type);
            return this.ConstructPageEntity(type, reader);
        }

        public SupportedOperations GetSupportedOperations(Type type)
        {
            // IsSubclassOf excludes PageEntity itself, so only derived types such as
            // ProductPageEntity report Read.
            if (type.IsSubclassOf(typeof(PageEntity)))
            {
                return SupportedOperations.Read;
            }
            else
            {
                return SupportedOperations.None;
            }
        }

        /// <summary>
        /// Removing entities is not supported by this read-only provider.
        /// </summary>
        /// <param name="entity">The entity to remove from the backing store.</param>
        public void RemoveEntityInstance(IEntity entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Updating entities is not supported by this read-only provider.
        /// </summary>
        /// <param name="entity">The entity to update in the backing store.</param>
        public void UpdateEntityInstance(IEntity entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adding entities is not supported by this read-only provider.
        /// </summary>
        /// <param name="entity">The entity to add to the backing store.</param>
        public IEntity AddEntityInstance(IEntity entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same subclass test as GetSupportedOperations; a type that passes returns
        /// quietly, and any other throws with the type name in the message.
        /// </summary>
        private void ValidateIsSupportedType(Type type)
        {
            if (type.IsSubclassOf(typeof(PageEntity)))
            {
                return;
            }
            throw new NotSupportedException(string.Format("The type '{0}' is not supported by this provider.",
                type.ToString()));
        }

        private PageEntity ConstructPageEntity(Type type, DbDataReader reader)
        {
            // These column positions must match the stored procedures' result set: GUID at 0, ID
            // at 1, site ID at 3. The factory reads the type code from column 2.
            Guid pageGuid = reader.GetGuid(0);
            int id = reader.GetInt32(1);
            int siteID = reader.GetInt32(3);

            // Activator looks for a constructor taking an int, an int and a Guid, in that order,
            // so every subclass must declare one; ProductPageEntity does.
            return (PageEntity)Activator.CreateInstance(type, id, siteID, pageGuid);
        }
    }
}
