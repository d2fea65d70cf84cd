namespace EPiServer.DemoSite.UserControls
{
    public partial class OpenIDLoginRegister
    {
        protected global::System.Web.UI.WebControls.Panel pnlRegister;
        protected global::System.Web.UI.WebControls.Label lblFirstName;
        protected global::System.Web.UI.WebControls.TextBox txtFirstName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valFirstName;
        protected global::System.Web.UI.WebControls.Label lblLastName;
        protected global::System.Web.UI.WebControls.TextBox txtLastName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valLastName;
        protected global::System.Web.UI.WebControls.Label lblEmail;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator valRequiredEmail;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator valEmail;
        protected global::System.Web.UI.WebControls.Button btnRegister;
        protected global::System.Web.UI.WebControls.HiddenField hdfBirthDate;
        protected global::System.Web.UI.WebControls.HiddenField hdfGender;
        protected global::System.Web.UI.WebControls.HiddenField hdfCountry;
        protected global::System.Web.UI.WebControls.HiddenField hdfNickname;
        protected global::System.Web.UI.WebControls.HiddenField hdfCulture;
        protected global::System.Web.UI.WebControls.HiddenField hdfLanguage;
        protected global::System.Web.UI.WebControls.HiddenField hdfMailAddress;
        protected global::System.Web.UI.WebControls.HiddenField hdfPostalCode;
        protected global::System.Web.UI.WebControls.HiddenField hdfTimeZone;
        protected global::System.Web.UI.WebControls.HiddenField hdfClaimedIdentifier;
        protected global::System.Web.UI.WebControls.HiddenField hdfFriendlyIdentifier;
    }
}
