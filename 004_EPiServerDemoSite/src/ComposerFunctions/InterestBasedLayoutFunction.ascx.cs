/*
 * Hides its content area when the "InterestSelector" property holds no values. This happens only
 * outside edit mode, so editors always see the area.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer.Core;
using EPiServer.SpecializedProperties;
using EPiServer.DemoSite.CustomProperties;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;
using Galvinia.Extension.UI.WebControls;
using EPiServer.DemoSite.Pages;

namespace EPiServer.DemoSite.ComposerFunctions
{
  public partial class InterestBasedLayoutFunction : BaseContentFunction
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      if (!IsEditMode)
      {
        // The area is shown only when the interest selector has values
        InterestSelector interestSelector = (ContentFunctionData.Property["InterestSelector"] as InterestSelector);
        if (interestSelector != null)
        {
          // When the property is missing or is not an InterestSelector, the area keeps the
          // visibility set in markup.
          InserestBasedLayoutMainArea.Visible = !interestSelector.IsNull && interestSelector.HasValues();
        }
      }
    }
  }
}
