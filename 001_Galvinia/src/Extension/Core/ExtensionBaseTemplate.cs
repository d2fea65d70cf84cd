/*
 * Base page that gives each derived page its own ExtensionPageHandler, which is created with the
 * page and then initialized with it during OnInit.
 */
using System;
using EPiServer;
using EPiServer.PlugIn;

namespace Galvinia.Extension.Core
{
    public class ExtensionBaseTemplate: TemplatePage
    {
        private ExtensionPageHandler _extensionPageHandler;

        public ExtensionBaseTemplate()
            : base(0, 0)
        {            
            _extensionPageHandler = new ExtensionPageHandler();            
        }

        protected ExtensionPageHandler CurrentExtensionPageHandler
        {
            get
            {
                return _extensionPageHandler;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Runs after base.OnInit, so the handler gets a page whose own initialization has
            // already run.
            _extensionPageHandler.Initialize(this);
        }
    }
}
