/*
 * Builds the editor's function bar as tag markup inside an html/response root: favorites, the
 * content, layout and personalization function types, global blocks grouped by category,
 * clipboard, recycle bin and, for extension admins, the template list. OnInit attaches Page_Load.
 * InitializeCulture may switch the UI culture from the epslanguage parameter. Page_Load can delete
 * a template and then loads the lists and the current user through DataProcess. OnPreRender turns
 * the user and UI culture into a cache key, and Render writes the sections in a fixed order. The
 * function-type tree goes into three string buffers through shared writer fields and is cached per
 * key. The group-tracking flags are shared by every category loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using static Galvinia.Extension.Core.ExtensionGeneric;
using Galvinia.Extension.Cache;
using Galvinia.Extension.Controllers;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Personalization;
using EPiServer.Security;
using EPiServer.Web.PageExtensions;
using EPiServer;

namespace Galvinia.Extension.UI.Edit
{

    /// <summary>
    /// LoadFunctionBar aslx
    /// </summary>
    public class LoadFunctionBar : EditPageBase
    {
        /// <summary>
        /// TranslateText puts this prefix in front of every key, so "Clipboard" becomes
        /// Extension/UI/Edit/ExtensionEdit/FunctionBar/Clipboard.
        /// </summary>
        private static string TranslateTextPrefix = "Extension/UI/Edit/ExtensionEdit/FunctionBar/";// namespace
        /// <summary>
        /// Filled by DataProcess; the RenderFunctionList overload that takes an instance category
        /// loads this list again.
        /// </summary>
        private IList<ContentFunctionType> _functionTypes;
        /// <summary>
        /// Global functions loaded in DataProcess and sorted by name in RenderGlobalFunctions.
        /// </summary>
        private IList<ContentFunctionData> _globalFunctionList;
        private List<ExtensionTemplate> _templateList;
        /// <summary>
        /// Set in DataProcess and used both for create-permission checks and as the first part of
        /// the cache key.
        /// </summary>
        private string _currentUsername;
        /// <summary>
        /// Render and DataProcess both return at once when this is false.
        /// </summary>
        private bool _isValid = true;
        /// <summary>
        /// These three writers wrap the buffers of content, layout and personalization items while
        /// the uncached tree is built; RenderFunctionTypes creates and disposes them.
        /// </summary>
        private HtmlTextWriter _contentFTWriter;
        private HtmlTextWriter _layoutFTWriter;
        private HtmlTextWriter _personalizationFTWriter;
        /// <summary>
        /// The response writer from Render, kept so the section methods write straight into the
        /// output.
        /// </summary>
        private HtmlTextWriter _writer;
        /// <summary>
        /// Track whether the opening tag of the current category's content or layout group has been
        /// written, so it is opened once on the first permitted item and closed only if it was
        /// opened.
        /// </summary>
        private bool _renderContent;
        private bool _renderLayout;
        /// <summary>
        /// Key for the per-user function-bar cache, built in OnPreRender.
        /// </summary>
        private string _userCacheKey;

        /// <summary>
        /// Passes 0 and the culture and theme option flags to EditPageBase.
        /// </summary>
        public LoadFunctionBar()
            : base(0, CultureSupport.OptionFlag | ThemeUtility.OptionFlag)
        {
        }

        protected override void OnPreRender(EventArgs e)//EPiServer用户多语言显示buge
        {
            // Built here because Page_Load has already set _currentUsername by this point, and
            // Render reads the key afterwards; for user "editor" and a UI culture value "sv" the
            // key is "editor_sv", so each user and language pair gets its own cached tree.
            _userCacheKey = _currentUsername + "_" + Globalization.GetUICulture();
            base.OnPreRender(e);
        }


        /// <summary>
        /// 处理请求参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A delete needs all three: action equal to DELETE in any letter case, the caller
            // being an extension admin, and a pageid; int.Parse throws if pageid is not a number.
            if (Request["action"] != null && Request["action"].ToUpperInvariant().Equals("DELETE") && DefaultAccessManager.IsExtensionAdmin())
                if (Request["pageid"] != null)
                {
                    int pageId = int.Parse(Request["pageid"]);
                    //删除
                    var pageRef = new PageReference(pageId);
                    TemplateManager.DeleteTemplate(pageRef);
                }
            // Runs after any deletion, so the template list loaded here no longer holds the
            // deleted template.
            DataProcess();
        }

        protected override void InitializeCulture()//EPiServer用户多语言显示buge
        {
            // The epslanguage parameter is applied only when the user's profile sets no language,
            // and only when it differs from the thread's current UI culture; an unknown culture
            // name makes the CultureInfo constructor throw.
            if (EPiServerProfile.Current != null && string.IsNullOrEmpty(EPiServerProfile.Current.Language))
            {
                if (!string.IsNullOrEmpty(Request["epslanguage"])
                    && !Thread.CurrentThread.CurrentUICulture.IetfLanguageTag.Equals(Request["epslanguage"]))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(Request["epslanguage"]);
                }
            }
            // Called after the override, so the base class sees the UI culture as already
            // adjusted.
            base.InitializeCulture();
        }

        /// <summary>
        /// 翻译语言包数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected static string TranslateText(string key)
        {
            return Globalization.TranslateText(TranslateTextPrefix + key);
        }

        /// <summary>
        /// 提取数据
        /// </summary>
        private void DataProcess()
        {
            // Loads everything Render needs; _currentUsername must be set here before OnPreRender
            // builds the cache key from it.
            if (!_isValid) return;
            _functionTypes = ContentFunctionTypeManager.List();
            _globalFunctionList = Global.ListGlobalFunctions();
            _templateList = TemplateManager.List();
            _currentUsername = UserManager.GetCurrentUser(Context);
        }

        /// <summary>
        /// 布裂内容函数到相应模块
        /// </summary>
        /// <param name="rootCat"></param>
        private void RenderContentFunctionList(EPiServer.DataAbstraction.Category rootCat)
        {
            // Walks only the direct child categories of the root. Each permitted type goes to a
            // writer by its instance category: Content to the content writer, Layout and Combined
            // to the layout writer, Personalization to the personalization writer with no category
            // wrapper. For example, a category "News" holding A (Content), B (Layout) and C
            // (Personalization) gives the content writer <category name="News"> with A, the layout
            // writer a second "News" category with B, and the personalization writer C on its own.
            IList<ContentFunctionType> funcTypeList;
            CategoryCollection cc = rootCat.Categories;

            foreach (EPiServer.DataAbstraction.Category cat in cc)
            {
                funcTypeList = CategoryManager.ListContentFunctionTypesInCategory(cat.ID);

                // A category with no function types writes no tags at all.
                if (funcTypeList.Count == 0) continue; //没有内容函数

                // Reset for each category, so every category opens and closes its own groups.
                _renderContent = false;
                _renderLayout = false;
                foreach (ContentFunctionType funcType in funcTypeList)
                {
                    // Types the user cannot create are skipped before any tag is written, so a
                    // category in which nothing is permitted leaves no empty wrapper.
                    if (!UserManager.HasCreatePermission(_currentUsername, funcType)) continue;
                    ContentFunctionInstanceCategory fic = ContentFunctionTypeManager.GetFunctionInstanceCategory(funcType);
                    switch (fic)
                    {
                        case ContentFunctionInstanceCategory.Content:
                            //内容函数
                            if (!_renderContent)
                            {
                                RenderStartFunctionList(_contentFTWriter, cat.Name, cat.Description);
                            }
                            _renderContent = true;
                            RenderContentFunctionItem(_contentFTWriter, funcType);
                            break;

                        case ContentFunctionInstanceCategory.Layout:
                        case ContentFunctionInstanceCategory.Combined:
                            //模板函数
                            if (!_renderLayout)
                            {
                                RenderStartFunctionList(_layoutFTWriter, cat.Name, cat.Description);
                            }
                            _renderLayout = true;
                            RenderContentFunctionItem(_layoutFTWriter, funcType);
                            break;

                        case ContentFunctionInstanceCategory.Personalization:
                            //Personalization函数
                            RenderContentFunctionItem(_personalizationFTWriter, funcType);
                            break;
                    }
                }
                // Closes only the groups that were opened, which keeps the begin and end tags
                // balanced in each writer.
                if (_renderContent)
                {
                    RenderEndFunctionList(_contentFTWriter);
                }
                if (_renderLayout)
                {
                    RenderEndFunctionList(_layoutFTWriter);
                }

            }

            //没有类别的内容函数组
            funcTypeList = CategoryManager.ListUncategorizedContentFunctionTypes();
            _renderContent = false;
            _renderLayout = false;
            string uncategorized = TranslateText("Uncategorized");
            string uncategorizedDesc = TranslateText("UncategorizedDesc");
            foreach (ContentFunctionType funcType in funcTypeList)
            {
                if (!UserManager.HasCreatePermission(_currentUsername, funcType)) continue;
                ContentFunctionInstanceCategory fic = ContentFunctionTypeManager.GetFunctionInstanceCategory(funcType);
                switch (fic)
                {
                    case ContentFunctionInstanceCategory.Content:
                        //内容函数
                        if (!_renderContent)
                        {
                            RenderStartFunctionList(_contentFTWriter, uncategorized, uncategorizedDesc);
                        }
                        _renderContent = true;
                        RenderContentFunctionItem(_contentFTWriter, funcType);
                        break;

                    case ContentFunctionInstanceCategory.Layout:
                    case ContentFunctionInstanceCategory.Combined:
                        //模板函数
                        if (!_renderLayout)
                        {
                            RenderStartFunctionList(_layoutFTWriter, uncategorized, uncategorizedDesc);
                        }
                        _renderLayout = true;
                        RenderContentFunctionItem(_layoutFTWriter, funcType);
                        break;

                    case ContentFunctionInstanceCategory.Personalization:
                        //Personalization函数
                        RenderContentFunctionItem(_personalizationFTWriter, funcType);
                        break;
                }
            }
            if (_renderContent)
            {
                RenderEndFunctionList(_contentFTWriter);
            }
            if (_renderLayout)
            {
                RenderEndFunctionList(_layoutFTWriter);
            }
        }

        /// <summary>
        /// 布裂一个功能列表的开始
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="name"></param>
        /// <param name="desc"></param>
        private void RenderStartFunctionList(HtmlTextWriter writer, string name, string desc)
        {
            // WriteBeginTag leaves the tag open, so the attributes come next and the explicit ">"
            // ends the begin tag; the name and description are HTML-encoded here before being
            // written as attribute values.
            writer.WriteBeginTag("category");
            writer.WriteAttribute("categorytype", "");
            writer.WriteAttribute("name", HttpUtility.HtmlEncode(name));
            writer.WriteAttribute("desc", HttpUtility.HtmlEncode(desc));
            writer.WriteAttribute("openmode", "collapse");
            writer.WriteAttribute("categoryid", "0");
            writer.WriteAttribute("expandicon", "");
            writer.WriteAttribute("collapseicon", "");
            writer.Write(">");
        }

        /// <summary>
        /// 布裂一个功能列表的结束
        /// </summary>
        /// <param name="writer"></param>
        private void RenderEndFunctionList(HtmlTextWriter writer)
        {
            writer.WriteEndTag("category");
        }

        /// <summary>
        /// 布裂所有可视化和逻辑函数
        /// </summary>
        /// <param name="writer"></param>
        private void RenderFunctionTypes(HtmlTextWriter writer)
        {
            // A null or empty cache entry means the tree must be rebuilt; a cached tree is written
            // unchanged, so permission or category changes show up only once the entry for this
            // user and culture is gone.
            string functionBarxmlcache = ExtensionCacheManager.Instance.FunctionBarCache.GetByUser(_userCacheKey);
            if (string.IsNullOrEmpty(functionBarxmlcache))
            {
                // Each buffer starts with room for 1000 characters and grows as needed.
                StringBuilder resultSb = new StringBuilder(1000);
                StringBuilder contentSb = new StringBuilder(1000);
                StringBuilder layoutSb = new StringBuilder(1000);
                StringBuilder perSb = new StringBuilder(1000);

                // These fields must be set before RenderContentFunctionList runs, because that
                // method writes through them.
                _contentFTWriter = new HtmlTextWriter(new StringWriter(contentSb));
                _layoutFTWriter = new HtmlTextWriter(new StringWriter(layoutSb));
                _personalizationFTWriter = new HtmlTextWriter(new StringWriter(perSb));
                HtmlTextWriter resultWriter = new HtmlTextWriter(new StringWriter(resultSb));
                EPiServer.DataAbstraction.Category fblocksRoot = CategoryManager.GetFunctionBlockRootCategory();
                //组数据去缓存
                RenderContentFunctionList(fblocksRoot);
                // The groups are written in this order: personalization, content, layout. The
                // personalization group is given categorytype "Personalization" only when it has
                // items; otherwise the type stays empty, as for the other two groups.
                RenderFunctionList(resultWriter, "personalization_block.gif", TranslateText("PersonalizationBlock"), TranslateText("PersonalizationBlock"), perSb.ToString(), perSb.Length > 0 ? "Personalization" : string.Empty);
                RenderFunctionList(resultWriter, "content_block.gif", TranslateText("ContentBlocks"), TranslateText("ContentBlocks"), contentSb.ToString());
                RenderFunctionList(resultWriter, "layout_block.gif", TranslateText("LayoutBlocks"), TranslateText("LayoutBlocks"), layoutSb.ToString());

                // The whole fragment, including the three wrapper categories, is cached as one
                // string under the user and culture key.
                functionBarxmlcache = resultSb.ToString();
                //缓存数据
                ExtensionCacheManager.Instance.FunctionBarCache.Insert(_userCacheKey, functionBarxmlcache);
                // The fields still point to these disposed writers afterwards; they are only
                // created again on the next cache miss.
                _personalizationFTWriter.Dispose();
                _contentFTWriter.Dispose();
                _layoutFTWriter.Dispose();
                resultWriter.Dispose();
            }
            // The same output is written whether it came from the cache or was just built.
            writer.Write(functionBarxmlcache);
        }

        protected override void Render(HtmlTextWriter writer)//EPiServer.UI.SystemPageBase
        {
            // When the request is invalid nothing is written, not even the html and response
            // wrapper.
            if (!_isValid) return;
            _writer = writer;
            _writer.WriteFullBeginTag("html");
            _writer.WriteFullBeginTag("response");

            // The sections are written in this order: favorites, function types, global blocks,
            // clipboard, recycle bin, admin tasks.
            RenderFavorites();

            RenderFunctionTypes(writer);

            //LoadFunctionBar页面别调用，就不处理验证，否则LoadFunctionBar.aspx?pmode=dropReload时，会引起global block的循环更新当前页
            if (Request.Params["IsEditingGlobalFunc"] == null
            || !Request.Params["IsEditingGlobalFunc"].Equals(bool.TrueString, StringComparison.CurrentCultureIgnoreCase))
            {
                RenderGlobalFunctions();
            }

            RenderClipboard();

            RenderRecycleBin();

            RenderAdminTasks();

            _writer.WriteEndTag("response");
            _writer.WriteEndTag("html");
        }

        /// <summary>
        /// Writes an empty, expanded favorites category with categoryid 1 and no child items.
        /// </summary>
        private void RenderFavorites()
        {
            _writer.WriteBeginTag("category");
            _writer.WriteAttribute("categorytype", "favorite");
            _writer.WriteAttribute("name", TranslateText("MyFavorites"));
            _writer.WriteAttribute("openmode", "expand");
            _writer.WriteAttribute("categoryid", "1");
            _writer.WriteAttribute("expandicon", "favorites.gif");
            _writer.WriteAttribute("collapseicon", "favorites.gif");
            _writer.Write(">");
            _writer.WriteEndTag("category");
        }

        /// <summary>
        /// Clipboard is a self-closing category with categoryid 5 and no children.
        /// </summary>
        private void RenderClipboard()
        {
            _writer.WriteBeginTag("category");
            _writer.WriteAttribute("categorytype", "clipboard");
            _writer.WriteAttribute("name", TranslateText("Clipboard"));
            _writer.WriteAttribute("openmode", "expand");
            _writer.WriteAttribute("categoryid", "5");
            _writer.WriteAttribute("expandicon", "clipboard.gif");
            _writer.WriteAttribute("collapseicon", "clipboard.gif");
            _writer.Write(" />");
        }

        /// <summary>
        /// 输出全局函数
        /// </summary>
        private void RenderGlobalFunctions()
        {
            // Sorts by the global function's name, ignoring case in ordinal order, so "alpha"
            // comes before "Beta"; a null list is left as it is.
            if (_globalFunctionList != null)
            {
                this._globalFunctionList = _globalFunctionList.OrderBy(c => c.GlobalFunction.Name, new GlobalFunctionNameComparer()).ToList();
            }
            _writer.WriteBeginTag("category");
            _writer.WriteAttribute("categorytype", "global");
            _writer.WriteAttribute("name", TranslateText("GlobalBlocks"));
            _writer.WriteAttribute("openmode", "expand");
            _writer.WriteAttribute("categoryid", "4");
            // The enabled languages are serialized to JSON and HTML-encoded so the JSON can sit
            // inside an attribute value.
            _writer.WriteAttribute("languagelist", LoadLanguageBranchToJSON().ToHtmlEncoded());
            _writer.WriteAttribute("expandicon", "global.gif");
            _writer.WriteAttribute("collapseicon", "global.gif");
            _writer.Write(">");

            //全局块的所有分类
            EPiServer.DataAbstraction.Category gblocksRoot = CategoryManager.GetGlobalBlockRootCategory();
            // The global-block categories are written inside the global category, which is closed
            // after this call returns.
            RenderGlobalBlockList(gblocksRoot);

            _writer.WriteEndTag("category");
        }


        /// <summary>
        /// 呈现全局块时按名称排序
        /// </summary>
        public class GlobalFunctionNameComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Compares ordinally and ignores case, so "b" and "B" are equal and culture rules
                // have no effect.
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 布裂全局块
        /// </summary>
        /// <param name="rootCat"></param>
        private void RenderGlobalBlockList(EPiServer.DataAbstraction.Category rootCat)
        {
            // Uses the same open-on-first-item pattern as the content tree, but writes straight to
            // the response writer and shares the _renderContent flag; each item's function type is
            // loaded by ID for the permission check, and personalization blocks are not split out.
            IList<ContentFunctionData> globalFuncList;
            CategoryCollection cc = rootCat.Categories;
            foreach (EPiServer.DataAbstraction.Category cat in cc)
            {
                globalFuncList = CategoryManager.ListGlobalFunctionInCategory(cat.ID);
                if (globalFuncList.Count == 0) continue;

                _renderContent = false;
                foreach (ContentFunctionData globalFunc in globalFuncList)
                {
                    if (UserManager.HasCreatePermission(_currentUsername, ContentFunctionType.Load(globalFunc.FunctionTypeID)))
                    {
                        if (!_renderContent)
                        {
                            RenderStartFunctionList(_writer, cat.Name, cat.Description);
                        }
                        _renderContent = true;
                        RenderGlobalFunctionItem(_writer, globalFunc);
                    }
                }
                if (_renderContent)
                {
                    RenderEndFunctionList(_writer);
                }
            }
            // Global functions in no category follow under the translated "Uncategorized" heading,
            // again only if at least one is permitted.
            globalFuncList = CategoryManager.ListUncategorizedGlobalFunctions();
            _renderContent = false;
            string uncategorized = TranslateText("Uncategorized");
            string uncategorizedDesc = TranslateText("UncategorizedDesc");
            foreach (ContentFunctionData globalFunc in globalFuncList)
            {
                if (UserManager.HasCreatePermission(_currentUsername, ContentFunctionType.Load(globalFunc.FunctionTypeID)))
                {
                    if (!_renderContent)
                    {
                        RenderStartFunctionList(_writer, uncategorized, uncategorizedDesc);
                    }
                    _renderContent = true;
                    RenderGlobalFunctionItem(_writer, globalFunc);
                }
            }
            if (_renderContent)
            {
                RenderEndFunctionList(_writer);
            }
        }

        /// <summary>
        /// Self-closing recycle-bin category with categoryid 6 and openmode "none".
        /// </summary>
        private void RenderRecycleBin()
        {
            _writer.WriteBeginTag("category");
            _writer.WriteAttribute("categorytype", "recyclebin");
            _writer.WriteAttribute("name", TranslateText("RecycleBin"));
            _writer.WriteAttribute("openmode", "none");
            _writer.WriteAttribute("categoryid", "6");
            _writer.WriteAttribute("expandicon", "recyclebin.gif");
            _writer.WriteAttribute("collapseicon", "recyclebin.gif");
            _writer.Write(" />");
        }

        /// <summary>
        /// 布裂管理任务列表
        /// </summary>
        private void RenderAdminTasks()
        {
            // Only extension admins receive the templatelist element; for everyone else this
            // section writes nothing.
            if (DefaultAccessManager.IsExtensionAdmin())
            {
                _writer.WriteBeginTag("templatelist");
                _writer.WriteAttribute("categorytype", "templatelist");
                _writer.WriteAttribute("name", TranslateText("TemplateList"));
                _writer.WriteAttribute("openmode", "expand");
                _writer.WriteAttribute("categoryid", "0");
                _writer.WriteAttribute("expandicon", "content_layout.png");
                _writer.WriteAttribute("collapseicon", "content_layout.png");
                _writer.Write(">");

                foreach (ExtensionTemplate template in _templateList)
                {
                    RenderTemplateItem(_writer, template);
                }

                _writer.WriteEndTag("templatelist");
            }
        }

        /// <summary>
        /// 布裂function是类别的列表集合
        /// </summary>
        /// <param name="writer"></param>
        private void RenderFunctionList(HtmlTextWriter writer, string iconPath, string name, string desc, string xml)
        {
            // Wraps markup that has already been built in a collapsible category; name and
            // description are encoded, while xml is written raw because it is already markup;
            // categorytype stays empty.
            writer.WriteBeginTag("category");
            writer.WriteAttribute("categorytype", "");
            writer.WriteAttribute("name", name.ToHtmlEncoded());
            writer.WriteAttribute("desc", desc.ToHtmlEncoded());
            writer.WriteAttribute("openmode", "collapse");
            writer.WriteAttribute("categoryid", "0");
            writer.WriteAttribute("expandicon", iconPath);
            writer.WriteAttribute("collapseicon", iconPath);
            writer.Write(">");
            writer.Write(xml);
            writer.WriteEndTag("category");
        }

        //重写方法，处理Personalization分类区，才好拖放识读
        private void RenderFunctionList(HtmlTextWriter writer, string iconPath, string name, string desc, string xml, string categoryType)
        {
            // Same as the five-argument overload, except that the caller supplies the categorytype
            // value.
            writer.WriteBeginTag("category");
            writer.WriteAttribute("categorytype", categoryType);
            writer.WriteAttribute("name", name.ToHtmlEncoded());
            writer.WriteAttribute("desc", desc.ToHtmlEncoded());
            writer.WriteAttribute("openmode", "collapse");
            writer.WriteAttribute("categoryid", "0");
            writer.WriteAttribute("expandicon", iconPath);
            writer.WriteAttribute("collapseicon", iconPath);
            writer.Write(">");
            writer.Write(xml);
            writer.WriteEndTag("category");
        }

        /// <summary>
        /// 布裂function是类型的列表集合（使用Dropit的函数类型概念）
        /// </summary>
        /// <param name="writer"></param>
        private void RenderFunctionList(HtmlTextWriter writer, string iconPath, string name, ContentFunctionInstanceCategory type)
        {
            // Reloads all function types and writes only those that are extension types, that the
            // current user may create, and whose instance category equals type; this category has
            // no desc attribute.
            writer.WriteBeginTag("category");
            writer.WriteAttribute("categorytype", "");
            writer.WriteAttribute("name", name.ToHtmlEncoded());
            writer.WriteAttribute("openmode", "collapse");
            writer.WriteAttribute("categoryid", "0");
            writer.WriteAttribute("expandicon", iconPath);
            writer.WriteAttribute("collapseicon", iconPath);
            writer.Write(">");

            this._functionTypes = ContentFunctionTypeManager.List();
            foreach (ContentFunctionType functionType in _functionTypes)
            {
                if (!ContentFunctionTypeManager.IsExtensionFunctionType(functionType.FunctionTypeID) ||
                    !UserManager.HasCreatePermission(UserManager.GetCurrentUser(Context), functionType) ||
                    ContentFunctionTypeManager.GetFunctionInstanceCategory(functionType) != type)
                {
                    continue;
                }
                RenderContentFunctionItem(writer, functionType);

            }

            writer.WriteEndTag("category");
        }

        private void RenderContentFunctionItem(HtmlTextWriter writer, ContentFunctionType functionType)
        {
            writer.WriteBeginTag("contentfunction");
            // The name goes through TrimPrefix and then HTML encoding; typename is the instance
            // category's enum name, and IsPersonalization is "1" or "0".
            writer.WriteAttribute("name", HttpUtility.HtmlEncode(functionType.Name.TrimPrefix()));
            writer.WriteAttribute("icon", "");
            writer.WriteAttribute("description", HttpUtility.HtmlEncode(functionType.Description));
            writer.WriteAttribute("typeid", functionType.FunctionTypeID.ToString());
            ContentFunctionInstanceCategory fic = ContentFunctionTypeManager.GetFunctionInstanceCategory(functionType);
            writer.WriteAttribute("typename", fic.ToString());
            writer.WriteAttribute("IsPersonalization", fic == ContentFunctionInstanceCategory.Personalization ? "1" : "0");
            writer.Write(">");
            // Writes an empty contentfunctioninfo child, so content functions have the same child
            // element as global ones but without page IDs.
            writer.WriteFullBeginTag("contentfunctioninfo");
            writer.WriteEndTag("contentfunctioninfo");

            writer.WriteEndTag("contentfunction");
        }

        private string GetEditTemplateUrl(PageData templtePage)
        {
            // Builds an edit-mode transfer URL and URL-encodes the design-mode link of the
            // template page into the epUrl query parameter.
            string editUrl = UriSupport.AbsoluteUrlFromUIBySettings("edit/");
            string pageUrl = PageDataManager.BuildExtensionPageLink(templtePage, ViewMode.Design);
            return editUrl + "viewmodetransfer.aspx?epUrl=" + HttpUtility.UrlEncode(pageUrl);
        }

        private void RenderTemplateItem(HtmlTextWriter writer, ExtensionTemplate template)
        {
            writer.WriteBeginTag("template");
            writer.WriteAttribute("name", HttpUtility.HtmlEncode(template.Setting.Name));
            writer.WriteAttribute("description", HttpUtility.HtmlEncode(template.Setting.Description));
            // pid and wid are the ID and work ID of the template's original page; the icon URL is
            // written without encoding.
            writer.WriteAttribute("pid", template.OriginalPage.PageLink.ID.ToString());
            writer.WriteAttribute("wid", template.OriginalPage.PageLink.WorkID.ToString());
            writer.WriteAttribute("icon", template.Setting.ImageUrl);
            writer.WriteAttribute("url", GetEditTemplateUrl(template.OriginalPage));
            writer.Write(">");
            writer.WriteEndTag("template");
        }

        /// <summary>
        /// 布裂单个全局函数
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="globalFunction"></param>
        private void RenderGlobalFunctionItem(HtmlTextWriter writer, ContentFunctionData globalFunction)
        {
            bool isPersonalization = false;
            ContentFunctionType functionType = ContentFunctionType.Load(globalFunction.FunctionTypeID);
            ContentFunctionInstanceCategory fic = ContentFunctionTypeManager.GetFunctionInstanceCategory(functionType);
            // A global block counts as personalization if its function type's instance category is
            // Personalization, or if its ToString text contains "Personalization".
            if (fic == ContentFunctionInstanceCategory.Personalization || globalFunction.ToString().Contains(ContentFunctionInstanceCategory.Personalization.ToString()))
            {
                isPersonalization = true;
            }

            writer.WriteBeginTag("contentfunction");
            writer.WriteAttribute("name", globalFunction.GlobalFunction.Name.ToHtmlEncoded());
            writer.WriteAttribute("icon", "");
            writer.WriteAttribute("description", globalFunction.GlobalFunction.Description.ToHtmlEncoded());
            writer.WriteAttribute("typeid", globalFunction.FunctionTypeID.ToString());
            // typename is always Global for these items, whatever the function type's own instance
            // category is.
            writer.WriteAttribute("typename", ContentFunctionInstanceCategory.Global.ToString());
            writer.WriteAttribute("IsPersonalization", isPersonalization ? "1" : "0");
            writer.WriteAttribute("lang", globalFunction.GlobalFunction.Language ?? "");
            writer.WriteAttribute("urlToEdit", GlobalFunctionManager.GetGlobalBlockEditUrl(globalFunction.FunctionID, globalFunction.WorkID));
            writer.WriteAttribute("isVisibleInMenu", globalFunction.VisibleInMenu ? "1" : "0");
            writer.Write(">");
            writer.WriteBeginTag("contentfunctioninfo");
            // ContentFunctionLink is cast to PageReference to expose the ID and work ID of the
            // block's own page.
            writer.WriteAttribute("globalpid", ((PageReference)globalFunction.ContentFunctionLink).ID.ToString());
            writer.WriteAttribute("globalwid", ((PageReference)globalFunction.ContentFunctionLink).WorkID.ToString());
            writer.Write(">");
            writer.WriteEndTag("contentfunctioninfo");
            writer.WriteEndTag("contentfunction");
        }

        private string LoadLanguageBranchToJSON()
        {
            // Keeps only enabled language branches on which the current user has Edit access,
            // sorted by name.
            IOrderedEnumerable<LanguageBranch> languageBranchs = LanguageBranch.ListEnabled().Where(languageBranch => languageBranch.ACL.QueryDistinctAccess(AccessLevel.Edit)).OrderBy(languageBranch => languageBranch.Name);
            List<Language> languages = new List<Language>();
            string currentLanguage = Request["epslanguage"];
            foreach (LanguageBranch languageBranch in languageBranchs)
            {
                languages.Add(new Language
                {
                    LanguageID = languageBranch.LanguageID,
                    LanguageName = languageBranch.Name,
                    IsDefault = languageBranch.LanguageID.Equals(currentLanguage)
                });
            }
            // The "All" entry always comes last and is never the default; with branches en and sv
            // and epslanguage=sv the list is en (false), sv (true), All (false).
            languages.Add(new Language { LanguageID = "All", LanguageName = TranslateText("AllLanguages"), IsDefault = false });

            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer.Serialize(languages);
        }

        override protected void OnInit(EventArgs e)
        {
            // Attaches Page_Load before the base OnInit runs.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
