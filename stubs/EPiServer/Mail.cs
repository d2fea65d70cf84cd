// Stand-in for the CMS's mail module (EPiServer.Mail.*): the site's mail settings, taken from
// system.net/mailSettings, and the site that the site's own entities are bound to (one site).
using System.Configuration;
using System.Net.Configuration;

namespace EPiServer.Mail.Configuration
{
    /// <summary>The mail settings of the sites; the sender address is the from address of system.net/mailSettings/smtp.</summary>
    public class EPiServerMailSection
    {
        private static readonly EPiServerMailSection _instance = new EPiServerMailSection();

        public static EPiServerMailSection Instance { get { return _instance; } }

        public MailSiteElement CurrentSite { get; } = new MailSiteElement();
    }

    public class MailSiteElement
    {
        public MailEditorElement EditorElement { get; } = new MailEditorElement();
    }

    public class MailEditorElement
    {
        public string DefaultFromAddress
        {
            get
            {
                var smtp = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
                return smtp == null ? null : smtp.From;
            }
        }
    }
}

namespace EPiServer.Mail.Core.Site
{
    public interface ISite
    {
        int ID { get; }
    }

    /// <summary>An object that belongs to one site.</summary>
    public interface ISiteAssignable
    {
        ISite Site { get; }
    }

    internal class Site : ISite
    {
        public int ID { get; set; }
    }

    /// <summary>The sites of the installation: this host runs one, with the ID 1.</summary>
    public class SiteHandler
    {
        private static readonly SiteHandler _instance = new SiteHandler();

        public static SiteHandler Instance { get { return _instance; } }

        public ISite CurrentSite { get { return new Site { ID = 1 }; } }

        /// <summary>The site with the ID, or null when there is none.</summary>
        public ISite GetSite(int id)
        {
            return id == CurrentSite.ID ? CurrentSite : null;
        }
    }
}
