/*
 * Reads and writes page entities through stored procedures called via DatabaseHandler. On a read,
 * column 2 of each row is the entity type code, and that code picks the concrete PageEntity
 * subclass. The registered entity provider then builds the instance from the same reader. Writes
 * run inside a transaction and then update or drop the entity state kept by the base class.
 * AddPageEntity ends by reading the new entity back through the cached PageEntityHandler, which
 * calls these methods and adds caching and cache eviction around them.
 */
using System;
using System.Data.Common;
using EPiServer.Common.Data;
using EPiServer.Core;
using EPiServer.Web;

namespace EPiServer.DemoSite.PageEntity
{
    internal class PageEntityFactory : FrameworkFactoryBase
    {
        // get by page number
        public static PageEntity GetPageEntity(PageReference pageref)
        {
            // The page reference is resolved to its permanent GUID, and the GUID overload does the
            // lookup.
            return GetPageEntity(PermanentLinkUtility.FindGuid(pageref));
        }

        // get by ID
        public static PageEntity GetPageEntity(int ID)
        {
            // Stays null when no row matches, so an unknown ID gives null rather than an
            // exception.
            PageEntity retPageEntity = null;
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(
                "spGetPageEntityByID",
                ID))
            {
                // Only the first row is used; any further rows are ignored.
                if (reader.Read())
                {
                    retPageEntity = ConstructPageEntity(reader);
                }
            }
            return retPageEntity;
        }
        // get by GUID
        public static PageEntity GetPageEntity(Guid guid)
        {
            PageEntity retPageEntity = null;
            using (DbDataReader reader = DatabaseHandler.Instance.GetReader(
                "spGetPageEntityByPageGUID",
                guid))
            {
                if (reader.Read())
                {
                    retPageEntity = ConstructPageEntity(reader);
                }
            }
            return retPageEntity;
        }

        // get list
        internal static PageEntityCollection GetPageEntities()
        {
            // A query with no rows gives an empty collection, never null.
            PageEntityCollection retPageEntityCollection = new PageEntityCollection();
            using (
                DbDataReader reader = DatabaseHandler.Instance.GetReader("spGetPageEntities"))
            {
                while (reader.Read())
                {
                    retPageEntityCollection.Add(ConstructPageEntity(reader));
                }
            }
            return retPageEntityCollection;
        }

        // get list
        internal static PageEntityCollection GetPageEntitiesByType(
            PageEntityTypes entityType)
        {
            PageEntityCollection retPageEntityCollection = new PageEntityCollection();
            // Uses the same procedure as the full list, with the entity type passed as its integer
            // value.
            using (DbDataReader reader =
                DatabaseHandler.Instance.GetReader(
                "spGetPageEntities",
                (int)entityType))
            {
                while (reader.Read())
                {
                    retPageEntityCollection.Add(ConstructPageEntity(reader));
                }
            }
            return retPageEntityCollection;
        }

        // add 
        internal static PageEntity AddPageEntity(PageEntity entity)
        {
            // The transaction delegate sets this to the scalar returned by the insert procedure
            // and passes it to UpdateEntity. The method then returns the entity read back by that
            // ID through PageEntityHandler, and so through the cache, not the object that was
            // passed in.
            int newId = -1;

            // Execute within a transaction
            DatabaseHandler.Instance.RunInTransaction(delegate()
            {
                // make call to database
                newId = Convert.ToInt32(DatabaseHandler.Instance.GetScalar(
                    "spAddPageEntity",
                    entity.PageGUID,
                    (int)entity.EntityType,
                    entity.SiteID));

                // update entity id
                UpdateEntity(entity, newId);
            });

            // get from cache
            return PageEntityHandler.GetPageEntity(newId);
        }

        // update 
        internal static void UpdatePageEntity(PageEntity entity)
        {
            // Execute within a transaction
            DatabaseHandler.Instance.RunInTransaction(delegate()
            {
                // make call to database
                DatabaseHandler.Instance.GetScalar(
                    "spUpdatePageEntity",
                    ((EPiServer.Common.EntityBase)entity).ID,
                    (int)entity.EntityType,
                    entity.SiteID);

                // update entity
                UpdateEntity(entity);
            });
        }

        // remove 
        internal static void RemovePageEntity(PageEntity pageEntity)
        {
            // Execute within a transaction
            DatabaseHandler.Instance.RunInTransaction(delegate()
            {
                // make call to database
                DatabaseHandler.Instance.ExecuteNonQuery(
                    "spRemovePageEntity",
                    ((EPiServer.Common.EntityBase)pageEntity).ID);

                // remove entity
                RemoveEntity(pageEntity);
            });
        }

        // constructs the object
        private static PageEntity ConstructPageEntity(DbDataReader reader)
        {
            // Column 2 holds the entity type code; PageEntityProvider reads GUID, ID and site ID
            // from columns 0, 1 and 3 of the same row.
            PageEntityTypes pageType = (PageEntityTypes)reader.GetInt32(2);
            Type itemType = GetPageEntityType(pageType);

            // The provider registered for PageEntity builds the instance from the chosen subclass
            // and the reader, which is still positioned on the current row.
            return (PageEntity)EntityProviderHandler.Instance.GetEntityProvider(typeof(PageEntity)).
                GetEntityInstance(itemType, reader);
        }

        // gets page type
        private static Type GetPageEntityType(PageEntityTypes pageEntityTypes)
        {
            // Product maps to ProductPageEntity and Undefined to null. Any other code throws
            // ArgumentOutOfRangeException, so a new entity type needs its own case here.
            switch (pageEntityTypes)
            {
                case PageEntityTypes.Undefined:
                    return null;
                case PageEntityTypes.Product:
                    return typeof(ProductPageEntity);
                default:
                    throw new ArgumentOutOfRangeException("pageEntityTypes");
            }
        }
    }
}
