// Stand-in for the installer's wizard framework (EPiServer.Install.*), a WinForms host program. It is
// plain: a wizard window that shows its pages one at a time and lets each step validate itself before
// the next, and a site list that takes the web applications from a folder standing in for the web server.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EPiServer.Install.UI;
using EPiServer.Install.UI.Controls;
using EPiServer.Install.WebServer;

namespace EPiServer.Install.UI
{
    public class StepValidationEventArgs : EventArgs
    {
        public StepValidationEventArgs(Control currentPage)
        {
            CurrentPage = currentPage;
        }

        public Control CurrentPage { get; private set; }

        /// <summary>Set by a handler that finds the step's input invalid; the wizard then stays on the step.</summary>
        public bool Error { get; set; }
    }

    /// <summary>A wizard window: Back and Next buttons under the current page; Finish on the last page closes it with OK.</summary>
    public class WizardBase : Form
    {
        private readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill };
        private readonly Button _backButton = new Button { Text = "< Back" };
        private readonly Button _nextButton = new Button { Text = "Next >" };
        private int _current;

        public WizardBase()
        {
            ClientSize = new Size(560, 380);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            buttons.Controls.Add(_nextButton);
            buttons.Controls.Add(_backButton);
            Controls.Add(_pagePanel);
            Controls.Add(buttons);
            _backButton.Click += delegate { ShowPage(_current - 1); };
            _nextButton.Click += delegate { MoveNext(); };
            Pages = new List<Control>();
        }

        public event EventHandler<StepValidationEventArgs> ValidatingStep;

        public List<Control> Pages { get; private set; }

        /// <summary>Called when the window loads, before the pages are laid out.</summary>
        protected virtual void PreShow()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            PreShow();
            foreach (var page in Pages)
            {
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                _pagePanel.Controls.Add(page);
            }
            ShowPage(0);
            base.OnLoad(e);
        }

        /// <summary>What the Next button does: raises ValidatingStep for the current page and moves on when no handler set Error.</summary>
        public bool MoveNext()
        {
            var args = new StepValidationEventArgs(Pages[_current]);
            if (ValidatingStep != null)
            {
                ValidatingStep(this, args);
            }
            if (args.Error)
            {
                return false;
            }
            if (_current == Pages.Count - 1)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                ShowPage(_current + 1);
            }
            return true;
        }

        private void ShowPage(int index)
        {
            Pages[_current].Visible = false;
            _current = index;
            Pages[index].Visible = true;
            _backButton.Enabled = index > 0;
            _nextButton.Text = index == Pages.Count - 1 ? "Finish" : "Next >";
            Text = string.Format("Step {0} of {1}", index + 1, Pages.Count);
        }
    }
}

namespace EPiServer.Install.CMS.UI.Wizards
{
    /// <summary>The wizard that installs a module on a web application: a page naming the script, then the site list.</summary>
    public class InstallModuleWizard : WizardBase
    {
        public InstallModuleWizard(string scriptPath)
        {
            Pages.Add(new Label { Text = "This wizard runs " + scriptPath + " on the web application that you select on the next page.", Padding = new Padding(12) });
            Pages.Add(new SelectSiteControl());
        }
    }
}

namespace EPiServer.Install.Common
{
    public static class ProductVersion
    {
        /// <summary>The version of the CMS assembly (EPiServer.dll) in the installer's folder.</summary>
        public static string Version(string directory)
        {
            return AssemblyName.GetAssemblyName(Path.Combine(directory, "EPiServer.dll")).Version.ToString();
        }
    }
}

namespace EPiServer.Install.WebServer
{
    public class WebApplication
    {
        public WebApplication(string name, string physicalPath)
        {
            Name = name;
            PhysicalPath = physicalPath;
        }

        public string Name { get; private set; }
        public string PhysicalPath { get; private set; }

        /// <summary>Whether the application's bin folder holds the assembly file.</summary>
        public bool IsSiteWithAssembly(string assemblyFileName)
        {
            return File.Exists(Path.Combine(Path.Combine(PhysicalPath, "bin"), assemblyFileName));
        }
    }
}

namespace EPiServer.Install.UI.Controls
{
    /// <summary>The wizard page that lists the web server's applications that the wizard may work on.</summary>
    public class SelectSiteControl : UserControl
    {
        private readonly WebServerTreeView _treeView = new WebServerTreeView { Dock = DockStyle.Fill };

        public SelectSiteControl()
        {
            Controls.Add(_treeView);
        }

        /// <summary>Decides which applications are listed; all are when it is not set.</summary>
        public Func<WebApplication, bool> ShouldListApplication { get; set; }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                _treeView.ListApplications(ShouldListApplication);
            }
            base.OnVisibleChanged(e);
        }
    }

    /// <summary>The web server's applications as a list: each folder in SitesFolder is one application.</summary>
    public class WebServerTreeView : TreeView
    {
        /// <summary>The folder standing in for the web server; the host program sets it.</summary>
        public static string SitesFolder { get; set; }

        internal void ListApplications(Func<WebApplication, bool> shouldList)
        {
            Nodes.Clear();
            foreach (var folder in Directory.GetDirectories(SitesFolder))
            {
                var application = new WebApplication(Path.GetFileName(folder), folder);
                if (shouldList == null || shouldList(application))
                {
                    Nodes.Add(application.Name);
                }
            }
        }

        /// <summary>Whether the file is an assembly whose version lies between the two, both included.</summary>
        public static bool MatchAssembly(string path, Version lowest, Version highest)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            var version = AssemblyName.GetAssemblyName(path).Version;
            return version >= lowest && version <= highest;
        }
    }
}
