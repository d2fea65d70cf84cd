namespace EPiServer.DemoSite.UserControls
{
    ///<summary>
    ///This is the footerControl. Here you could add some html to the footer of all your different pages on the site.
    ///</summary>
    public class Footer : ControlBase
    {
    }
}
