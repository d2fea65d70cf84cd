using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Web.Mvc;

using EPiServer.Core;
using EPiServer.Data.Dynamic;
using EPiServer.DemoSite.Gadgets.Models.IFrame;
using EPiServer.Shell.Gadgets;
using EPiServer.Shell.Resources;
using EPiServer.Shell.Web;

namespace EPiServer.DemoSite.Gadgets.Controllers
{
    [CssResource("~/Templates/DemoSite/Gadgets/ClientResources/IFrame/Style.css")]
    [Gadget(
        Title = "IFrame gadget",
        ClientScriptInitMethod = "epi.demosite.iFrameGadget.init",
        ResourceType = typeof(IFrameController),
        IconUrl = "~/Templates/DemoSite/Gadgets/ClientResources/IFrame/Icon.png")]
    [ScriptResource("~/Templates/DemoSite/Gadgets/ClientResources/IFrame/Script.js")]
    public sealed class IFrameController : Controller, IGadgetNotify
    {
        /// <summary>
        /// Gets the data storage object.
        /// </summary>
        /// <value>The data storage object.</value>
        public DynamicDataStore Storage
        {
            // Creates the Settings store the first time it is used; after that the existing store
            // is reused.
            get
            {
                return this.StoreFactory.GetStore(typeof(Settings))
                    ?? this.StoreFactory.CreateStore(typeof(Settings));
            }
        }

        /// <summary>
        /// Filled in by MEF composition, so it is null if the controller was built without
        /// composition.
        /// </summary>
        [Import]
        public DynamicDataStoreFactory StoreFactory
        {
            get;
            set;
        }

        public static string Title
        {
            get
            {
                return LanguageManager.Instance.Translate("/gadgets/iframe/Title");
            }
        }

        /// <summary>
        /// Gets the description of the IFrame gadget
        /// </summary>
        /// <value>the description of the gadget</value>
        public static string Description
        {
            get
            {
                return LanguageManager.Instance.Translate("/gadgets/iframe/description");
            }
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index(Guid gadgetId)
        {
            var settings = this.LoadSettings(gadgetId);
            return this.View(settings);
        }

        [GadgetAction(TextResourceKey = "Edit", ResourceType = typeof(Texts))]
        public ActionResult Configure(Guid gadgetId)
        {
            var settings = this.LoadSettings(gadgetId);
            return this.View(settings);
        }

        /// <summary>
        /// Saves the gadget settings.
        /// </summary>
        /// <param name="gadgetId">The gadget id.</param>
        /// <param name="newSettings">The new settings.</param>
        /// <returns>The name of the settings view.</returns>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateAntiForgeryToken(Salt = "IFrame")]
        public ActionResult StoreConfiguration(Guid gadgetId, [Bind(Exclude = "GadgetId, Id")]Settings newSettings)
        {
            // On invalid input the form is shown again with what was posted, and nothing is saved.
            if (!this.ModelState.IsValid)
            {
                return this.View("Configure", newSettings);
            }

            // Only FrameSource is copied onto the stored record. GadgetId and Id are kept from
            // storage because the binding excludes them.
            var settings = this.LoadSettings(gadgetId);

            settings.FrameSource = newSettings.FrameSource;

            this.Storage.Save(settings);

            return this.View("Index", settings);
        }

        /// <summary>
        /// Loads the IFrame gadget's settings for the specified gadget.
        /// </summary>
        /// <param name="gadgetId">The Id of the gadget.</param>
        /// <returns>the gadget's settings.</returns>
        private Settings LoadSettings(Guid gadgetId)
        {
            // find the first stored settings for this gadget 
            Settings settings = this.Storage.Find<Settings>("GadgetId", gadgetId).FirstOrDefault();

            // or create new ones
            if (settings == null)
            {
                // The new object is not saved here; it is stored only when a configuration is
                // posted.
                settings = new Settings(gadgetId);
            }

            return settings;
        }

        /// <summary>
        /// Called when the gadget is removed; deletes every settings record stored for that gadget
        /// id.
        /// </summary>
        public void OnDeleted(Guid gadgetId)
        {
            foreach (Settings settings in (IEnumerable<object>)this.Storage.Find("GadgetId", gadgetId))
            {
                this.Storage.Delete(settings);
            }
        }
    }
}
