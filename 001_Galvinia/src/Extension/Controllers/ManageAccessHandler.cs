using System;
using System.Collections.Generic;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using EPiServer;
using EPiServer.Security;

namespace Galvinia.Extension.Controllers
{
    public static class ManageAccessHandler
    {
        private static readonly Logger logger = new Logger(typeof(ManageAccessHandler));

        /// <summary>
        /// Lists this instance.
        /// </summary>
        public static AccessPageTypeCollection List()
        {
            return GlobalSettings.AccessPageTypeStorageManager.Load();
        }

        /// <summary>
        /// Saves the AccessPageTypeCollection.
        /// </summary>
        /// <param name="accessPageTypeCollection"></param>
        public static void SaveAccessPageTypeCollection(AccessPageTypeCollection accessPageTypeCollection)
        {
            GlobalSettings.AccessPageTypeStorageManager.Save(accessPageTypeCollection);
        }

        /// <summary>
        /// Turns a bit mask in the range 1..63 into combined AccessLevel flags, one flag per set
        /// bit: 1 Read, 2 Create, 4 Edit, 8 Delete, 16 Publish, 32 Administer. For example, 21 is
        /// 16+4+1 and gives Publish | Edit | Read. Zero, negative values and anything above 63 give
        /// NoAccess.
        /// </summary>
        public static AccessLevel ValuesToAccessLevel(int values)
        {
            Dictionary<int, AccessLevel> accessLevels = new Dictionary<int, AccessLevel>();
            accessLevels.Add(1, AccessLevel.Read);
            accessLevels.Add(2, AccessLevel.Create);
            accessLevels.Add(4, AccessLevel.Edit);
            accessLevels.Add(8, AccessLevel.Delete);
            accessLevels.Add(16, AccessLevel.Publish);
            accessLevels.Add(32, AccessLevel.Administer);
            //Default return's NoAccess
            AccessLevel result = AccessLevel.NoAccess;
            //Out of range
            if (values > 63 || values <= 0)
            {
                return AccessLevel.NoAccess;
            }
            //Finding permissions
            int index = 32;
            int remainingValue = values;
            // Walks the bits from 32 downward, taking the largest power of two that still fits
            // into what remains. The inner loop halves the index until it fits, so each bit is
            // subtracted at most once. With 21 it takes 16, then 4, then 1, and ends at zero.
            while (remainingValue > 0 && index > 0)
            {
                while (remainingValue < index)
                {
                    index /= 2;
                }
                // The range check above should stop the index reaching zero while a remainder is
                // left. This break keeps the lookup below from ever using key 0, which is not in
                // the table.
                if (index == 0)
                {
                    break;
                }
                result |= accessLevels[index];
                remainingValue -= index;
            }
            // Any value that does not break down fully into the known bits yields NoAccess, not a
            // partial result.
            if (remainingValue > 0)
            {
                return AccessLevel.NoAccess;
            }
            return result;
        }


        /// <summary>
        /// Lists the access function.
        /// </summary>
        public static AccessFunctionTypeCollection ListAccessFunction()
        {
            return GlobalSettings.AccessFunctionTypeStorageManager.Load();
        }

        /// <summary>
        /// Saves the AccessFunctionTypeCollection.
        /// </summary>
        /// <param name="accessFunctionTypeCollection"></param>
        public static void SaveAccessFunctionTypeCollection(AccessFunctionTypeCollection accessFunctionTypeCollection)
        {
            GlobalSettings.AccessFunctionTypeStorageManager.Save(accessFunctionTypeCollection);

        }

