// Stand-in for the CMS's page properties (EPiServer.Core, EPiServer.SpecializedProperties, the
// property settings of EPiServer.Core.PropertySettings): a typed
// value with a name, kept as text when a page is stored (ToString / ParseToSelf).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Core.Transfer;
using EPiServer.Editor;

namespace EPiServer.Core
{
    /// <summary>A property whose content can be personalized for visitor groups (roles).</summary>
    public interface IPersonalizedRoles
    {
        IEnumerable<string> GetRoles();
    }

    [Serializable]
    public abstract class PropertyData : ICloneable
    {
        public string Name { get; set; }
        public abstract object Value { get; set; }
        public abstract PropertyDataType Type { get; }
        public virtual Type PropertyValueType { get { return typeof(object); } }
        public virtual bool IsNull { get { return Value == null; } }
        public int PageDefinitionID { get; set; }
        public bool IsRequired { get; set; }
        public bool IsLanguageSpecific { get; set; }
        public bool IsDynamicProperty { get; set; }
        public bool DisplayEditUI { get; set; } = true;
        public int OwnerTab { get; set; }
        public bool IsModified { get; set; }
        public bool IsReadOnly { get; private set; }
        public void MakeReadOnly() { IsReadOnly = true; }

        /// <summary>Whether the property is one of the page's built-in ones (PageName, PageLink, ...).</summary>
        public bool IsMetaData { get { return Name != null && PageDefinitionID == 0 && Name.StartsWith("Page", StringComparison.Ordinal); } }

