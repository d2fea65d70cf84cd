using System;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.Web;
using Galvinia.Extension.Core;
using Galvinia.Extension.Common;

namespace Galvinia.Extension
{
    /// <summary>
    /// The value of a function picker property: the picked page and block, each by its permanent
    /// GUID with the link text and address shown for it, and the language of the page.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "FunctionPicker")]
    public class FunctionPickerData
    {
        [XmlAttribute]
        public string PageLanguage { get; set; }

        public FunctionPickerLink PageLink { get; set; }

        public FunctionPickerLink FunctionLink { get; set; }

        public string Serialize()
        {
            return Serializer.Serialize(this);
        }

        /// <summary>
        /// Null when the text is not the XML of a function picker value.
        /// </summary>
        public static FunctionPickerData Deserialize(string xml)
        {
            FunctionPickerData data;
            return TryDeserialize(xml, out data) ? data : null;
        }

        public static bool TryDeserialize(string xml, out FunctionPickerData data)
        {
            try
            {
                data = Serializer.Deserialize<FunctionPickerData>(xml);
            }
            catch (InvalidOperationException)
            {
                data = null;
            }
            return data != null && data.PageLink != null && data.FunctionLink != null;
        }
    }

    [Serializable]
    public class FunctionPickerLink
    {
        [XmlAttribute]
        public Guid Guid { get; set; }

        public FunctionPickerAnchor Link { get; set; }

        /// <summary>
        /// The page that the GUID stands for on this site, or an empty reference.
        /// </summary>
        [XmlIgnore]
        public PageReference PageReference
        {
            get { return Guid == Guid.Empty ? PageReference.EmptyReference : PermanentLinkUtility.FindPageReference(Guid); }
        }
    }

    [Serializable]
    public class FunctionPickerAnchor
    {
        [XmlAttribute]
        public string Href { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
