/*
 * A string page property that stores a club id and is edited through ClubListPropertyControl.
 */
using System;
using System.Collections.Generic;
using System.Web;
using EPiServer.Common.Comments;
using EPiServer.Community.Club;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.PlugIn;
using EPiServer.Web.PropertyControls;
namespace EPiServer.DemoSite.ComposerFunctions.ClubBlogs
{
  [Serializable]
  [PageDefinitionTypePlugIn(DisplayName = "ClubListProperty", Description = "Community Club List Property", LanguagePath = "/customproperty/clublistproperty")]
  public class ClubListProperty : PropertyString
  {
    public override IPropertyControl CreatePropertyControl()
    {
      return new ClubListPropertyControl();
    }
  }
}
