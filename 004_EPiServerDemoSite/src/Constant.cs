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
}
