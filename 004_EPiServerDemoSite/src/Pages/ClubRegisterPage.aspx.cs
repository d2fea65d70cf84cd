/*
 * Code-behind for the club registration page; the registration control does the work and Page_Load
 * is empty.
 */
using System;

namespace EPiServer.DemoSite.Pages
{
    public class ClubRegister : ComposerPageBase
    {
        protected EPiServer.DemoSite.UserControls.ClubUserControls.ClubRegister RegisterClubControl;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
