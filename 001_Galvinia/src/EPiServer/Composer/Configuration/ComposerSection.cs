/*
 * Defines the Composer configuration section and keeps one lazily loaded static instance of it.
 * Initialize picks the source by host type: web.config for web applications, or a file named after
 * the parent site's SiteId plus ".config" for other hosts. Service hosts load nothing there. The
 * Instance getter loads from web.config whenever nothing is loaded yet, so a non-web host must
 * call Initialize with its own host type before the first read. The properties map XML attributes
 * to typed values, and GetWebHelpUrl builds a help address from a template and this assembly's
 * version.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.Framework.Initialization;
using EPiServer.Shell;
using EPiServer.Shell.Modules;
using log4net;

namespace EPiServer.Composer.Configuration
{
    public class ComposerSection : ConfigurationSection
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (ComposerSection));
        private static ComposerSection _instance;
        private static object syncRoot = new object();
        /// <summary>
        /// Does nothing once an instance exists, so only the first successful load counts. With
        /// HostType.Service both branches are skipped and _instance stays null, so a later Instance
        /// read falls back to web.config.
        /// </summary>
        public static void Initialize(HostType hostType)
        {
            if (_instance == null)
            {
                if (hostType == HostType.WebApplication)
                {
                    log.Info("Load config section for Composer from web.config");
                    // The `as` cast yields null when the section is absent or of another type, and
                    // Instance then logs its error.
                    _instance = ConfigurationManager.GetSection("episerverModules/composer") as ComposerSection;
                }
                else if (hostType != HostType.Service)
                {
                    log.Info("Load config section for Composer from [siteId].config");
                    // The file name is the site id followed by ".config", for example site id
                    // "Site1" gives "Site1.config".
                    var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Settings.Instance.Parent.SiteId + ".config" };
                    var cfg = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                    _instance = (cfg.GetSectionGroup("episerverModules").Sections["composer"] as ComposerSection);
                }
            }
        }

        /// <summary>
        /// The null check is repeated inside the lock so that concurrent first readers trigger one
        /// load. The load always asks for the web-application source, whatever the real host is.
        /// </summary>
        public static ComposerSection Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            Initialize(HostType.WebApplication);
                        }
                    }
                }

                // Reached when loading produced nothing. The error is logged on every such read
                // and callers receive null.
                if (_instance == null)
                {
                    log.Error("Failed to Load config. The episerverModules/composer section is missing");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returning false keeps the element writable, so the property setters below can change
        /// values at run time instead of throwing.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }

        /// <summary>
        /// The attribute is required, and the validator rejects negative values.
        /// </summary>
        [ConfigurationProperty("dataContainerId", IsRequired = true, DefaultValue = 0)]
        [IntegerValidator(MinValue = 0)]
        public int DataContainerId
        {
            get { return (int)this["dataContainerId"]; }
            set { this["dataContainerId"] = value; }
        }

        [ConfigurationProperty("globalFunctionEditingPageId", IsRequired = true, DefaultValue = 0)]
        [IntegerValidator(MinValue = 0)]
        public int GlobalFunctionEditingPageId
        {
            get { return (int)this["globalFunctionEditingPageId"]; }
            set { this["globalFunctionEditingPageId"] = value; }
        }

        /// <summary>
        /// A new PageReference is built on every read from the current DataContainerId.
        /// </summary>
        public PageReference ExtensionDataPageLink 
        {
            get { return new PageReference(this.DataContainerId); }
        }

        public PageReference EditGlobalFunctionPageLink
        {
            get { return new PageReference(this.GlobalFunctionEditingPageId); }
        }

        [ConfigurationProperty("hideDataContainer", IsRequired = false, DefaultValue = false)]
        public bool HideDataContainer
        {
            get { return (bool)this["hideDataContainer"]; }
            set { this["hideDataContainer"] = value; }
        }

        [ConfigurationProperty("dialogWidth", IsRequired = false, DefaultValue = 700)]
        [IntegerValidator(MinValue = 0)]
        public int DialogWidth
        {
            get { return (int)this["dialogWidth"]; }
            set { this["dialogWidth"] = value; }
        }

        [ConfigurationProperty("dialogHeight", IsRequired = false, DefaultValue = 600)]
        [IntegerValidator(MinValue = 0)]
        public int DialogHeight
        {
            get { return (int)this["dialogHeight"]; }
            set { this["dialogHeight"] = value; }
        }

        [ConfigurationProperty("dragObjectWidth", IsRequired = false, DefaultValue = 0)]
        [IntegerValidator(MinValue = 0)]
        public int DragObjectWidth
        {
            get { return (int)this["dragObjectWidth"]; }
            set { this["dragObjectWidth"] = value; }
        }

        [ConfigurationProperty("dragObjectHeight", IsRequired = false, DefaultValue = 0)]
        [IntegerValidator(MinValue = 0)]
        public int DragObjectHeight
        {
            get { return (int)this["dragObjectHeight"]; }
            set { this["dragObjectHeight"] = value; }
        }

        [ConfigurationProperty("editablePageProperties", IsRequired = false, DefaultValue = "")]
        public string EditablePageProperties
        {
            // Normalises the stored list: it splits on commas, drops empty pieces, trims each
            // piece and joins them again. Empty pieces are dropped before trimming, so " Title,
            // ,MainBody ," becomes "Title,,MainBody". The setter stores the raw text unchanged.
            get 
            {
                string pageProperties = (string)this["editablePageProperties"];
                var properties = (pageProperties).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> listItems = new List<string>();
                properties.ToList().ForEach(s => listItems.Add(s.Trim()));
                pageProperties = String.Join(",", listItems.ToArray());
                return pageProperties;
            }
            set { this["editablePageProperties"] = value; }
        }

        [ConfigurationProperty("dataContainerSize", IsRequired = false, DefaultValue = 500)]
        [IntegerValidator(MinValue = 0)]
        public int DataContainerSize
        {
            get { return (int)this["dataContainerSize"]; }
            set { this["dataContainerSize"] = value; }
        }

        [ConfigurationProperty("indexContent", IsRequired = false, DefaultValue = true)]
        public bool IndexContent
        {
            get { return (bool)this["indexContent"]; }
            set { this["indexContent"] = value; }
        }

        [ConfigurationProperty("mirroringType", IsRequired = false, DefaultValue = 0)]
        [IntegerValidator(MinValue = 0)]
        public int MirroringType
        {
            get { return (int)this["mirroringType"]; }
            set { this["mirroringType"] = value; }
        }

        /// <summary>
        /// Starts from a built-in template with {major}, {minor} and {culture} placeholders. If the
        /// shell module table knows this assembly, the module manifest's HelpFile replaces the
        /// template. Every placeholder is then substituted, so {build} and {revision} only matter
        /// when the manifest template uses them.
        /// </summary>
        public string GetWebHelpUrl()
        {
            string webHelpUrl = "http://webhelp.episerver.com/Composer/{major}.{minor}/{culture}/";
            ModuleTable moduleTable = ShellContext.Instance.Container.GetExportedValue<ModuleTable>();

            ShellModule shell;
            if (moduleTable.TryGetModule(Assembly.GetExecutingAssembly(), out shell))
            {
                webHelpUrl = shell.Manifest.HelpFile;
            }

            // The version comes from this assembly. For example, version 6.5 with Swedish UI
            // culture turns {major}, {minor} and {culture} into 6, 5 and "sv".
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            webHelpUrl = webHelpUrl
                .Replace("{major}", version.Major.ToString())
                .Replace("{minor}", version.Minor.ToString())
                .Replace("{build}", version.Build.ToString())
                .Replace("{revision}", version.Revision.ToString())
                .Replace("{culture}", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            return webHelpUrl;
        }
    }
}
