/*
 * Holds the installation state flags, keyed by a Guid, that record whether step one and the whole
 * installation process have completed.
 */
using System;

namespace EPiServer.DemoSite
{
    /// <summary>
    /// Represents the overlook installation settings.
    /// </summary>
    public class OverlookSetting
    {
        public Guid Id { get; set; }

        public bool IsInstallationProcessCompleted { get; set; }

        public bool IsInstallationProcessStep1Completed { get; set; }
    }
}
