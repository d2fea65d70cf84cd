/*
 * Edit control for ClubListProperty, shown as a drop-down of public clubs. CreateEditControls
 * builds the list and then calls SetupEditControls to select the stored value. ApplyEditChanges
 * writes the chosen item's value back to the property as a string.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using EPiServer.Editor;
using EPiServer.Enterprise;
using EPiServer.Globalization;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using EPiServer.Community.Club;
using EPiServer.Core;
namespace EPiServer.DemoSite.ComposerFunctions.ClubBlogs
{
  public class ClubListPropertyControl : EPiServer.Web.PropertyControls.PropertyStringControl
  {
    public override void CreateEditControls()
    {
      this.ListClub = new DropDownList();

      //Only public clubs will be shown in the Club Blog Content Function.
      int totalItemCount;
      // Requests every active club, hidden or visible, in one page of Int32.MaxValue rows sorted
      // by title. The public filter below keeps that title order.
      ClubCollection allClubs = ClubHandler.Instance.GetClubs(EPiServer.Common.EntityStatus.Active, ClubHideStatus.Hidden | ClubHideStatus.Visible, null, 1, Int32.MaxValue, out totalItemCount, //Get all non deleted clubs
                                                                new ClubSortOrder(ClubSortField.Title, EPiServer.Common.Sorting.SortingDirection.Ascending));

      var publicClubs = allClubs.Where(club => club.SecurityStatus == SecurityStatus.Public);
      string item = LanguageManager.Instance.Translate("/club/clubblogcontentfunction/notselected");

      // The "not selected" entry stores the not-found page id as its value. Choosing it saves that
      // id instead of a club id.
      this.ListClub.Items.Add(new ListItem(item, Convert.ToInt16(EPiServer.Core.PageData.NotFoundPageId).ToString()));
      foreach (var listItem in publicClubs.Select(club => new ListItem { Text = club.Header, Value = club.ID.ToString() }))
      {
        this.ListClub.Items.Add(listItem);
      }

      this.ListClub.CssClass = "episize240";

      this.ApplyControlAttributes(this.ListClub);
      this.Controls.Add(this.ListClub);

      this.SetupEditControls();
    }

    protected override void SetupEditControls()
    {
      string ClubID = ClubList.Value as string;
      if (!string.IsNullOrEmpty(ClubID))
      {
        // A stored id with no matching item gives IndexOf(null), which is -1, and that clears the
        // selection.
        ListClub.SelectedIndex = ListClub.Items.IndexOf(ListClub.Items.FindByValue(ClubID));
      }
    }

    public override void ApplyEditChanges()
    {
      // Saves the selected item's value, so the property always holds the string form of an id.
      ClubList.Value = ListClub.SelectedItem.Value;
    }

    public ClubListProperty ClubList
    {
      get { return base.PropertyData as ClubListProperty; }
    }

    protected DropDownList ListClub;
  }
}
