/*
 * Declares the contracts the extension core uses for persistence and data exchange. Most are
 * Load/Save pairs over one configuration collection or default-access object, so the backing store
 * can change without affecting callers. IExtensionStorage reads and writes a page's
 * SpecializedExtensionPageData and returns a page reference from a save made with the given
 * platform save action. IObjectStore is the XML round-trip contract that
 * SpecializedExtensionPageData and SpecializedExtensionCommonData implement.
 */
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

#pragma warning disable 1591 // disable the warnings for missing comments

namespace Galvinia.Extension.Core
{
    public interface IAccessFunctionTypeStorage
    {
        AccessFunctionTypeCollection Load();
        void Save(AccessFunctionTypeCollection aptCollection);
    }

    public interface IAccessPageTypeStorage
    {
        AccessPageTypeCollection Load();
        void Save(AccessPageTypeCollection aptCollection);
    }

    public interface ICategoryStorage
    {
        ExtensionCategoryCollection Load();
        void Save(ExtensionCategoryCollection categories);
    }

    public interface IDefaultAccessFunctionTypeStorage
    {
        DefaultAccessFunctionType Load();
        void Save(DefaultAccessFunctionType defaultAccessFunctionType);
    }

    public interface IDefaultAccessPageTypeStorage
    {
        DefaultAccessPageType Load();
        void Save(DefaultAccessPageType defaultAccessPageTypeStorage);
    }

    public interface IExtensionEditTool
    {
        ExtensionPageHandler ExtensionPageHandler { get; set; }
    }

    public interface IExtensionSource
    {
        System.Collections.Generic.IList<ContentAreaData> GetContentAreas();
    }

    public interface IExtensionStorage
    {
        SpecializedExtensionPageData Load(EPiServer.Core.PageReference pageReference);

        EPiServer.Core.PageReference Save(EPiServer.Core.PageReference pageReference, SpecializedExtensionPageData data, EPiServer.DataAccess.SaveAction saveAction);
    }

    public interface IFunctionSource
    {
        ContentFunctionData ContentFunctionData { get; set; }

        ContentFunctionReference ContentFunctionLink { get; set; }
    }

    /// <summary>
    /// In both implementations in this code, Deserialize returns a new T rather than filling the
    /// instance it is called on.
    /// </summary>
    public interface IObjectStore<T>
    {
        T Deserialize(string xml);

        string Serialize();
    }

    public interface IRuleContentAreaStorage
    {
        RuleContentAreaCollection Load();

        void Save(RuleContentAreaCollection categories);
    }

    /// <summary>
    /// Marks a class whose objects are handed to the browser as JSON.
    /// </summary>
    public interface IJsonizableObject
    {
    }
}
