using EPiServer.Core;

namespace EPiServer.DemoSite.UserControls
{
    ///<summary>
    ///This is the headerControl. Here you could add some html to the header of all your different pages on the site.
    ///</summary>
    public class Header : ControlBase
    {
        protected TopMenu TopMenu;

        #region public Properties

        protected string LogoImage
        {
            get
            {
                var url = CurrentPage["LogoImage"] as string;
                // Gives an empty string when the page property is missing or not a string, so the
                // markup never gets null.
                return !string.IsNullOrEmpty(url) ? url : string.Empty;
            }
        }

        protected string StartPageUrl
        {
            // When no start page is configured this returns an empty string and GetPage is never
            // called.
            get { return !PageReference.IsNullOrEmpty(PageReference.StartPage) ? DataFactory.Instance.GetPage(PageReference.StartPage).LinkURL : string.Empty; }
        }

        #endregion
    }
}
