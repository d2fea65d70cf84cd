/*
 * Admin and edit-panel plug-in page that moves extension data between sites. On first load it
 * fills four checkbox lists with function types, page types, global functions sorted by name, and
 * templates; each item holds an ID or a page link as its value. Import reads an uploaded XML file,
 * hands its text to Import.ImportXmlData with Write as the log callback, and reports the outcome
 * in the system message and the log panel. Export_Click packages the selected function and page
 * types as an XML download, while DoExport writes the selected global functions and templates
 * through an EPiServer DataExporter into a temp file and streams that file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Linq;
using Galvinia.Extension.Common;
using Galvinia.Extension.Core;
using Galvinia.Extension.Enterprise;
using static Galvinia.Extension.UI.Edit.LoadFunctionBar;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Enterprise;
using EPiServer.Globalization;
using EPiServer.Personalization;
using EPiServer.PlugIn;
using EPiServer.Web;
using EPiServer.Web.PageExtensions;
using EPiServer.UI;
using EPiServer.UI.WebControls;
using EPiServer.Configuration;
using PageReference = EPiServer.Core.PageReference;

namespace EPiServer.Composer
{
    /// <summary>
    /// Transfer files
    /// </summary>
    [GuiPlugIn(
        Area = PlugInArea.EditPanel | PlugInArea.AdminMenu,
        Description = "Import/Export EPiServer Composer function types, page types, global functions and templates",
        DisplayName = "Import/Export EPiServer Composer",
        LanguagePath = "/Galvinia/Plugin/Extension/UI/Admin/Install",
        Url = "~/Galvinia/Plugin/Extension/UI/Admin/Install.aspx")]
    public class ComposerInstall : Galvinia.Extension.UI.EditPageBase
    {
        #region Controls
        protected FileUpload file;
        protected ToolButton ImportButton;
        protected CheckBoxList functionList;
        protected CheckBoxList pageList;
        protected CheckBoxList globalFunctionList;
        protected CheckBoxList templateList;
        protected PlaceHolder output;
        protected HtmlGenericControl logContainer;
        #endregion

        #region private fields
        /// <summary>
        /// One exporter per request: DoExport sets its Stream and adds source roots, and
        /// ExportContenArea receives it by ref.
        /// </summary>
        private DataExporter _exporter = new DataExporter();
        private const string TranslateTextPrefix = "/Galvinia/Plugin/Extension/UI/Admin/Install/Messages/";
        #endregion

        #region EventHandlers
        protected override void OnInit(EventArgs e)
        {
            SystemMessageContainer.HelpFile = EPiServer.Composer.Configuration.ComposerSection.Instance.GetWebHelpUrl();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are filled only on the first request; on postback, their items and
            // selections come back from ViewState, where Export_Click and DoExport read them.
            if (!Page.IsPostBack)
            {
                //Functions
                IList<ContentFunctionType> functionTypes = Galvinia.Extension.Controllers.ContentFunctionTypeManager.List();
                foreach (ContentFunctionType functionType in functionTypes)
                {
                    // Names are HTML-encoded for display; the value is the numeric ID that
                    // Export_Click parses back with Int32.Parse.
                    functionList.Items.Add(new ListItem(functionType.Name.ToHtmlEncoded(),
                                                    functionType.FunctionTypeID.ToString()));
                }

                //Pages
                EPiServer.DataAbstraction.PageTypeCollection pageTypes = Galvinia.Extension.Controllers.PageTypeManager.List();
                foreach (PageType pageType in pageTypes)
                {
                    pageList.Items.Add(new ListItem(pageType.Name.ToHtmlEncoded(), pageType.ID.ToString()));
                }
                //GlobalFunctions
                IList<ContentFunctionData> globalFunctions = Galvinia.Extension.Global.ListGlobalFunctions();
                // A null result skips the sort, and the loop below then iterates an empty list
                // instead.
                if (globalFunctions != null)
                {
                    globalFunctions = globalFunctions.OrderBy(c => c.GlobalFunction.Name, new GlobalFunctionNameComparer()).ToList();
                }

                // This local shadows the templateList field, which is why the loop below adds
                // items through this.templateList.
                var templateList = Galvinia.Extension.Controllers.TemplateManager.List();
                foreach (var fun in globalFunctions ?? new List<ContentFunctionData>())
                {
                    globalFunctionList.Items.Add(new ListItem(fun.GlobalFunction.Name.ToHtmlEncoded(), fun.ContentFunctionLink.ToString()));
                }
                foreach (ExtensionTemplate template in templateList)
                {
                    // The value is the template page's link string, which DoExport parses back
                    // with PageReference.Parse.
                    this.templateList.Items.Add(new ListItem(template.OriginalPage.PageName.ToHtmlEncoded(), template.OriginalPage.PageLink.ToString()));
                }
                DataBind();
            }

        }
        #endregion

        #region override culture
        protected override void InitializeCulture()
        {
            // The culture comes from the profile language only when culture support is on and
            // profiles are enabled; with culture support off, neither that nor the base culture
            // setup runs.
            if (IsOptionEnabled(CultureSupport.OptionFlag))
            {
                if (EPiServerProfile.Enabled)
                {
                    SystemLanguage.Instance.SetCulture(EPiServerProfile.Current.Language);
                    UserInterfaceLanguage.Instance.SetCulture(EPiServerProfile.Current.Language);
                }
                else
                {
                    base.InitializeCulture();
                }
            }
        }
        #endregion

        #region Import
        protected void Import_Click(object sender, EventArgs e)
        {
            if (file.HasFile)
            {
                try
                {
                    string fileName = Path.GetFileName(file.FileName);

                    // Only the content type reported with the upload is checked; any other type is
                    // rejected through the catch below with the InvalidFile text.
                    if (file.PostedFile.ContentType != "text/xml")
                    {
                        throw new Exception(TranslateText("InvalidFile"));
                    }

                    Stream stream = file.PostedFile.InputStream;

                    // The whole upload is read into a buffer of the posted length and decoded as
                    // UTF-8 before the import.
                    byte[] bytes = new byte[file.PostedFile.ContentLength];
                    stream.Read(bytes, 0, bytes.Length);

                    string xmlData = System.Text.Encoding.UTF8.GetString(bytes);
                    // Write is passed as the logger, so each import message becomes an encoded div
                    // in the output placeholder.
                    Import.ImportXmlData(xmlData, Write);

                    (Page as SystemPageBase).SystemMessageContainer.MessageStyle = SystemPrefix.MessageType.Information;
                    (Page as SystemPageBase).SystemMessageContainer.Message = TranslateText("Done");
                }
                catch (Exception ex)
                {
                    (Page as SystemPageBase).SystemMessageContainer.MessageStyle = SystemPrefix.MessageType.Warning;
                    (Page as SystemPageBase).SystemMessageContainer.Message = string.Format("{0}: {1}", TranslateText("Error"), ex.Message);
                    // Any failure, including the content-type check, is shown both as a warning
                    // and in the log, and the log panel is made visible after every attempt.
                    Write(string.Format("{0}: {1}", TranslateText("Error"), ex.Message));
                }
            }
            else
            {
                (Page as SystemPageBase).SystemMessageContainer.MessageStyle = SystemPrefix.MessageType.Warning;
                (Page as SystemPageBase).SystemMessageContainer.Message = string.Format("{0}: {1}", TranslateText("Error"), TranslateText("FileNotEmpty"));
                Write(string.Format("{0}: {1}", TranslateText("Error"), TranslateText("FileNotEmpty")));
            }
            logContainer.Visible = true;
        }
        #endregion

        #region Export
        protected void Export_Click(object sender, EventArgs e)
        {
            //Get function type data
            IList<int> functionTypes = functionList.Items.Cast<ListItem>().Where(li => li.Selected).Select(li => Int32.Parse(li.Value)).ToList();

            // Item values are the IDs written in Page_Load, so Int32.Parse succeeds on them.
            IList<int> pageTypes = pageList.Items.Cast<ListItem>().Where(li => li.Selected).Select(li => Int32.Parse(li.Value)).ToList();

            EPiServer.Composer.Install.DataPackage package = new EPiServer.Composer.Install.DataPackage();
            foreach (int functionTypeId in functionTypes)
            {
                package.AddFunctionTypeDefintion(functionTypeId);
            }

            foreach (int pageTypeId in pageTypes)
            {
                package.AddPageTypeDefintion(pageTypeId);
            }

            // The package text is sent as UTF-8 bytes with an attachment header, so the browser
            // saves it as ComposerData.xml.
            string data = package.Create();

            var xmlBytes = System.Text.Encoding.UTF8.GetBytes(data);

            Response.ContentType = "text/xml";
            Response.AppendHeader("Content-Disposition", "Attachment; Filename=ComposerData.xml");
            Response.OutputStream.Write(xmlBytes, 0, xmlBytes.Length);
            Response.Flush();
            // Flush sends the XML and Close ends the connection, so no page markup follows the
            // file.
            Response.Close();
        }
        #endregion

        /// <summary>
        /// Sends the file at exportedFileName under the name defaultFileName; Response.End stops
        /// the request, so code after a call to this method does not run.
        /// </summary>
        private void DownloadExportedFile(string defaultFileName, string exportedFileName)
        {
            // download exported file
            Response.Clear();
            Response.ContentType = "binary/octet-stream";
            Response.AddHeader("Content-disposition", "attachment; filename=" + defaultFileName);
            Response.TransmitFile(exportedFileName);
            Response.End();
        }

        /// <summary>
        /// Walks the content tree depth first. Each content function in the area is added as an
        /// export root with int.MaxValue depth, so its whole subtree goes with it, and then the
        /// same is done for every content area nested in that function.
        /// </summary>
        private void ExportContenArea(ref EPiServer.Enterprise.DataExporter exporter, ContentAreaData area)
        {
            foreach (ContentFunctionData functionData in area.ContentFunctions)
            {
                //Export global function node include childnodes
                exporter.SourceRoots.Add(new EPiServer.Core.Transfer.ExportSource(new PageReference(functionData.FunctionID), int.MaxValue));

                foreach (ContentAreaData contentAreaData in functionData.ContentAreas)
                {
                    ExportContenArea(ref exporter, contentAreaData);
                }
            }
        }


        /// <summary>
        /// Export global functions and templates
        /// </summary>
        public void DoExport()
        {
            // The exporter writes into a new temp file that stays open exclusively until the
            // stream is closed after Export.
            string exportedFile = Path.GetTempFileName();
            _exporter.Stream = new FileStream(exportedFile, FileMode.Create, FileAccess.ReadWrite,
                        FileShare.None);

            //Get global function data
            foreach (ListItem fun in this.globalFunctionList.Items)
            {
                if (fun.Selected)
                {
                    //export function and all content areas including content function created by user

                    PageReference funPageReference = PageReference.Parse(fun.Value);
                    PageData globalFunction = DataFactory.Instance.GetPage(funPageReference);
                    // A selected global function page needs an ExtensionContentFunctionProperty
                    // whose text deserializes to FunctionPropertyStruct; its content areas name
                    // the functions to export.
                    FunctionPropertyStruct functionProperty = Serializer.Deserialize<FunctionPropertyStruct>(globalFunction.Property["ExtensionContentFunctionProperty"].Value.ToString());

                    // Content areas are added first with full depth; the function page itself is
                    // then added with depth 0, which exports only that page.
                    foreach (ContentAreaData contentAreaData in functionProperty.FunctionData.ContentAreas)
                    {
                        ExportContenArea(ref _exporter, contentAreaData);
                    }

                    //export function node
                    _exporter.SourceRoots.Add(new EPiServer.Core.Transfer.ExportSource(funPageReference, 0));
                }
            }

            //Get template data
            foreach (ListItem item in this.templateList.Items)
            {
                if (item.Selected)
                {
                    //export template and all sub node include all content for the sub node
                    PageReference templatePageReference = PageReference.Parse(item.Value);
                    // Templates are added with int.MaxValue depth, so every page below a template
                    // is exported too.
                    _exporter.SourceRoots.Add(new EPiServer.Core.Transfer.ExportSource(templatePageReference, int.MaxValue));
                }
            }

            // The exporter and its stream are closed here so the temp file holds the complete
            // package before DownloadExportedFile streams it.
            _exporter.Export();
            _exporter.Close();

            _exporter.Stream.Close();

            DownloadExportedFile("extension" + DataExporter.PackageExtension, exportedFile);

        }


        protected void ExportGlobalFunctionsAndTemplatesButton_Click(object sender, EventArgs e)
        {
            this.DoExport();
        }

        #region output
        /// <summary>
        /// Text is HTML-encoded before it goes inside the div, so log messages show as plain text.
        /// </summary>
        private void Write(string s)
        {
            Literal literal = new Literal();
            literal.Text = "<div>";
            literal.Text += s.ToHtmlEncoded();
            literal.Text += "</div>";
            this.output.Controls.Add(literal);
        }
        #endregion
        #region TranslateText
        private string TranslateText(string key)
        {
            return Galvinia.Extension.UI.Globalization.TranslateText(TranslateTextPrefix + key);
        }
        #endregion

    }
}
