/*
 * Drives two installer wizard steps and the upgrade wizard in live Windows Forms windows.
 * ShowSteps places the administrator step before the mail step in one wizard. MoveNext validates
 * the current step and moves on only when its values pass, and Errors then reads the message each
 * text box got from the step's private ErrorProvider. The upgrade test builds web application
 * folders holding empty assemblies of chosen versions and checks which of them the wizard offers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using EPiServer.Composer.Wizard;
using EPiServer.DemoSite.Wizard.Controls;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The installer steps run in the installer's wizard stand-in, under an X server (xvfb-run).
public class InstallerTests
{
    /// <summary>
    /// Searches the whole control tree by name. Single throws when no control, or more than one,
    /// carries the name, and the cast throws when the control has another type.
    /// </summary>
    private static T Find<T>(Control root, string name) where T : Control
    {
        return (T)root.Controls.Find(name, true).Single();
    }

    private static string[] Errors(Control step, string providerField, params string[] boxes)
    {
        // The provider field is private and named differently per step ("errorProvider" on the
        // administrator step, "ErrorProvider" on the mail step), so it is read by reflection.
        // GetError gives an empty string for a box without an error.
        var provider = (ErrorProvider)step.GetType().GetField(providerField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(step);
        return boxes.Select(box => provider.GetError(Find<Control>(step, box))).ToArray();
    }

    private static WizardBase ShowSteps(out CommunityAdminCredentialsControl credentials, out EPiServerMailEditorUserControl mail)
    {
        var wizard = new WizardBase();
        credentials = new CommunityAdminCredentialsControl(wizard);
        mail = new EPiServerMailEditorUserControl(wizard);
        wizard.Pages.Add(credentials);
        wizard.Pages.Add(mail);
        wizard.Show();
        return wizard;
    }

    [Fact]
    public void TheAdministratorStepRefusesEmptyValuesAndAMismatchThenHandsBackTheAccount()
    {
        CommunityAdminCredentialsControl step;
        EPiServerMailEditorUserControl mail;
        var wizard = ShowSteps(out step, out mail);
        string[] boxes = { "txtAdminUserName", "txtAdminUserPassword", "txtAdminUserPasswordValidate" };

        // With every box empty, the user name and password are required, while the empty
        // confirmation gets no error of its own.
        Assert.False(wizard.MoveNext());
        Assert.Equal(new[] { "A value is required.", "A value is required.", "" }, Errors(step, "errorProvider", boxes));

        step.AdminUserName = "admin";
        step.AdminUserPassword = "Secret";
        // The confirmation differs only in case. The mismatch is reported on the confirmation box,
        // and the earlier messages are cleared to empty strings.
        Find<TextBox>(step, "txtAdminUserPasswordValidate").Text = "secret";
        Assert.False(wizard.MoveNext());
        Assert.Equal(new[] { "", "", "The two passwords are not the same." }, Errors(step, "errorProvider", boxes));

        Find<TextBox>(step, "txtAdminUserPasswordValidate").Text = "Secret";
        // Once both passwords match exactly, the wizard moves to the mail step and the step hands
        // back the typed account.
        Assert.True(wizard.MoveNext());
        Assert.True(mail.Visible);
        Assert.Equal(new[] { "admin", "Secret" }, new[] { step.AdminUserName, step.AdminUserPassword });
        wizard.Dispose();
    }

    [Fact]
    public void TheMailStepValidatesServerPortUrlAndAddressesThenHandsBackTheNineSettings()
    {
        CommunityAdminCredentialsControl credentials;
        EPiServerMailEditorUserControl step;
        var wizard = ShowSteps(out credentials, out step);
        // The same text as user name, password and confirmation passes the administrator step,
        // which only leads to the mail step.
        credentials.AdminUserName = credentials.AdminUserPassword = "admin";
        Find<TextBox>(credentials, "txtAdminUserPasswordValidate").Text = "admin";
        Assert.True(wizard.MoveNext());
        string[] boxes = { "MailServerAddressTextBox", "MailServerPortTextBox", "WebSiteUrlTextBox", "EditorFromAddressTextBox", "MailingFromEmailTextBox" };
        Action<string, string, string, string, string> type = (server, port, url, editor, from) =>
        {
            Find<TextBox>(step, boxes[0]).Text = server;
            Find<TextBox>(step, boxes[1]).Text = port;
            Find<TextBox>(step, boxes[2]).Text = url;
            Find<TextBox>(step, boxes[3]).Text = editor;
            Find<TextBox>(step, boxes[4]).Text = from;
        };
        const string invalidServer = "This is not a valid mail server name.", invalidAddress = "This is not a valid e-mail address.";

        Assert.False(wizard.MoveNext());
        // The port message quotes the typed text, here the empty string, and both address boxes
        // share one message.
        Assert.Equal(new[] { invalidServer, "'' is not a valid port number.", "A value is required.", invalidAddress, invalidAddress }, Errors(step, "ErrorProvider", boxes));

        // 65536 is one above the highest port number and is refused, while 65535 passes later. "a
        // b@c" and "editor@" are refused as addresses, and this server name is refused while
        // mail.overlook.test later passes.
        type("smtp.example.com", "65536", "http://localhost/", "a b@c", "editor@");
        Assert.False(wizard.MoveNext());
        Assert.Equal(new[] { invalidServer, "'65536' is not a valid port number.", "", invalidAddress, invalidAddress }, Errors(step, "ErrorProvider", boxes));

        // The account box stays disabled until CRAM-MD5 authentication is chosen.
        Assert.False(Find<TextBox>(step, "MailServerAccountTextBox").Enabled);
        Find<RadioButton>(step, "MailServerCramMD5Button").Checked = true;
        Assert.True(Find<TextBox>(step, "MailServerAccountTextBox").Enabled);
        Find<TextBox>(step, "MailServerAccountTextBox").Text = "mailer";
        Find<TextBox>(step, "MailServerPasswordTextBox").Text = "pw";
        Find<TextBox>(step, "MailingFromNameTextBox").Text = "Overlook";
        type("mail.overlook.test", "65535", "http://localhost/", "a@b", "noreply@overlook.test");
        Assert.True(wizard.MoveNext());
        // The auth mode comes back as the name "CramMD5", and the other settings come back as
        // typed.
        Assert.Equal(new[] { "mail.overlook.test", "65535", "CramMD5", "mailer", "pw", "http://localhost/", "a@b", "noreply@overlook.test", "Overlook" },
            new[] { step.SmtpServerAddress, step.SmtpServerPort, step.SmtpServerAuthMode, step.SmtpAccount, step.SmtpPassword, step.WebSiteUrl, step.MailFromAddress, step.DefaultFromAddress, step.DefaultFromName });
    }

    private static void WebApplication(string sites, string name, string cms, string addOn, string addOnUI)
    {
        // Each application gets name/bin under the sites folder, holding only the assemblies whose
        // version is given; a null version leaves that assembly out.
        string bin = Path.Combine(sites, name, "bin");
        Directory.CreateDirectory(bin);
        foreach (var assembly in new[] { Tuple.Create("EPiServer", cms), Tuple.Create("Galvinia.Extension", addOn), Tuple.Create("Galvinia.Extension.UI", addOnUI) }.Where(a => a.Item2 != null))
        {
            // The dynamic assembly has only a name, a version and an empty module. Save access
            // with bin as its directory writes it there as name.dll.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assembly.Item1) { Version = new Version(assembly.Item2) }, AssemblyBuilderAccess.Save, bin);
            builder.DefineDynamicModule(assembly.Item1, assembly.Item1 + ".dll");
            builder.Save(assembly.Item1 + ".dll");
        }
    }

    [Fact]
    public void TheUpgradeWizardListsOnlyApplicationsOnTheInstallersCmsVersionWithTheAddOnIn40()
    {
        string sites = Path.Combine(Path.GetTempPath(), "sites-" + Guid.NewGuid());
        // The accepted CMS version is read from the CMS assembly next to the wizard's assembly, so
        // the test follows whatever version ships with it.
        string cms = AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(typeof(ComposerUpgradeWizard).Assembly.Location), "EPiServer.dll")).Version.ToString();
        WebApplication(sites, "lowest", cms, "4.0.0.0", "4.0.0.0");
        WebApplication(sites, "highest", cms, "4.0.65535.65535", "4.0.65535.65535");
        WebApplication(sites, "other-cms", "5.2.375.7", "4.0.1.0", "4.0.1.0");
        WebApplication(sites, "older-add-on", cms, "3.9.0.0", "4.0.1.0");
        WebApplication(sites, "newer-add-on-ui", cms, "4.0.1.0", "4.1.0.0");
        WebApplication(sites, "no-add-on-ui", cms, "4.0.1.0", null);
        WebApplication(sites, "no-cms", null, "4.0.1.0", "4.0.1.0");
        // The static folder holds for every later tree view. Tests of this assembly run one at a
        // time, so no other test sees it change mid-run.
        WebServerTreeView.SitesFolder = sites;

        using (var wizard = new ComposerUpgradeWizard("Upgrade.xml"))
        {
            wizard.Show();
            Assert.True(wizard.MoveNext());
            // The names are sorted before the comparison, so the order of the tree nodes doesn't
            // matter.
            var listed = wizard.Pages[1].Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n);
            Assert.Equal(new[] { "highest", "lowest" }, listed);
        }
    }
}
