/*
 * Names the plug-in areas where extension plug-ins can appear.
 */
using System;

namespace Galvinia.Extension.PlugIns
{
    [Flags]
    public enum ExtensionPlugInArea
    {
        None = 0,
        Toolbar = 1,
        ToolboxAdmin = 2,
        EditDialog = 3,
        AdminMenu = 4,
        Settings = 5
    }
}
