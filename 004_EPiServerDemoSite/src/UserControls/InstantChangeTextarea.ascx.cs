/*
 * Backs an inline-editable interests textarea. The markup reads ServiceUrl, InitValue and
 * PredefinedListItem, and Page_Load registers the JSON and jQuery scripts the control needs.
 */
using System.Collections.Generic;

using EPiServer.DemoSite.Extensions;

namespace EPiServer.DemoSite.UserControls
{
    public partial class InstantChangeTextarea : ControlBase
    {
        public string ServiceUrl { get { return "/Templates/DemoSite/Services/CommunityProfile.svc/SaveInterests"; } }
        public string InitValue { get; set; }
        public List<string> PredefinedListItem { get; set; }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Page.RegisterClientScriptFile("json2.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/json2.js"));
            this.Page.RegisterClientScriptFile("jquery.instanttextbox.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.instanttextbox.js"));
        }
    }
}
