/*
 * Holds the IFrame source for one gadget, matched by GadgetId. The parameterless constructor
 * allows model binding.
 */
using System;

namespace EPiServer.DemoSite.Gadgets.Models.IFrame
{
    public class Settings
    {
        public Settings()
        {
        }

        public Settings(Guid gadgetId)
        {
            this.GadgetId = gadgetId;
        }

        public Guid GadgetId { get; set; }

        public Guid Id { get; set; }


        public string FrameSource { get; set; }
    }
}
