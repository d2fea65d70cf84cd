/*
 * Page property that stores a DynamicContentPropertyStruct as serialized text in LongString.
 * DynaContentInfo deserializes that text on first read and caches the result. The internal setter
 * and SaveDynaContentInfo write it back, storing null when the struct is empty. The edit control
 * is created by reflection from a type name, falling back to the base control, and ToString turns
 * the stored link and page type into a readable line.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;
using Galvinia.Extension.Common;
using Galvinia.Extension.Controllers;
using Galvinia.Extension.Core;

namespace Galvinia.Extension.SpecializedProperties
{
    #region Menu
    [Serializable]
    [PageDefinitionTypePlugInAttribute(DisplayName = "Extension Dynamic Content Property"
        , Description = "For storing information of dynamic content used on Extension pages"
        , LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/DynamicContentProperty")]
    public class ExtensionDynamicContentProperty : BaseProperty
    {
        private static readonly Logger logger = new Logger(typeof(ExtensionDynamicContentProperty));

        private DynamicContentPropertyStruct _dynaContentInfo;
       
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionDynamicContentProperty"/> class.
        /// </summary>
        public ExtensionDynamicContentProperty() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionDynamicContentProperty"/> class with a given value.
        /// </summary>
        /// <param name="value">The value.</param>
        public ExtensionDynamicContentProperty(string value) : base(value) { }

        #endregion

        [System.Xml.Serialization.XmlIgnore]
        public DynamicContentPropertyStruct DynaContentInfo
        {
            get
            {
                // Deserialization happens once: after the first read the cached struct is returned
                // even if LongString is later changed by other code. When LongString is null or
                // empty the default struct is kept, which reports IsEmpty.
                if (_dynaContentInfo == null)
                {
                    _dynaContentInfo = new DynamicContentPropertyStruct();

                    if (!String.IsNullOrEmpty(LongString))
                    {
                        _dynaContentInfo = _dynaContentInfo.Deserialize(LongString);
                    }
                }
                return _dynaContentInfo;
            }

            internal set 
            {
                // A null assignment is ignored. Clearing is done by assigning a struct with
                // PageTypeID 0 and no ContentAreaID, which SaveDynaContentInfo turns into a null
                // value.
                if (value == null) return;

                _dynaContentInfo = value;
                this.SaveDynaContentInfo();
            }
        }
        
        internal void SaveDynaContentInfo()
        {
            // Reading through the property getter means a never-assigned instance is first
            // deserialized from LongString, so calling this alone re-stores the value read from
            // there. An empty struct is stored as null; otherwise the text from
            // DynamicContentPropertyStruct.ToString, which is its serialized form, is stored.
            if (this.DynaContentInfo.IsEmpty)
            {
                base.SetPropertyValue(null, () => 
                {
                    this.LongString = null;
                });
            }
            else
            {
                string xml = this.DynaContentInfo.ToString();

                base.SetPropertyValue(xml, () => 
                {
                    this.LongString = xml;
                });
            }
        }

        #region Methods

        /// <summary>
        /// Creates the property control.
        /// </summary>
        /// <returns></returns>
        public override EPiServer.Core.IPropertyControl CreatePropertyControl()
        {
            // Assembly-qualified name, so the control is found only when that assembly can be
            // loaded; the type is not referenced at compile time.
            string controlTypeName = "Galvinia.Extension.UI.ExtensionDynamicContentPropertyControl, Galvinia.Extension.UI";

            try
            {
                Type type = System.Type.GetType(controlTypeName);
                // Public and non-public parameterless constructors both qualify. An unresolved
                // type makes this call throw, and a missing constructor leaves a null that throws
                // at Invoke; either way the catch returns the base control.
                System.Reflection.ConstructorInfo construcInfo = type.GetConstructor(System.Reflection.BindingFlags.Public
                                                    | System.Reflection.BindingFlags.Instance 
                                                    | System.Reflection.BindingFlags.NonPublic
                                                    , null
                                                    , System.Type.EmptyTypes, null);
                return (EPiServer.Core.IPropertyControl)construcInfo.Invoke(new object[0]);
            }
            catch (Exception e)
            {
                // Any failure to resolve or construct the control falls back to the default control.
                logger.Warn("while trying to load " + controlTypeName, e);
                return base.CreatePropertyControl();
            }

        }

        /// <summary>
        /// Returns the property value in friendly string format.
        /// </summary>
        /// <returns>Returns the dynamic content information in a friendly string format.</returns>
        public override string ToString()
        {
            if (this.DynaContentInfo != null)
            {
                try
                {
                    // Builds the reference from the stored link's PageID and WorkPageID, then
                    // loads the function and the page type. Any exception on the way yields an
                    // empty string instead of the summary.
                    PageReference pageReference = new PageReference(this.DynaContentInfo.GlobalFunctionLink.PageID
                                                                    , this.DynaContentInfo.GlobalFunctionLink.WorkPageID);

                    ContentFunctionData globalContentFunction = GlobalFunctionManager.Load(new ContentFunctionReference(pageReference));

                    string display = String.Format("Global function \"{0}\", Place \"{1}\", Area \"{2}\", PageType: \"{3}\""
                                            , globalContentFunction.GlobalFunction.Name
                                            , this.DynaContentInfo.GlobalFunctionPosition.ToString()
                                            , this.DynaContentInfo.ContentAreaID
                                            , EPiServer.DataAbstraction.PageType.Load(this.DynaContentInfo.PageTypeID).Name.TrimPrefix());

                    return display;
                }
                catch
                {
                    return String.Empty;
                }
            }
            else
            {
                return String.Empty;
            }
        }

        #endregion
    }
    #endregion
}
