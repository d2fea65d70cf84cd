/*
 * Holds the fixed English texts of the demo site installer's steps. Each property returns a
 * literal string, so no culture or resource lookup takes place.
 */
namespace EPiServer.DemoSite.Wizard.Properties
{
    /// <summary>
    /// The texts of the installer steps.
    /// </summary>
    internal static class Resources
    {
        internal static string AdminAccountTitle { get { return "Community administrator account"; } }
        internal static string AdminAccountUserName { get { return "Administrator user name"; } }
        internal static string AdminAccountPassword { get { return "Administrator password"; } }
        /// <summary>
        /// Format string with one placeholder, {0}, to be filled with string.Format.
        /// </summary>
        internal static string WizardFrameFormTitleFormat { get { return "Demo site installation {0}"; } }
        internal static string ValueRequired { get { return "A value is required."; } }
        internal static string PasswordNotSame { get { return "The two passwords are not the same."; } }
        internal static string InvalidMailServer { get { return "This is not a valid mail server name."; } }
        /// <summary>
        /// {0} stands for the rejected port text.
        /// </summary>
        internal static string ValueIsNotAValidPortNumber { get { return "'{0}' is not a valid port number."; } }
        internal static string InvalidEmailAddress { get { return "This is not a valid e-mail address."; } }
    }
}
