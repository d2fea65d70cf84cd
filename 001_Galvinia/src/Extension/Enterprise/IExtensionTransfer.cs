/*
 * Declares export, import and link-rebuild steps; import receives a GUID-to-GUID map by reference.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 1591
namespace Galvinia.Extension.Enterprise
{
    public interface IExtensionTransfer<T>
    {
        void ToExportableData();
        void ToImportableData(ref IDictionary<Guid, Guid> linkMap);
        bool RebuildExtensionLink();
    }
}
