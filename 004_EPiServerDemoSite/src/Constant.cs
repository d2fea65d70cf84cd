namespace EPiServer.DemoSite
{
    /// <summary>
    /// Holds default constant value
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// Note that beginning Template folder (Templates/...)
        /// </summary>
        public const string TemplatePath = "/Templates/DemoSite/";
    }

    /// <summary>
    /// Roots of the site's images, styles, scripts, jQuery UI themes and services; each ends in "/".
    /// </summary>
    public static class Styles
    {
        public const string Images = Constant.TemplatePath + "Styles/Images/";
        public const string StyleRoot = Constant.TemplatePath + "Styles/";
        public const string ScriptRoot = Constant.TemplatePath + "Scripts/";
        public const string JQUIThemeRoot = Constant.TemplatePath + "Styles/JQueryUIThemes/";
        public const string ServicesRoot = Constant.TemplatePath + "Services/";
    }
}
