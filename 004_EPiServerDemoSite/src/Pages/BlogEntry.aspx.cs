/*
 * Shows one club blog entry, read once per request from the entryid query value. The entry control
 * is filled and shown only when both the entry and the club are found; otherwise it is hidden.
 */
using System;
using EPiServer.Community.Blog;
using EPiServer.Data;
using EPiServer.DemoSite.UserControls.ClubUserControls;

namespace EPiServer.DemoSite.Pages
{
    public partial class BlogEntry : ClubPageBase
    {
        protected const string PARAM_ENTRY_ID = "entryid";

        private Entry _currentEntry;
        public Entry CurrentEntry
        {
            get
            {
                if (_currentEntry == null)
                {
                    //set current blog entry.
                    int entryId = 0;
                    // A missing or non-numeric value leaves entryId at 0, and that 0 is passed to
                    // GetEntry unchanged.
                    int.TryParse(Request.QueryString[PARAM_ENTRY_ID], out entryId);
                    _currentEntry = BlogHandler.Instance.GetEntry(entryId);
                }
                return _currentEntry;
            }
            protected set
            {
                _currentEntry = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // If either the entry or the club is not found, the control is hidden rather than the
            // page failing.
            if (CurrentEntry != null && CurrentClub != null)
            {
                ucBlogEntry.CurrentEntry = CurrentEntry;
                ucBlogEntry.Visible = true;
                ucBlogEntry.DataBind();
            }
            else
            {
                ucBlogEntry.Visible = false;
            }
        }
    }
}
