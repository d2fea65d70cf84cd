// Example that plays the installer's part (003, 005) on the installer's stand-in:
//   Installer.exe steps           shows the demo site's administrator account and mail settings steps,
//                                 and prints what they hand back when the wizard is finished
//   Installer.exe upgrade FOLDER  shows the add-on's upgrade wizard, whose site list holds the web
//                                 applications in FOLDER that it may upgrade, and prints that list
using System;
using System.Linq;
using System.Windows.Forms;
using EPiServer.Composer.Wizard;
using EPiServer.DemoSite.Wizard.Controls;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;

namespace Installer
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "upgrade")
            {
                WebServerTreeView.SitesFolder = args[1];
                var upgrade = new ComposerUpgradeWizard("Upgrade.xml");
                upgrade.ShowDialog();
                var list = upgrade.Pages[1].Controls.OfType<TreeView>().Single();
                Console.WriteLine("Listed for upgrade: " + string.Join(", ", list.Nodes.Cast<TreeNode>().Select(n => n.Text)));
                return 0;
            }
            if (args.Length == 1 && args[0] == "steps")
            {
                var wizard = new WizardBase();
                var credentials = new CommunityAdminCredentialsControl(wizard);
                var mail = new EPiServerMailEditorUserControl(wizard);
                wizard.Pages.Add(credentials);
                wizard.Pages.Add(mail);
                if (wizard.ShowDialog() == DialogResult.OK)
                {
                    Console.WriteLine("AdminUserName={0} AdminUserPassword={1}", credentials.AdminUserName, credentials.AdminUserPassword);
                    Console.WriteLine("SmtpServerAddress={0} SmtpServerPort={1} SmtpServerAuthMode={2} SmtpAccount={3} SmtpPassword={4}",
                        mail.SmtpServerAddress, mail.SmtpServerPort, mail.SmtpServerAuthMode, mail.SmtpAccount, mail.SmtpPassword);
                    Console.WriteLine("WebSiteUrl={0} MailFromAddress={1} DefaultFromAddress={2} DefaultFromName={3}",
                        mail.WebSiteUrl, mail.MailFromAddress, mail.DefaultFromAddress, mail.DefaultFromName);
                }
                return 0;
            }
            Console.Error.WriteLine("usage: Installer.exe steps | upgrade FOLDER");
            return 2;
        }
    }
}
