/*
 * Answers user, group and permission questions against the platform's membership and virtual-role
 * services, and builds and saves access control lists for function pages. GetAccess folds a user's
 * own entry and their groups' entries in an ACL into one bit mask. A new function's ACL is built
 * by MergeFunctionACL in three layers (the function's current entries, then the function type's
 * configured groups, then the extension page's entries) and written by SaveACL. The creator
 * variant adds a user entry before saving. HasAccess and HasCreatePermission check configured
 * access groups and resolve role entries through UserInGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using EPiServer.Security;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.Controllers
{
    public static class UserManager
    {
        public static void SetCurrentUser(HttpContext context, string currentUser)
        {
            // Requires session state on the request, because context.Session is null without it
            // and the indexer call would throw.
            context.Session["UserManager::CurrentUser"] = currentUser;
        }

        public static string GetCurrentUser(HttpContext context)
        {
            return PrincipalInfo.Current.Name;
        }

        public static string[] GetAllUsers()
        {
            MembershipUserCollection users = Membership.GetAllUsers();

            // The array is sized from Count and filled in the collection's enumeration order.
            string[] userNames = new string[users.Count];
            int i = 0;
            foreach (MembershipUser user in users)
            {
                userNames[i++] = user.UserName;
            }
            return userNames;
        }

        public static string[] GetAllGroups()
        {
           return VirtualRoles.GetAllRoles();
        }

        public static string[] GetAllGroupsByUser(string user)
        {
            return VirtualRoles.GetAllRolesForUser(user);
        }

        /// <summary>
        /// Combines access bits with OR. For example, if the user's group Editors has Edit and the
        /// user's own entry has Delete, the result is Read|Edit|Delete.
        /// </summary>
        public static int GetAccess(string user, AccessControlList acl)
        {
            string[] groups = GetAllGroupsByUser(user);

            // Read is always in the result, even when neither the user nor any of their groups has
            // an entry.
            int rtnVal = (int)AccessLevel.Read;
            Dictionary<string, string> aclDictionary = new Dictionary<string, string>();
            foreach (string i in acl.Keys)
            {
                // Maps each entry name to itself so membership checks are quick; Dictionary.Add
                // throws if two entries share a name.
                aclDictionary.Add(acl[i].Name, acl[i].Name);
            }
            string groupName;
            foreach (string i in groups)
            {
                groupName = i;
                if (aclDictionary.ContainsKey(groupName))
                {
                    rtnVal |= (int)acl[aclDictionary[groupName]].Access;
                }
            }
            // The user's own entry is checked after the groups, but because bits are only ORed the
            // order does not change the result.
            if (aclDictionary.ContainsKey(user))
            {
                rtnVal |= (int)acl[aclDictionary[user]].Access;
            }
            return rtnVal;
        }

        public static void UpdateNewFunctionACL(ContentFunctionData contentFunctionData, EPiServer.Core.PageData extensionPage)
        {
            AccessControlList acl = MergeFunctionACL(contentFunctionData, extensionPage);
            SaveACL(contentFunctionData.ContentFunctionLink, acl);
        }

        /// <summary>
        /// Builds a new list and leaves contentFunctionData.ACL unchanged: existing entries are
        /// copied, function-type groups replace same-named entries outright, then extension page
        /// entries are merged in.
        /// </summary>
        private static AccessControlList MergeFunctionACL(ContentFunctionData contentFunctionData, EPiServer.Core.PageData extensionPage)
        {
            AccessFunctionType accessFunctionType = ManageAccessHandler.GetAccessFunctionType(contentFunctionData.FunctionTypeID);
            AccessControlList functionACL = contentFunctionData.ACL;
            AccessControlList acl = new AccessControlList();

            foreach (string i in functionACL.Keys)
            {
                AccessControlEntry ace = functionACL[i];
                acl.Add(new AccessControlEntry(ace.Name, ace.Access, ace.EntityType));
            }

            string groupName;
            //Apply Function type settings
            foreach (AccessGroup ag in accessFunctionType.AccessGroups)
            {
                groupName = ag.GroupName;
                // A function-type setting replaces any copied entry of the same name completely
                // rather than adding bits to it.
                if (acl.Exists(groupName))
                {
                    acl.Remove(groupName);
                }
                acl.Add(new AccessControlEntry(groupName, (AccessLevel)ag.AccessValue, ag.Type));
            }

            //Apply Rule on Extension page
            string actName;
            AccessControlEntry op;
            foreach (KeyValuePair<string, AccessControlEntry> item in extensionPage.ACL)
            {
                actName = item.Value.Name;
                if (acl.Exists(actName))
                {
                    // Read is taken only from the page entry and other existing bits are kept. For
                    // example, existing Read|Edit merged with a page entry of Create gives
                    // Edit|Create.
                    op = new AccessControlEntry(actName, acl[actName].Access & ~AccessLevel.Read | item.Value.Access, item.Value.EntityType);
                    acl.Remove(actName);
                }
                else
                {
                    op = new AccessControlEntry(actName, item.Value.Access, item.Value.EntityType);
                }
                acl.Add(op);
            }
            return acl;
        }

        private static void SaveACL(EPiServer.Core.PageReference pageLink, AccessControlList acl)
        {
            // Wraps the list for the given page and persists it, replacing that page's stored ACL.
            PageAccessControlList pageAcl = new PageAccessControlList(pageLink, acl);
            pageAcl.Save();
        }

        #region Update functions' ACL for creator

        /// <summary>
        /// Update ACL for function granting its creator read, create, edit and delete access
        /// </summary>
        /// <param name="contentFunctionData">Function's data</param>
        /// <param name="extensionPage">Extension page</param>
        internal static void UpdateNewFunctionACLForCreator(ContentFunctionData contentFunctionData, EPiServer.Core.PageData extensionPage)
        {
            AccessControlList acl = MergeFunctionACL(contentFunctionData, extensionPage);
            string userName = contentFunctionData.FunctionPageData.CreatedBy;
            AccessControlEntry ace;
            // An existing creator entry gains only Edit and Delete, so whether it has Read or
            // Create depends on the earlier layers. A new entry gets all four.
            if (acl.Exists(userName))
            {
                ace = new AccessControlEntry(userName, acl[userName].Access | AccessLevel.Edit | AccessLevel.Delete, SecurityEntityType.User);
                acl.Remove(userName);
            }
            else
            {
                ace = new AccessControlEntry(userName, AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Delete, SecurityEntityType.User);
            }
            acl.Add(ace);
            SaveACL(contentFunctionData.ContentFunctionLink, acl);
        }
        #endregion



        public static bool UserInGroup(string user, string group)
        {
            // Checks the standard role provider first, then virtual roles, using a principal built
            // from the user name and the current request.
            return Roles.IsUserInRole(user, group) || VirtualRoles.IsPrincipalInVirtualRole( PrincipalInfo.CreatePrincipal(user), group, System.Web.HttpContext.Current);
        }

        public static bool HasCreatePermission(string user, ContentFunctionType functionType)
        {
            return HasAccess(functionType.FunctionTypeID, user, AccessLevel.Create);
        }

        public static bool HasCreatePermission(string user, EPiServer.DataAbstraction.PageType pageType)
        {
            // Page types that are not extension page types are not restricted, so anyone may
            // create them.
            if (!PageTypeManager.IsExtensionPageType(pageType.ID))
            {
                return true;
            }
            AccessPageType accessPageType = ManageAccessHandler.GetAccessPageType(pageType.ID);
            // A page type with no stored access settings denies creation.
            if (accessPageType == null || accessPageType.AccessGroups == null)
            {
                return false;
            }
            foreach (AccessGroup ag in accessPageType.AccessGroups)
            {
                // User entries match by case-insensitive name, and role entries match through
                // group membership.
                if ((ag.Type == SecurityEntityType.User && string.Compare(ag.GroupName, user, true) == 0) ||
                    (ag.Type == SecurityEntityType.Role && UserInGroup(user, ag.GroupName)))
                {
                    // The Create bit must be set; other bits on the same entry do not count.
                    if ((ag.AccessValue & (int)AccessLevel.Create) == (int)AccessLevel.Create)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every bit in accessLevel must be present on a single matching group. For example, asking
        /// for Read|Edit fails when one group grants only Read and another only Edit.
        /// </summary>
        public static bool HasAccess(int functionTypeId, string user, AccessLevel accessLevel)
        {
            AccessFunctionType accessFunctionType = ManageAccessHandler.GetAccessFunctionType(functionTypeId);
            if (accessFunctionType == null || accessFunctionType.AccessGroups == null)
            {
                return false;
            }

            return accessFunctionType.AccessGroups.Where<AccessGroup>(
                                        ag => (ag.Type == SecurityEntityType.User && ag.GroupName.Equals(user, StringComparison.OrdinalIgnoreCase)) || (ag.Type == SecurityEntityType.Role && UserInGroup(user, ag.GroupName)))
                                                   .Any<AccessGroup>(
                                                        ag => ((ag.AccessValue & (int)accessLevel) == (int)accessLevel));
        }
    }
}
