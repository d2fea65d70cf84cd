/*
 * Page that lists every visitor group from the dynamic data store in a repeater. The store is
 * queried and the repeater rebound on every load, postbacks included, so the list matches the
 * store at the time of each request.
 */
using System;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Data.Dynamic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.UI.Edit.Controls.Personalization
{
    public class VisitorGroupList : Page
    {
        protected Repeater repeaterAvailableVisitorGroupList;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // load all visitor groups and display them in the list
            IVisitorGroupRepository visitorGroupRepository = new VisitorGroupStore(DynamicDataStoreFactory.Instance);
            repeaterAvailableVisitorGroupList.DataSource = visitorGroupRepository.List();
            repeaterAvailableVisitorGroupList.DataBind();
        }
    }
}
