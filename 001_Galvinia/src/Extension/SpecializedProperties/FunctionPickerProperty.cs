/*
 * Stores a reference to a content function, meaning a page plus an optional function on it, as
 * serialized XML, and renders or edits that reference. FunctionPickerProperty keeps the XML string
 * and a FunctionPickerControl that parses it through LoadFromXml into PageLink and FunctionLink.
 * In view mode the control resolves the referenced function and walks nested pickers and child
 * functions to detect cycles. It adds the rendered function control only when no cycle is found.
 * In edit mode it emits a hidden "page|function" field, a read-only display box and a button whose
 * client script opens a picker dialog and writes the choice back. On save, the hidden field is
 * re-read and both references are turned back into XML with names, links and GUIDs, and the GUIDs
 * let LoadFromXml re-resolve them later.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.SpecializedProperties;
using EPiServer.Web.PropertyControls;
using System;
using System.Linq;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Controllers;
using System.Collections.Generic;
using EPiServer.DataAbstraction;
using EPiServer.Globalization;
using System.Web.UI.WebControls;
using EPiServer.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using EPiServer.PlugIn;
using EPiServer.DataAccess;
using log4net;
namespace Galvinia.Extension.SpecializedProperties
{
    /// <summary>
    /// PageLink and FunctionLink are the state that loading, rendering, editing and saving all
    /// share; the other fields only feed display text and warnings.
    /// </summary>
    public class FunctionPickerControl : PropertyDataControl
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FunctionPickerControl));
        /// <summary>
        /// Exists only after CreateEditControls, so a null here is how LoadPostedValues,
        /// UpdateControlValues and OnPreRender tell that no edit controls were built.
        /// </summary>
        private HtmlInputHidden valueControl;
        private TextBox displayControl;
        /// <summary>
        /// Filled with the comma-separated function ids of the load path when a circular reference
        /// is found; FunctionPickerProperty.HasWarning tests its length.
        /// </summary>
        string loadStackInfo = string.Empty;
        string pageLanguage = string.Empty;
        /// <summary>
        /// pageName and functionName are set only by LoadFromXml from the stored anchor text, and
        /// OnPreRender uses them for the display box; GenerateXml declares locals with the same
        /// names and leaves these fields untouched.
        /// </summary>
        string pageName = string.Empty;
        string functionName = string.Empty;

        public string LoadStackInfo { get => loadStackInfo; private set => loadStackInfo = value; }
        /// <summary>
        /// Each read re-parses the posted hidden value and rebuilds the XML, which loads both pages
        /// and also overwrites PageLink and FunctionLink.
        /// </summary>
        public string XmlData
        {
            get
            {
                return GenerateXml();
            }
        }

        public string PageLanguage
        {
            get
            {
                return pageLanguage;
            }
            set
            {
                pageLanguage = value;
            }
        }

        public FunctionPickerProperty FunctionPicker
        {
            get
            {
                // Returns null when the bound PropertyData is not a FunctionPickerProperty.
                return PropertyData as FunctionPickerProperty;
            }
        }

        private PageReference pageLink;
        // These properties will most likely be set at runtime!
        public PageReference PageLink
        {
            get
            {
                return pageLink;
            }
            set
            {
                // The setter writes through to the hidden field so the posted value matches the
                // current link.
                pageLink = value;
                UpdateControlValues();
            }
        }
        private PageReference functionLink;
        public PageReference FunctionLink
        {
            get
            {
                return functionLink;
            }
            set
            {
                // Like PageLink, the setter keeps the hidden field in sync.
                functionLink = value;
                UpdateControlValues();
            }
        }

        /// <summary>
        /// A null link is written as the empty reference's string, and nothing happens before the
        /// hidden field exists.
        /// </summary>
        private void UpdateControlValues()
        {
            string pageLinkAsStringPart = (PageLink ?? PageReference.EmptyReference).ToString();
            string functionLinkAsStringPart = (FunctionLink ?? PageReference.EmptyReference).ToString();
            if (valueControl != null)
            {
                valueControl.Value = pageLinkAsStringPart + "|" + functionLinkAsStringPart;
            }
        }

        /// <summary>
        /// Extract the PageReference that match the passed in 16 Byte GUID
        /// This guid is tracked by EPiServer's "pagereferencetracker" SQL table 
        /// and will be updated every time the page is updated via moved, renamed, publish etc.
        /// </summary>
        /// <param name="guid">The 16 Byte GUID that we are searching for</param>
        /// <returns></returns>
        private PageReference ExtractPageReferenceFromGuid(Guid guid)
        {
            PageReference page = PageReference.EmptyReference;
            if (guid != Guid.Empty)
            {
                page = PermanentLinkUtility.FindPageReference(guid);
            }
            return page;
        }

        /// <summary>
        /// Null or empty XML, or XML that fails to deserialize, leaves the current state unchanged.
        /// Names are always taken from the stored anchor text, but a link is replaced only when its
        /// GUID resolves; a stored Guid.Empty or a GUID that no longer resolves keeps the previous
        /// link.
        /// </summary>
        public void LoadFromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return;
            FunctionPickerData data;
            if (!FunctionPickerData.TryDeserialize(xml, out data))
            {
                log.Error("Failed to deserialize data from xml. XmlData: " + xml);
                return;
            }
            PageLanguage = data.PageLanguage;
            PageReference page = ExtractPageReferenceFromGuid(data.PageLink.Guid);
            pageName = data.PageLink.Link.Text;
            if (!PageReference.IsNullOrEmpty(page))
            {
                PageLink = page;
            }
            page = ExtractPageReferenceFromGuid(data.FunctionLink.Guid);
            functionName = data.FunctionLink.Link.Text;
            if (!PageReference.IsNullOrEmpty(page))
            {
                FunctionLink = page;
            }
        }

        /// <summary>
        /// Returns the first function that GetAllContentFunctions yields for the page in
        /// PageLanguage, or null. The warning is logged only when there is no extension data or no
        /// area; areas without functions return null silently.
        /// </summary>
        private ContentFunctionData GetFirstFunctionFromPage(PageReference page)
        {
            ExtensionPageData extensionPageData = ExtensionPageData.Load(page, PageLanguage);
            if (extensionPageData != null && extensionPageData.AreaCount > 0)
            {
                List<ContentFunctionData> functions = extensionPageData.GetAllContentFunctions(true, PageLanguage);
                if (functions.Count > 0)
                {
                    return functions[0];
                }
            }
            else if (log.IsWarnEnabled)
            {
                log.Warn(string.Format("Selected page [{0}] does not contain any extensiondata", page));
            }
            return null;
        }

        /// <summary>
        /// Builds LoadStackInfo from a copy, so the recursion's own stack is not emptied.
        /// Constructing a Stack from a Stack enumerates top-first and so reverses it, and popping
        /// the copy yields the path root-first: pushes A, B, C, B give "A, B, C, B".
        /// </summary>
        private void AddCircularReferenceLogInfo(Stack<ContentFunctionData> functions)
        {
            Stack<ContentFunctionData> clonedStack = new Stack<ContentFunctionData>(functions);
            System.Text.StringBuilder loadstacktext = new System.Text.StringBuilder();
            while (clonedStack.Count > 0)
            {
                ContentFunctionData tempData = clonedStack.Pop();
                // A separator is added only while items remain, so the text has no trailing comma.
                loadstacktext.AppendFormat(clonedStack.Count > 0 ? "{0}, " : "{0}", tempData.FunctionID);
            }
            LoadStackInfo = loadstacktext.ToString();

            log.Error("Rendering aborted due to circular references. Current LoadStack [" + loadstacktext.ToString() + "]");
        }

        /// <summary>
        /// Loads the stored XML first, then renders nothing when no page is set. Without a function
        /// link it takes the page's first function; otherwise it fetches the chosen one.
        /// Page-not-found and access-denied are logged and leave the output empty, while any other
        /// exception is logged and rethrown.
        /// </summary>
        public override void CreateDefaultControls()
        {
            EnsurePropertyData();
            if (PageReference.IsNullOrEmpty(PageLink))
            {
                return;
            }
            ContentFunctionData firstFunction = null;
            if (PageReference.IsNullOrEmpty(FunctionLink))
            {
                firstFunction = GetFirstFunctionFromPage(PageLink);
            }
            else
            {
                // This changes the FunctionLink instance held by the control, not a copy, before
                // it is wrapped in a ContentFunctionReference.
                FunctionLink.WorkID = 0;
                try
                {
                    firstFunction = ContentFunctionData.FetchFunctionData(PageLink, new ContentFunctionReference(FunctionLink), PageLanguage);
                }
                catch (PageNotFoundException ex)
                {
                    log.Error("Page not found: " + FunctionLink, ex);
                }
                catch (AccessDeniedException ex)
                {
                    log.Error("Access deied to page: " + FunctionLink, ex);
                }
                catch (Exception ex)
                {
                    log.Error("Error while loading page: " + FunctionLink, ex);
                    throw;
                }
            }
            // A function on a cycle is not rendered at all; the cycle shows up only through the
            // log and LoadStackInfo.
            if (firstFunction != null && !HasCircular(firstFunction))
            {
                BaseContentFunction cf = PageDataManager.InitContentFunctionControl(ExtensionGeneric.ViewMode.ExtensionNormalMode, this.Page, firstFunction);
                Controls.Add(cf);
            }

        }
        /// <summary>
        /// Starts a depth-first walk from the function with an empty path stack.
        /// </summary>
        private bool HasCircular(ContentFunctionData contentFunctionData)
        {
            bool hasCircular = false;
            CheckHasCircular(contentFunctionData, new Stack<ContentFunctionData>(), ref hasCircular);
            return hasCircular;
        }
        /// <summary>
        /// The stack holds the path from the start to the current function, and a cycle means the
        /// current FunctionID is already on that path. Only the current path counts, so one
        /// function reached through two separate branches is not a cycle. Example: A picks B and
        /// B's area contains A, so A and B are pushed, A is found on the path, "A, B, A" is logged
        /// and result becomes true. Once result is true, every further call returns at once.
        /// </summary>
        private void CheckHasCircular(ContentFunctionData root, Stack<ContentFunctionData> functions, ref bool result)
        {
            if (result)
            {
                return;
            }
            if (functions.AsEnumerable<ContentFunctionData>().ToList<ContentFunctionData>().Exists(p => p.FunctionID == root.FunctionID))
            {

                functions.Push(root);
                AddCircularReferenceLogInfo(functions);
                result = true;
            }
            else
            {
                functions.Push(root);

                // A picker function follows only its one referenced target, while any other
                // function descends into every function of its content areas.
                if (IsFunctionPicker(root))
                {
                    ContentFunctionData contentFunctionData = GetReferenceFunctionData(root);
                    if (contentFunctionData != null)
                    {
                        CheckHasCircular(contentFunctionData, functions, ref result);
                    }
                }
                else
                {
                    List<ContentFunctionData> functionDataAll = GetAllFunctions(root);
                    foreach (var item in functionDataAll)
                    {
                        CheckHasCircular(item, functions, ref result);
                    }
                }
                // Popping after the children are visited means sibling branches see only their own
                // path.
                functions.Pop();
            }
        }
        /// <summary>
        /// Flattens the functions of every content area and calls Load on each before returning it.
        /// A null area list gives an empty list.
        /// </summary>
        private static List<ContentFunctionData> GetAllFunctions(ContentFunctionData root)
        {
            List<ContentFunctionData> contentFunctionDatas = new List<ContentFunctionData>();
            IList<ContentAreaData> list = root.GetContentAreas();
            if (list != null)
            {
                foreach (ContentFunctionData item in list.SelectMany(contentArea => contentArea.ContentFunctions))
                {
                    item.Load();
                    contentFunctionDatas.Add(item);
                }
            }
            return contentFunctionDatas;
        }


        /// <summary>
        /// Gets the first function from a function picker
        /// </summary>
        /// <param name="functionPicker">A function picker reference</param>
        /// <returns></returns>
        private ContentFunctionData GetReferenceFunctionData(ContentFunctionData functionPicker)
        {
            var pickerPage = DataFactory.Instance.GetPage(functionPicker.ContentFunctionLink);
            // The explicit cast fails for a property of another type; a null property leads to the
            // null return below.
            FunctionPickerProperty property = (FunctionPickerProperty)pickerPage.Property["FunctionPicker"];
            // PickerFunction is never null, because its getter wraps the empty reference, so "no
            // function chosen" reaches this code as ID 0.
            if (property != null && property.PickerPage != null && property.PickerFunction != null)
            {
                if (property.PickerFunction.ID == 0)
                {
                    // We wont to find the first function on the page
                    return GetFirstFunctionFromPage(property.PickerPage);
                }
                return ContentFunctionData.FetchFunctionData(property.PickerPage, property.PickerFunction, PageLanguage);
            }
            return null;
        }
        /// <summary>
        /// Matches only properties whose exact runtime type is FunctionPickerProperty; subclasses
        /// do not count.
        /// </summary>
        private static bool IsFunctionPicker(ContentFunctionData contentFunctionData)
        {
            if (contentFunctionData != null && contentFunctionData.Property != null)
            {
                return contentFunctionData.Property.Count(p => p.GetType().Equals(typeof(FunctionPickerProperty))) > 0;
            }
            return false;
        }

        /// <summary>
        /// The button's onclick script embeds the ClientIDs of both fields, so they are created and
        /// added to Controls first.
        /// </summary>
        public override void CreateEditControls()
        {
            // This ID must stay!!! Otherwise it wont work.
            valueControl = new HtmlInputHidden();
            valueControl.ID = "Value";
            valueControl.Value = "";
            this.Controls.Add(valueControl);

            displayControl = new TextBox();
            displayControl.Columns = 30;
            displayControl.ID = "Display";
            // Disabled inputs are not posted back, so only the hidden field carries the selection
            // to the server.
            displayControl.Enabled = false;
            displayControl.ReadOnly = true;

            CopyWebAttributes(displayControl);

            this.Controls.Add(displayControl);

            HtmlInputButton selectButton = new HtmlInputButton();

            // When the property control is disabled, the dialog button is disabled as well.
            if (!this.Enabled)
            {
                selectButton.Attributes.Add("disabled", "disabled");
            }

            selectButton.Value = "...";
            selectButton.Attributes.Add("class", "epismallbutton");
            selectButton.Attributes.Add("onclick", string.Format("ComposerFunctionPicker.CreateDialog('{0}','{1}','{2}');", "/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker.aspx", displayControl.ClientID, valueControl.ClientID));

            this.Controls.Add(selectButton);

            // Runs after valueControl exists, so the PageLink and FunctionLink setters triggered
            // by LoadFromXml write into the hidden field.
            EnsurePropertyData();

            RegisterScript();
        }

        /// <summary>
        /// Only a non-empty string value is parsed; other value types are ignored.
        /// </summary>
        private void EnsurePropertyData()
        {
            string value = PropertyData.Value as string;
            if (value != null && value.Length > 0)
            {
                LoadFromXml(value);
            }
        }

        /// <summary>
        /// The dialog language falls back to the preferred content culture when no language or no
        /// page is set, the same rule GenerateXml uses.
        /// </summary>
        private void RegisterScript()
        {
            string language = string.IsNullOrEmpty(PageLanguage) || PageReference.IsNullOrEmpty(PageLink) ? ContentLanguage.PreferredCulture.Name : PageLanguage;
            // The guard defines ComposerFunctionPicker only once. The dialog gets the current
            // page's id and the hidden field's "page|function" pair. The callback splits
            // "pid|pname|fid|fname": "12|Home|34|Teaser" stores "12|34" and shows "Home [12] /
            // Teaser [34]". Without a function it stores just "12", and "-" clears both fields.
            string script = @"
                if(typeof ComposerFunctionPicker == 'undefined' || !ComposerFunctionPicker)
                {
                    var ComposerFunctionPicker = {};
                }

                ComposerFunctionPicker.CreateDialog = function(url, displaycontrol, valuecontrol)
                {
                    var pageid = 0;
                    var functionid = 0;
                    var valueControl = document.getElementById(valuecontrol);
                    var langid = '" + language + @"';
                    var currentfunctionid = '" + CurrentPage.PageLink.ID + @"';
                    if(valueControl)
                    {
                        var vals = valueControl.value.split('|');
                        pageid = vals[0];
                        if(vals.length > 1)
                            functionid = vals[1];
                    }

                    url += '?page=' + pageid + '&function=' + functionid +  '&currentfunctionid=' + currentfunctionid + '&epslanguage=' + langid;

                    var callbackMethod = function(returnValue, editFields) {
                        if (typeof(returnValue) != 'undefined' && returnValue) {
                            var displayData = '';
                            var saveData = '';
                            if(returnValue != '-')
                            {
                                var rawData = returnValue.split('|');
                                var pid = rawData[0];
                                var pname = rawData[1];
                                var fid = rawData[2];
                                var fname = rawData[3];
                                displayData = pname + ' [' + pid +']';
                                saveData = pid;
                                if(typeof(fid) != 'undefined' && fid.length > 0)
                                {
                                    displayData += ' / ' + fname + ' [' + fid + ']';
                                    saveData += '|' + fid;
                                }
                            }
                            var node = document.getElementById(editFields[0]);
                            node.value = saveData;
                            node = document.getElementById(editFields[1]);
                            node.value = displayData;
                            EPi.DispatchEvent(node, 'change');
                        }
                    }

                    var features = { width: 640, height: 435, scrollbars: 'no' };
                    return EPi.CreateDialog(url, callbackMethod, [valuecontrol, displaycontrol], null, features);
                }
                ";

            // Registration is keyed by this type and "DialogScript", so several pickers on one
            // page share a single script block.
            this.Page.ClientScript.RegisterClientScriptBlock(typeof(FunctionPickerControl), "DialogScript", script, true);

        }
        /// <summary>
        /// Returns false when no edit controls exist. Splitting "12|34" sets PageLink 12 and
        /// FunctionLink 34, while "12" alone sets FunctionLink to the empty reference.
        /// </summary>
        private bool LoadPostedValues()
        {
            if (valueControl == null) return false;
            string[] val = valueControl.Value.Split('|');

            PageLink = PageReference.Parse(val[0]);
            if (val.Length > 1)
            {
                FunctionLink = PageReference.Parse(val[1]);
            }
            else
            {
                FunctionLink = PageReference.EmptyReference;
            }
            return true;
        }

        /// <summary>
        /// Without edit controls it returns the property's current value unchanged. Otherwise every
        /// lookup failure is logged and none is rethrown, and the name, href and Guid.Empty
        /// defaults stay, so XML is still produced.
        /// </summary>
        private string GenerateXml()
        {
            if (!LoadPostedValues())
            {
                return this.FunctionPicker.Value as string;
            }
            string pageName = "";
            string pageHref = "";
            Guid pageGuid = Guid.Empty;
            string functionName = "";
            string functionHref = "";
            Guid functionGuid = Guid.Empty;

            if (!PageReference.IsNullOrEmpty(PageLink))
            {
                try
                {
                    PageData pageData = DataFactory.Instance.GetPage(PageLink);
                    pageName = pageData.PageName;
                    pageHref = pageData.StaticLinkURL;
                    pageGuid = pageData.PageGuid;
                }
                catch (AccessDeniedException acex)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn(string.Format("Accessdenied to page [{0}] when generating xml", pageLink), acex);
                    }
                }
                catch (PageNotFoundException pageNotFoundEx)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn(string.Format("Page not found for page [{0}] when generating xml", pageLink), pageNotFoundEx);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Failed to load page [{0}]. when generating xml", pageLink), ex);
                }

            }

            if (!PageReference.IsNullOrEmpty(FunctionLink))
            {
                try
                {
                    PageData functionPageData = DataFactory.Instance.GetPage(FunctionLink);
                    // The function's name comes from its function type, after TrimPrefix, not from
                    // the page name.
                    functionName = ContentFunctionType.Load(functionPageData.PageTypeID).Name.TrimPrefix();
                    functionHref = functionPageData.StaticLinkURL;
                    functionGuid = functionPageData.PageGuid;
                }
                catch (AccessDeniedException acex)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn(string.Format("Accessdenied to function [{0}] when generating xml", pageLink), acex);
                    }
                }
                catch (PageNotFoundException pageNotFoundEx)
                {
                    if (log.IsWarnEnabled)
                    {
                        log.Warn(string.Format("Page not found for function [{0}] when generating xml", pageLink), pageNotFoundEx);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Failed to load function [{0}]. when generating xml", pageLink), ex);
                }
            }

            // A Guid.Empty written here makes ExtractPageReferenceFromGuid return the empty
            // reference on the next load, leaving that link unset.
            FunctionPickerData data = new FunctionPickerData
            {
                PageLanguage = (string.IsNullOrEmpty(PageLanguage) || PageReference.IsNullOrEmpty(PageLink)) ? ContentLanguage.PreferredCulture.Name : PageLanguage,
                PageLink = new FunctionPickerLink
                {
                    Guid = pageGuid,
                    Link = new FunctionPickerAnchor
                    {
                        Href = pageHref,
                        Text = pageName
                    }
                },
                FunctionLink = new FunctionPickerLink
                {
                    Guid = functionGuid,
                    Link = new FunctionPickerAnchor
                    {
                        Href = functionHref,
                        Text = functionName
                    }
                }
            };
            return data.Serialize();
        }

        /// <summary>
        /// Rebuilds the display text and hidden value after postback handling: pageName "Home",
        /// page 12, functionName "Teaser", function 34 give "Home [12] / Teaser [34]" and "12|34".
        /// Unlike UpdateControlValues, an empty reference is written as "".
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (valueControl == null || displayControl == null) return;
            string pageLinkAsStringPart = PageReference.IsNullOrEmpty(pageLink) ? "" : pageLink.ToString();
            string functionLinkAsStringPart = PageReference.IsNullOrEmpty(functionLink) ? "" : functionLink.ToString();

            if (displayControl != null)
            {
                displayControl.Text = this.pageName ;
                if(pageLinkAsStringPart.Length > 0)
                {
                    displayControl.Text += " [" + pageLinkAsStringPart  + "]";
                }
                if(functionLinkAsStringPart.Length >0)
                {
                    displayControl.Text += " / " + this.functionName + " [" + functionLinkAsStringPart + "]";
                }
            }

            if (valueControl != null)
            {
                valueControl.Value = pageLinkAsStringPart + "|" + functionLinkAsStringPart;
            }
        }

        /// <summary>
        /// Any failure while building the XML becomes a validation error rather than an exception.
        /// </summary>
        public override void ApplyEditChanges()
        {
            try
            {
                SetValue(XmlData);
            }
            catch (Exception ex)
            {
                AddErrorValidator(ex.Message);
            }
        }
    }

    /// <summary>
    /// The XML lives in LongString, and _picker holds the parsed links that PickerPage and
    /// PickerFunction expose.
    /// </summary>
    [PageDefinitionTypePlugIn(DisplayName = "Dynamic block property", Description = "Select an Composer block from a page", LanguagePath = "/Galvinia/Plugin/Extension/SpecializedProperties/FunctionPickerProperty")]
    [Serializable]
    public class FunctionPickerProperty : PropertyXhtmlString
    {
        FunctionPickerControl _picker;

        public FunctionPickerProperty()
        {
            // Creating the control up front lets LoadData and the Picker properties work before
            // any property control is requested.
            _picker = new FunctionPickerControl();
        }

        bool isPropertyControlsGenerated = false;
        /// <summary>
        /// Replaces _picker with a fresh control that reloads from PropertyData when it builds its
        /// controls. The flag makes XmlData read from that control from then on.
        /// </summary>
        public override IPropertyControl CreatePropertyControl()
        {
            isPropertyControlsGenerated = true;
            _picker = new FunctionPickerControl();
            return _picker;
        }

        public override void LoadData(object value)
        {
            // Keeps the raw string and parses it into the current picker, so PickerPage and
            // PickerFunction reflect it.
            LongString = value as string;
            _picker.LoadFromXml(LongString);
        }

        public PageReference PickerPage
        {
            get { return _picker.PageLink; }
            set { _picker.PageLink = value; }
        }
        public ContentFunctionReference PickerFunction
        {
            // Always returns a new reference, wrapping the empty reference when no function is
            // set.
            get { return new ContentFunctionReference(_picker.FunctionLink ?? PageReference.EmptyReference); }
            set { _picker.FunctionLink = value; }
        }
        public string XmlData
        {
            get
            {
                // Once a control has been created, the XML is rebuilt from its posted values;
                // before that, the stored string is returned as is.
                if (isPropertyControlsGenerated)
                {
                    return _picker.XmlData;
                }
                return LongString;
            }
        }
        public bool HasWarning
        {
            // True only after the current picker has detected a circular reference during
            // rendering.
            get { return _picker != null && _picker.LoadStackInfo.Length > 0; }
        }
        public string EditWarning()
        {
            string result = string.Empty;
            if (this.HasWarning)
            {
                result = Galvinia.Extension.UI.Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Error1");
            }
            return result;
        }
        /// <summary>
        /// Uses the default message when no page is set. With a page and a loadable function it
        /// shows the function type, page name and page id. If the function fails to load it shows
        /// the deleted-block message, and with a page only it shows the page name and id. The page
        /// is read in the picker's language.
        /// </summary>
        public string EditToolTip()
        {
            string result =  Galvinia.Extension.UI.Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Message001");
            if (!PageReference.IsNullOrEmpty(this.PickerPage))
            {
                
                PageData pageData = DataFactory.Instance.GetPage(this.PickerPage, new LanguageSelector(this._picker.PageLanguage));
                if (!PageReference.IsNullOrEmpty(this.PickerFunction))
                {
                    ContentFunctionData contentFunctionData = Galvinia.Extension.Core.ContentFunctionData.Load(this.PickerFunction);
                    if (contentFunctionData.Load())
                    {
                        ContentFunctionType contentFunctionType = Galvinia.Extension.Core.ContentFunctionType.Load(contentFunctionData.FunctionTypeID);
                        result =  string.Format(Galvinia.Extension.UI.Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Message002"), contentFunctionType.Name.TrimPrefix(), pageData.PageName, pageData.PageLink.ID);
                    }
                    else
                    {
                        result = string.Format(Galvinia.Extension.UI.Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/JSClient/Messages/DeletedContentBlock"), this.PickerFunction);
                    }
                }
                else
                {
                    result =  string.Format(Galvinia.Extension.UI.Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Message003"), pageData.PageName, pageData.PageLink.ID);
                }
            }
            return result;
        }
    }
}