        /// <summary>
        /// Gets the type of the access function.
        /// </summary>
        /// <param name="functionTypeID">The function type ID.</param>
        public static AccessFunctionType GetAccessFunctionType(int functionTypeID)
        {
            var accessFunctionPageTypeCollection = ListAccessFunction();
            var index = accessFunctionPageTypeCollection.IndexOf(functionTypeID);
            if (index >= 0)
            {
                return accessFunctionPageTypeCollection[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the ACLofs the function type.
        /// </summary>
        /// <param name="functionTypeID">The function type ID.</param>
        public static AccessControlList GetACLOfFunctionType(int functionTypeID)
        {
            var accessFunctionType = GetAccessFunctionType(functionTypeID);
            if (accessFunctionType != null && accessFunctionType.AccessGroups != null)
            {
                return AccessGroupsToAccessControlList(accessFunctionType.AccessGroups);
            }
            return new AccessControlList();
        }

        /// <summary>
        /// Gets the ACLofs the page type.
        /// </summary>
        /// <param name="pageTypeID">The page type id.</param>
        public static AccessControlList GetACLOfPageType(int pageTypeID)
        {
            var accessPageTypeCollection = List();
            var index = accessPageTypeCollection.IndexOf(pageTypeID);
            if (index >= 0)
            {
                var accessPageType = accessPageTypeCollection[index];
                if (accessPageType != null && accessPageType.AccessGroups != null)
                {
                    return AccessGroupsToAccessControlList(accessPageType.AccessGroups);
                }
            }
            return new AccessControlList();
        }

        /// <summary>
        /// Gets the type of the access page.
        /// </summary>
        /// <param name="pageTypeId">The page type id.</param>
        public static AccessPageType GetAccessPageType(int pageTypeId)
        {
           var accessPageTypeCollection= List();
           var index = accessPageTypeCollection.IndexOf(pageTypeId);
           if (index >= 0)
           {
               return accessPageTypeCollection[index];
           }
           return null;
        }

        /// <summary>
        /// Saves the type of the access function.
        /// </summary>
        /// <param name="renderACL">The render ACL.</param>
        /// <param name="postedACL">The posted ACL.</param>
        /// <param name="functionTypeId">The function type id.</param>
        public static void SaveAccessFunctionType(AccessControlList renderACL, AccessControlList postedACL, int functionTypeId)
        {
            // The posted entries take the place of rendered entries with the same role name before
            // conversion. Roles that appear only in the rendered list are stored unchanged.
            var accessGroups = AccessControlListToAccessGroups(CombineRenderACL_PostedACL(renderACL, postedACL));
            var accessFunctionType = new AccessFunctionType(functionTypeId, accessGroups);
            SaveAccessFunctionType(accessFunctionType);
        }

        /// <summary>
        /// Saves the type of the access function.
        /// </summary>
        /// <param name="access">The access.</param>
        public static void SaveAccessFunctionType(AccessFunctionType access)
        {
           // Load, replace and save works on the whole collection, with no locking here. Two
           // concurrent saves can overwrite each other, and the last one to save wins.
           var accessFunctionCollection=ListAccessFunction();
            if (accessFunctionCollection==null)
            {
                accessFunctionCollection=new AccessFunctionTypeCollection();
            }

            // A function type is matched by ID. An existing entry is replaced in place so its
            // position is kept; an ID not yet stored is appended.
            var index = accessFunctionCollection.IndexOf(access.ID);
            if (index<0)
            {
                accessFunctionCollection.Add(access);
            }
            else
            {
                accessFunctionCollection[index] = access;   
            }
            SaveAccessFunctionTypeCollection(accessFunctionCollection);
        }

        /// <summary>
        /// Saves the type of the access page.
        /// </summary>
        /// <param name="renderACL">The render ACL.</param>
        /// <param name="postedACL">The posted ACL.</param>
        /// <param name="pageTypeID">The page type ID.</param>
        public static void SaveAccessPageType(AccessControlList renderACL, AccessControlList postedACL, int pageTypeID)
        {
            var accessGroups = AccessControlListToAccessGroups(CombineRenderACL_PostedACL(renderACL, postedACL));
            var accessPageType = new AccessPageType(pageTypeID, accessGroups);
            SaveAccessPageType(accessPageType);
        }


        /// <summary>
        /// Saves the type of the access page.
        /// </summary>
        /// <param name="access">The access.</param>
        public static void SaveAccessPageType(AccessPageType access)
        {
            // Same load, replace and save cycle as for function types, matched on page type ID.
            // This path never sets GUID, so entries saved here carry an empty GUID.
            var accessPageTypeCollection = List();
            if (accessPageTypeCollection == null)
            {
                accessPageTypeCollection = new AccessPageTypeCollection();
            }

            var index = accessPageTypeCollection.IndexOf(access.ID);
            if (index < 0)
            {
                accessPageTypeCollection.Add(access);
            }
            else
            {
                accessPageTypeCollection[index] = access;
            }

            SaveAccessPageTypeCollection(accessPageTypeCollection);
        }

        /// <summary>
        /// Accesses the control list to access groups.
        /// </summary>
        /// <param name="acl">The acl.</param>
        public static AccessGroup[] AccessControlListToAccessGroups(AccessControlList acl)
        {
            if (acl == null)
            {
                return new AccessGroup[0];
            }

            if (acl.Count == 0)
            {
                return new AccessGroup[0];
            }

            // The array is sized to the full ACL count, but entries whose access value is zero are
            // skipped. Each skipped entry leaves a null slot at the end;
            // AccessGroupsToAccessControlList ignores these nulls when reading back.
            var accessGroups = new AccessGroup[acl.Count];
            var index = 0;

            foreach (string roleName in acl.Keys)
            {
                // The AccessLevel flags are stored as their integer value, so a stored value casts
                // straight back to AccessLevel on load.
                var accessLevelValue = (int)acl[roleName].Access;
                if (accessLevelValue != 0)
                {
                    accessGroups[index++] = new AccessGroup(acl[roleName].Name, accessLevelValue,acl[roleName].EntityType);
                }
            }
            return accessGroups;
        }
        /// <summary>
        /// Accesses the groups to access control list.
        /// </summary>
        /// <param name="accessGroups">The access groups.</param>
        public static AccessControlList AccessGroupsToAccessControlList(AccessGroup[] accessGroups)
        {
            if (accessGroups == null)
            {
                return new AccessControlList();
            }

            if (accessGroups.Length == 0)
            {
                return new AccessControlList();
            }

            var acl = new AccessControlList();
            foreach (var accessGroup in accessGroups)
            {
                // Skips the null slots left behind by AccessControlListToAccessGroups when it
                // drops zero-access entries.
                if(accessGroup!=null)
                    acl.Add(new AccessControlEntry(accessGroup.GroupName, (AccessLevel)accessGroup.AccessValue,accessGroup.Type));
            }

            return acl;
        }
        /// <summary>
        /// Loads the default type of the access page.
        /// </summary>
        public static AccessControlList LoadDefaultAccessPageType()
        {
            // There is no null check on the loaded object, so the storage is expected to return an
            // instance even when nothing has been saved yet.
            IDefaultAccessPageTypeStorage defaultAccessPageTypeStorage = GlobalSettings.DefaultAccessPageTypeStorageManager;
            DefaultAccessPageType access = defaultAccessPageTypeStorage.Load();
            return AccessGroupsToAccessControlList(access.AccessGroups);
        }

        /// <summary>
        /// Loads the default type of the access function.
        /// </summary>
        public static AccessControlList LoadDefaultAccessFunctionType()
        {
            IDefaultAccessFunctionTypeStorage defaultAccessFunctionTypeStorage = GlobalSettings.DefaultAccessFunctionTypeStorageManager;
            DefaultAccessFunctionType access = defaultAccessFunctionTypeStorage.Load();
            return AccessGroupsToAccessControlList(access.AccessGroups);
        }

        /// <summary>
        /// Combine current roles with selected new role.
        /// </summary>
        /// <param name="renderACL">Current roles</param>
        /// <param name="postedACL">New roles</param>
        public static AccessControlList CombineRenderACL_PostedACL(AccessControlList renderACL, AccessControlList postedACL)
        {
            // A null list on either side counts as empty. The rendered list is changed in place
            // and returned, not copied, so a caller's renderACL object is modified.
            if (renderACL == null)
            {
                renderACL = new AccessControlList();
            }

            if (postedACL == null)
            {
                postedACL = new AccessControlList();
            }

            foreach (string roleName in postedACL.Keys)
            {
                // Removing the role before adding it makes a posted entry replace any existing
                // entry for that role instead of clashing with it.
                renderACL.Remove(roleName);
                renderACL.Add(postedACL[roleName]);
            }
            return renderACL;
        }

        /// <summary>
        /// Saves the default type of the access page.
        /// </summary>
        /// <param name="renderACL">The render ACL.</param>
        /// <param name="postedACL">The posted ACL.</param>
        public static void SaveDefaultAccessPageType(AccessControlList renderACL, AccessControlList postedACL)
        {
            
            // Defaults are saved as a single object that replaces what was stored before, unlike
            // the per-ID merge used for page and function types.
            SaveDefaultAccessPageType(
               new DefaultAccessPageType
               {
                   AccessGroups = AccessControlListToAccessGroups(CombineRenderACL_PostedACL(renderACL, postedACL))
               });
        }

        /// <summary>
        /// Saves the default type of the access page.
        /// </summary>
        /// <param name="defaultAccessPageType">Type of the default access page.</param>
        public static void SaveDefaultAccessPageType(DefaultAccessPageType defaultAccessPageType)
        {
            GlobalSettings.DefaultAccessPageTypeStorageManager.Save(defaultAccessPageType);
        }


        /// <summary>
        /// Saves the default type of the access function.
        /// </summary>
        /// <param name="renderACL">The render ACL.</param>
        /// <param name="postedACL">The posted ACL.</param>
        public static void SaveDefaultAccessFunctionType(AccessControlList renderACL, AccessControlList postedACL)
        {
            SaveDefaultAccessFunctionType(
               new DefaultAccessFunctionType
               {
                   AccessGroups = AccessControlListToAccessGroups(CombineRenderACL_PostedACL(renderACL, postedACL))
               });
        }

        /// <summary>
        /// Saves the default type of the access function.
        /// </summary>
        /// <param name="defaultAccessFunctionType">Type of the default access function.</param>
        public static void SaveDefaultAccessFunctionType(DefaultAccessFunctionType defaultAccessFunctionType)
        {
            GlobalSettings.DefaultAccessFunctionTypeStorageManager.Save(defaultAccessFunctionType);
        }
    }
}