        /// <summary>Sets a new value through the setter, once the property is known to be writable.</summary>
        protected void SetPropertyValue(object value, Action setter)
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("The property " + Name + " is read-only.");
            }
            setter();
            IsModified = true;
        }
        public string EditCaption { get; set; }
        public string TranslateDisplayName() { return EditCaption ?? Name; }

        /// <summary>The help text of the property's definition.</summary>
        public string TranslateDescription()
        {
            var definition = PageDefinitionID > 0 ? DataAbstraction.PageDefinition.Load(PageDefinitionID) : null;
            return definition == null ? string.Empty : definition.HelpText ?? string.Empty;
        }

        /// <summary>Whether the page holds the value itself (false for a dynamic property's value inherited from a page above).</summary>
        public bool IsPropertyData { get; set; } = true;

        /// <summary>The page the property belongs to, set when the page is read from the store.</summary>
        internal PageReference OwnerLink { get; set; }

        /// <summary>The property's settings of that type; no settings are stored, so these are the type's default values.</summary>
        public PropertySettings.IPropertySettings GetSetting(Type settingsType)
        {
            return ((PropertySettings.IPropertySettings)Activator.CreateInstance(settingsType)).GetDefaultValues();
        }

        public virtual EditorToolOption EditorToolOptions { get { return EditorToolOption.Default; } set { } }

        public virtual IPropertyControl CreatePropertyControl()
        {
            return new Web.PropertyControls.PropertyTextBoxControl();
        }

        public virtual object SaveData(PropertyDataCollection properties) { return ToString(); }

        public virtual void LoadData(object value) { Value = value; }

        /// <summary>Sets the value from its text form, as written by ToString.</summary>
        public abstract void ParseToSelf(string value);

        public override string ToString()
        {
            return Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public virtual string ToWebString() { return ToString(); }

        public virtual void Clear() { Value = null; }

        public static bool QualifyAsNullString(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public virtual PropertyData Copy()
        {
            var copy = (PropertyData)MemberwiseClone();
            copy.IsReadOnly = false;
            return copy;
        }

        public PropertyData CreateWritableClone() { return Copy(); }

        object ICloneable.Clone() { return Copy(); }

        public RawProperty ToRawProperty()
        {
            return new RawProperty
            {
                Name = Name,
                Type = Type,
                TypeName = GetType().FullName,
                AssemblyName = GetType().Assembly.GetName().Name,
                Value = IsNull ? null : ToString(),
                IsNull = IsNull
            };
        }

        /// <summary>A property of the raw property's type, with its name and value.</summary>
        public static PropertyData CreatePropertyDataObject(RawProperty raw)
        {
            PropertyData property = CreatePropertyDataObject(raw.AssemblyName, raw.TypeName);
            property.Name = raw.Name;
            if (!raw.IsNull && raw.Value != null)
            {
                property.ParseToSelf(raw.Value);
            }
            return property;
        }

        public static PropertyData CreatePropertyDataObject(string assemblyName, string typeName)
        {
            Type type = string.IsNullOrEmpty(assemblyName) ? System.Type.GetType(typeName) : System.Type.GetType(typeName + ", " + assemblyName);
            type = type ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new EPiServerException("The property type " + typeName + " could not be found.");
            }
            return (PropertyData)Activator.CreateInstance(type);
        }
    }

    [Serializable]
    public class PropertyString : PropertyData
    {
        private string _value;
        public PropertyString() { }
        public PropertyString(string value) { _value = value; }
        public override object Value { get { return _value; } set { _value = value == null ? null : value.ToString(); IsModified = true; } }
        public string String { get { return _value; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.String; } }
        public override Type PropertyValueType { get { return typeof(string); } }
        public override bool IsNull { get { return string.IsNullOrEmpty(_value); } }
        public override void ParseToSelf(string value) { Value = value; }
    }

    [Serializable]
    public class PropertyLongString : PropertyData
    {
        private string _value;
        public PropertyLongString() { }
        public PropertyLongString(string value) { _value = value; }
        public override object Value { get { return _value; } set { _value = value == null ? null : value.ToString(); IsModified = true; } }
        public virtual string LongString { get { return _value; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.LongString; } }
        public override Type PropertyValueType { get { return typeof(string); } }
        public override bool IsNull { get { return string.IsNullOrEmpty(_value); } }
        public override void ParseToSelf(string value) { Value = value; }
    }

    [Serializable]
    public class PropertyNumber : PropertyData
    {
        private int? _value;
        public PropertyNumber() { }
        public PropertyNumber(int value) { _value = value; }
        public override object Value { get { return _value; } set { _value = value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture); IsModified = true; } }
        public int Number { get { return _value ?? 0; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.Number; } }
        public override Type PropertyValueType { get { return typeof(int); } }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : (object)int.Parse(value, CultureInfo.InvariantCulture); }
    }

    [Serializable]
    public class PropertyFloatNumber : PropertyData
    {
        private float? _value;
        public override object Value { get { return _value; } set { _value = value == null ? (float?)null : Convert.ToSingle(value, CultureInfo.InvariantCulture); IsModified = true; } }
        public override PropertyDataType Type { get { return PropertyDataType.FloatNumber; } }
        public override Type PropertyValueType { get { return typeof(float); } }
        public override string ToString() { return _value == null ? string.Empty : _value.Value.ToString("R", CultureInfo.InvariantCulture); }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : (object)float.Parse(value, CultureInfo.InvariantCulture); }
    }

    [Serializable]
    public class PropertyBoolean : PropertyData
    {
        private bool? _value;
        public PropertyBoolean() { }
        public PropertyBoolean(bool value) { _value = value; }
        public override object Value { get { return _value; } set { _value = value == null ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture); IsModified = true; } }
        public bool Boolean { get { return _value ?? false; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.Boolean; } }
        public override Type PropertyValueType { get { return typeof(bool); } }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : (object)bool.Parse(value); }
    }

    [Serializable]
    public class PropertyDate : PropertyData
    {
        private DateTime? _value;
        public override object Value { get { return _value; } set { _value = value == null ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture); IsModified = true; } }
        public DateTime Date { get { return _value ?? DateTime.MinValue; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.Date; } }
        public override Type PropertyValueType { get { return typeof(DateTime); } }
        public override string ToString() { return _value == null ? string.Empty : _value.Value.ToString("o", CultureInfo.InvariantCulture); }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : (object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
    }

    [Serializable]
    public class PropertyPageReference : PropertyData
    {
        private PageReference _value;
        public PropertyPageReference() { }
        public PropertyPageReference(PageReference value) { _value = value; }
        public override object Value { get { return _value; } set { _value = value is string ? PageReference.Parse((string)value) : (PageReference)value; IsModified = true; } }
        public PageReference PageLink { get { return _value; } set { Value = value; } }
        public override PropertyDataType Type { get { return PropertyDataType.PageReference; } }
        public override Type PropertyValueType { get { return typeof(PageReference); } }
        public override bool IsNull { get { return PageReference.IsNullOrEmpty(_value); } }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : PageReference.Parse(value); }
    }

    [Serializable]
    public class PropertyGuid : PropertyData
    {
        private Guid? _value;
        public override object Value { get { return _value; } set { _value = value == null ? (Guid?)null : value is string ? new Guid((string)value) : (Guid)value; IsModified = true; } }
        public override PropertyDataType Type { get { return PropertyDataType.String; } }
        public override Type PropertyValueType { get { return typeof(Guid); } }
        public override void ParseToSelf(string value) { Value = string.IsNullOrEmpty(value) ? null : (object)new Guid(value); }
    }

    [Serializable]
    public class PropertyPageType : PropertyNumber
    {
        public override PropertyDataType Type { get { return PropertyDataType.PageType; } }
    }

    /// <summary>The properties of a page, found by name (null when there is none of that name).</summary>
    [Serializable]
    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _items = new List<PropertyData>();

        public PropertyData this[string name]
        {
            get { return _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
            set
            {
                Remove(name);
                value.Name = name;
                _items.Add(value);
            }
        }

        public PropertyData this[int index] { get { return _items[index]; } }

        public int Count { get { return _items.Count; } }

        public void Add(PropertyData property)
        {
            Remove(property.Name);
            _items.Add(property);
        }

        public void Add(string name, PropertyData property)
        {
            property.Name = name;
            Add(property);
        }

        public void Remove(string name)
        {
            _items.RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string name) { return this[name] != null; }

        public bool ExistsLocally(string name) { return Contains(name); }

        public IEnumerable<string> Keys { get { return _items.Select(p => p.Name).ToList(); } }

        public bool TryGetValue(string name, out PropertyData property)
        {
            property = this[name];
            return property != null;
        }

        /// <summary>The value of the property when there is one and it is a T.</summary>
        public bool TryGetValue<T>(string name, out T value)
        {
            PropertyData property = this[name];
            if (property != null && property.Value is T)
            {
                value = (T)property.Value;
                return true;
            }
            value = default(T);
            return false;
        }

        public void MakeReadOnly()
        {
            _items.ForEach(p => p.MakeReadOnly());
        }

        public PropertyData Get(string name) { return this[name]; }

        /// <summary>Puts the property in under the name, replacing one of that name.</summary>
        public void Set(string name, PropertyData property) { this[name] = property; }

        public void RemoveAt(int index) { _items.RemoveAt(index); }

        public PropertyDataCollection CreateWritableClone() { return Copy(); }

        public PropertyDataCollection Copy()
        {
            var copy = new PropertyDataCollection();
            foreach (var property in _items)
            {
                copy._items.Add(property.Copy());
            }
            return copy;
        }

        public IEnumerator<PropertyData> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace EPiServer.SpecializedProperties
{
    using EPiServer.Core;


    [Serializable]
    public class PropertyXhtmlString : PropertyLongString, IPersonalizedRoles
    {
        public PropertyXhtmlString() { }
        public PropertyXhtmlString(string value) : base(value) { }
        public override EditorToolOption EditorToolOptions { get; set; } = EditorToolOption.All;
        public override object Value { get { return base.Value; } set { base.Value = value == null ? null : ParseToXhtmlString(value.ToString()); } }
        public virtual string ParseToXhtmlString(string unparsedString) { return unparsedString; }
        public override IPropertyControl CreatePropertyControl() { return new Web.PropertyControls.PropertyXhtmlStringControl(); }

        /// <summary>The page that the property belongs to.</summary>
        public PageReference PageLink { get { return OwnerLink; } }

        /// <summary>The permanent GUIDs of the pages that the markup links to ("/link/GUID", or this store's addresses "?id=N").</summary>
        public IList<Guid> ReferencedPermanentLinkIds
        {
            get
            {
                var found = System.Text.RegularExpressions.Regex.Matches(ToString(), @"/link/(?<guid>[0-9a-fA-F]{32}|[0-9a-fA-F-]{36})|[?&]id=(?<id>\d+)").Cast<System.Text.RegularExpressions.Match>();
                lock (Store.Instance)
                {
                    return found.Select(m => m.Groups["guid"].Success ? new Guid(m.Groups["guid"].Value) : Store.Instance.Node(int.Parse(m.Groups["id"].Value))?.Versions.Select(v => v.PageGuid).FirstOrDefault() ?? Guid.Empty)
                        .Where(g => g != Guid.Empty).Distinct().ToList();
                }
            }
        }

        /// <summary>The visitor-group roles that the markup is personalized for.</summary>
        public virtual IEnumerable<string> GetRoles() { return Enumerable.Empty<string>(); }
    }

    [Serializable]
    public class PropertyUrl : PropertyString { }

    [Serializable]
    public class PropertyImageUrl : PropertyUrl { }

    /// <summary>A link of a link collection: its address (a "/link/GUID" address for a page) and text.</summary>
    [Serializable]
    public class LinkItem
    {
        public string Href { get; set; }
        public string Text { get; set; }

        /// <summary>The address, with a page's permanent address turned into the page's address.</summary>
        public string GetMappedHref()
        {
            return Web.PermanentLinkMapStore.ToMapped(Href);
        }
    }

    [Serializable]
    public class LinkItemCollection : List<LinkItem>
    {
        /// <summary>The pages that the links lead to, in link order; links to other addresses are left out.</summary>
        public PageDataCollection ToPageDataCollection()
        {
            var pages = new PageDataCollection();
            foreach (LinkItem item in this)
            {
                PageReference link = PageReference.ParseUrl(item.GetMappedHref());
                if (!PageReference.IsNullOrEmpty(link))
                {
                    pages.Add(DataFactory.Instance.GetPage(link));
                }
            }
            return pages;
        }
    }

    /// <summary>A list of links, kept as text with one "href|text" line per link (both escaped).</summary>
    [Serializable]
    public class PropertyLinkCollection : PropertyData, IEnumerable<LinkItem>
    {
        private LinkItemCollection _value;
        public override object Value { get { return _value; } set { SetPropertyValue(value, () => _value = value as LinkItemCollection); } }
        public override PropertyDataType Type { get { return PropertyDataType.LinkCollection; } }
        public override Type PropertyValueType { get { return typeof(LinkItemCollection); } }
        public override bool IsNull { get { return _value == null || _value.Count == 0; } }

        public override string ToString()
        {
            return _value == null ? string.Empty : string.Join("\n", _value.Select(l => string.Join("|", new[] { l.Href, l.Text }.Select(Uri.EscapeDataString))));
        }

        public override void ParseToSelf(string value)
        {
            var links = new LinkItemCollection();
            foreach (string line in (value ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split('|').Select(Uri.UnescapeDataString).ToArray();
                links.Add(new LinkItem { Href = parts[0], Text = parts.Length > 1 ? parts[1] : null });
            }
            Value = links;
        }

        public override PropertyData Copy()
        {
            var copy = (PropertyLinkCollection)base.Copy();
            copy.ParseToSelf(ToString());
            copy.IsModified = IsModified;
            return copy;
        }

        public IEnumerator<LinkItem> GetEnumerator() { return (_value ?? new LinkItemCollection()).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace EPiServer.Core.PropertySettings
{
    /// <summary>Settings of a property type, with the values used when none are set.</summary>
    public interface IPropertySettings
    {
        IPropertySettings GetDefaultValues();
    }

    public abstract class PropertySettingsBase : IPropertySettings
    {
        public abstract IPropertySettings GetDefaultValues();
    }

    /// <summary>Names the settings class of a property control.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PropertySettingsAttribute : Attribute
    {
        public PropertySettingsAttribute(Type settingsType, bool useDefaultSettings)
        {
            SettingsType = settingsType;
            UseDefaultSettings = useDefaultSettings;
        }

        public Type SettingsType { get; private set; }
        public bool UseDefaultSettings { get; private set; }
    }

    /// <summary>Names the control that edits the settings in the admin screens.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PropertySettingsUIAttribute : Attribute
    {
        public Type AdminControl { get; set; }
    }

    /// <summary>The admin control that shows and updates a settings object.</summary>
    public abstract class PropertySettingsControlBase : System.Web.UI.Control, System.Web.UI.INamingContainer
    {
        public abstract void LoadSettingsUI(IPropertySettings propertySettings);
        public abstract void UpdateSettings(IPropertySettings propertySettings);
    }
}
