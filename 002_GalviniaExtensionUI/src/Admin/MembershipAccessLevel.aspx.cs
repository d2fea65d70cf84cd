/*
 * Admin page for editing who may access one function type or one page type. The query string gives
 * the area in "type" (parsed as a MALArea name) and the object in "oid"; both are cached in
 * ViewState on first read so postbacks keep them. Each load fetches the object's access list from
 * ManageAccessHandler, keeps a copy in ViewState as CurrentACL and binds it to the editor. Save
 * passes both the stored and the posted lists to the handler, while Delete removes the posted
 * names from the stored list and saves that; both clear two extension caches.
 */
using System;
using System.Web.Script.Services;
using System.Web.Services;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using EPiServer.Security;
using EPiServer.UI;
using EPiServer.UI.WebControls;
using GenericTypes = Galvinia.Extension.Core.ExtensionGeneric;

namespace Galvinia.Extension.UI.Admin
{
    public class MembershipAccessLevel : SystemPageBase
    {
        #region Controls

        protected EPiServer.UI.WebControls.MembershipAccessLevel sidList;
        protected ToolButton UserGroupAddButton;
        protected ToolButton SaveButton;
        protected ToolButton DeleteButton;
        #endregion

        public MembershipAccessLevel() : base(0,0)
        {
            
        }

        #region Page events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Set before BindMAL so the editor offers all five levels, Administer included, when
            // it renders the bound list.
            sidList.AccessLevelValues = _accessLevels;
            BindMAL();
        }

        #endregion

        [ScriptMethod]
        [WebMethod]
        public static void Save()
        {

        }

        private AccessLevel[] _accessLevels = new AccessLevel[]
			{
				AccessLevel.Read, 
				AccessLevel.Create, 
				AccessLevel.Edit, 
				AccessLevel.Delete, 
				AccessLevel.Administer,
			};


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            SystemMessageContainer.Heading = String.Empty;
            SystemMessageContainer.Message = string.Empty;
            SystemMessageContainer.Name = string.Empty;
        }

        #region toolbutton events
        protected void ACLSaveButton_Click(object sender, EventArgs e)
        {
            // A missing or non-numeric oid gives 0, and nothing is saved.
            if (Id == 0)
            {
                return;
            }

            ClearCache();

            // A type outside these two areas saves nothing but still clears the caches and
            // rebinds.
            switch (AccessType)
            {
                case GenericTypes.MALArea.FunctionTypeDefinition:
                    ManageAccessHandler.SaveAccessFunctionType(CurrentACL, sidList.PostedAcl, Id);
                    break;

                case GenericTypes.MALArea.PageTypeDefinition:
                    ManageAccessHandler.SaveAccessPageType(CurrentACL, sidList.PostedAcl, Id);
                    break;
            }
            // Rebinding reloads the list from storage, so the editor and CurrentACL show what was
            // just saved.
            BindMAL();
        }

        static void ClearCache()
        {
            //clear cache
            Galvinia.Extension.Cache.ExtensionCacheManager.Instance.SpecializedDataCache.Remove(ContainerManager.GetExtensionDataPage());
            Galvinia.Extension.Cache.ExtensionCacheManager.Instance.FunctionBarCache.ClearLocal();
        }

        protected void ACLDeleteButton_Click(object sender, EventArgs e)
        {
            if (Id == 0)
            {
                return;
            }

            // Entries are removed by name, so each posted user or group leaves the stored list
            // whatever its access level.
            foreach (var item in sidList.PostedAcl)
            {
                CurrentACL.Remove(item.Value.Name);
            }

            switch (AccessType)
            {
                case GenericTypes.MALArea.FunctionTypeDefinition:
                    ManageAccessHandler.SaveAccessFunctionType(CurrentACL, null, Id);
                    break;

                case GenericTypes.MALArea.PageTypeDefinition:
                    ManageAccessHandler.SaveAccessPageType(CurrentACL, null, Id);
                    break;
            }
            ClearCache();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Starts from an empty list so that an area matching neither case binds no entries. The
        /// results of the two Load calls are not kept. DeleteButton is data-bound as well, so
        /// binding expressions in its markup are evaluated.
        /// </summary>
        private void BindMAL()
        {
            var acl = new AccessControlList();
            switch (AccessType)
            {
                case GenericTypes.MALArea.FunctionTypeDefinition:
                    acl = ManageAccessHandler.GetACLOfFunctionType(Id);
                    Core.ContentFunctionType.Load(Id);
                    break;

                case GenericTypes.MALArea.PageTypeDefinition:
                    acl = ManageAccessHandler.GetACLOfPageType(Id);
                    EPiServer.DataAbstraction.PageType.Load(Id);
                    break;

            }

            CurrentACL = acl;

            sidList.RenderAcl = acl;
            sidList.DataBind();
            DeleteButton.DataBind();
        }

        private GenericTypes.MALArea AccessType
        {
            get
            {
                if (ViewState["Galvinia::MAL:type"] == null)
                {
                    string type = Request.QueryString["type"] ?? String.Empty;
                    ViewState["Galvinia::MAL:type"] = type;
                }

                // A missing type is stored as an empty string, and Enum.Parse throws on that or on
                // any name that is not a MALArea member, so the page needs a valid type in the
                // query string.
                return (GenericTypes.MALArea)Enum.Parse(typeof(GenericTypes.MALArea), ViewState["Galvinia::MAL:type"].ToString());
            }
        }

        private int Id
        {
            get
            {
                if (ViewState["Galvinia::MAL:objectId"] == null)
                {
                    int tmp = 0;

                    int.TryParse(Request.QueryString["oid"], out tmp);
                    ViewState["Galvinia::MAL:objectId"] = tmp;
                }

                return (int)ViewState["Galvinia::MAL:objectId"];
            }
        }
        private AccessControlList CurrentACL
        {
            // With nothing stored, a fresh empty list is returned and not saved back. Once a list
            // is stored, the same instance comes back on each read, which is why the removals in
            // ACLDeleteButton_Click are seen by the save that follows them.
            get { return (AccessControlList)(ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] ?? new AccessControlList()); }
            set
            {
                if (value != null)
                {
                    ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] = value;
                }
                else
                {
                    ViewState["Galvinia::ExtensionManager::FunctionTypeAccess::AccessControlList"] = new AccessControlList();
                }

            }
        }

        #endregion
    }

}
