/*
 * Moves function type and page type definitions in and out of the site as an XML file. On the
 * first request it fills two checklists from the function type and page type managers. Export
 * packs the checked ids into a DataPackage and sends it as a download. Import reads an uploaded
 * XML file into a DataPackage and imports each definition, writing its logs into a placeholder.
 * Status goes to the hosting page's system message container, read through a cast to
 * SystemPageBase.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EPiServer.UI;
using System.Text;
using System.IO;

namespace EPiServer.Composer.Install
{
    public class Install : System.Web.UI.UserControl
    {
        protected Label lblSubject;
        protected FileUpload file;
        protected EPiServer.UI.WebControls.ToolButton ImportButton;
        protected Label Label1;
        protected Literal Literal1;
        protected CheckBoxList functionList;
        protected CheckBoxList pageList;
        protected EPiServer.UI.WebControls.ToolButton ExportButton;
        protected Label Label2;
        protected PlaceHolder output;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lists are bound only on the first request, so the checked items survive the
            // postback that Export raises.
            if (!IsPostBack)
            {
                var functionTypes = Galvinia.Extension.Controllers.ContentFunctionTypeManager.List();
                functionList.DataSource = functionTypes;
                functionList.DataTextField = "Name";
                functionList.DataValueField = "FunctionTypeID";
                functionList.DataBind();

                var pageTypes = Galvinia.Extension.Controllers.PageTypeManager.List();
                pageList.DataSource = pageTypes;
                pageList.DataTextField = "Name";
                pageList.DataValueField = "ID";
                pageList.DataBind();

                this.DataBind();
            }
        }

        protected void Import_Click(object sender, EventArgs e)
        {
            if (file.HasFile==true)
            {
                try
                {
                    string filename = System.IO.Path.GetFileName(file.FileName);
                    // Only the content type reported with the upload is checked; anything else
                    // throws, and the catch below turns that into an error message.
                    if (file.PostedFile.ContentType != "text/xml") // Not XML File
                        throw new Exception("Invalid file content");

                    System.IO.Stream fs = file.PostedFile.InputStream;
                    // The buffer is sized from ContentLength and filled with a single Read call,
                    // then decoded as UTF-8.
                    byte[] buffer = new byte[file.PostedFile.ContentLength];

                    fs.Read(buffer, 0, buffer.Length);
                    string content = System.Text.Encoding.UTF8.GetString(buffer);

                    DataPackage package = DataPackage.Read(content);
                    Write(string.Format("Number of funnction type definitions: " + package.FunctionTypeDefinitions.Count));
                    int errorCount = 0;
                    // The log is written in finally, even if Import throws; an exception then goes
                    // to the outer catch and skips the remaining definitions.
                    foreach (var def in package.FunctionTypeDefinitions)
                    {
                        bool result = false;
                        try
                        {
                            result = def.Import();
                        }
                        finally
                        {
                            Write(def.Log);
                        }

                        // A false result counts as an error but does not stop the loop.
                        if (result)
                        {
                            Write("OK");
                        }
                        else
                        {
                            Write("Failed");
                            errorCount++;
                        }
                    }
                    Write(String.Format("Importing of function type done. Number of errors: {0}", errorCount));

                    Write(string.Format("Number of page type definitions: " + package.PageTypeDefinitions.Count));
                    // The error counter is reset, so the two reported totals are separate.
                    errorCount = 0;

                    foreach (var def in package.PageTypeDefinitions)
                    {
                        bool result = false;
                        try
                        {
                            result = def.Import();
                        }
                        finally
                        {
                            Write(def.Log);
                        }

                        if (result)
                        {
                            Write("OK");
                        }
                        else
                        {
                            Write("Failed");
                            errorCount++;
                        }
                    }
                    Write(String.Format("Importing of page type done. Number of errors: {0}", errorCount));

                    (this.Page as SystemPageBase).SystemMessageContainer.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Information;
                    (this.Page as SystemPageBase).SystemMessageContainer.Message = "Done";
                }
                catch (Exception ex)
                {
                    (this.Page as SystemPageBase).SystemMessageContainer.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Error;
                    (this.Page as SystemPageBase).SystemMessageContainer.Message = "Error: "+ex.Message;
                }
            }
            else
            {
                (this.Page as SystemPageBase).SystemMessageContainer.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Error;
                (this.Page as SystemPageBase).SystemMessageContainer.Message = "Error: File can not be empty";
            }
            
        }

        protected void Export_Click(object sender, EventArgs e)
        {
            // List values are the type ids bound in Page_Load, parsed back to ints.
            var selectedFunctionTypes = (from li in functionList.Items.Cast<ListItem>() where li.Selected select int.Parse(li.Value)).ToList();
            var selectedPageTypes = (from li in pageList.Items.Cast<ListItem>() where li.Selected select int.Parse(li.Value)).ToList();

            DataPackage package = new DataPackage();
            foreach (var selectedFunctionType in selectedFunctionTypes)
                package.AddFunctionTypeDefintion(selectedFunctionType);

            foreach (var selectedPageType in selectedPageTypes)
                package.AddPageTypeDefintion(selectedPageType);

            // Create returns the XML as a string, which is sent as UTF-8 bytes.
            string content=package.Create();

            byte[] bnr = System.Text.Encoding.UTF8.GetBytes(content);

            Response.ContentType = "text/xml";
            // The file is always offered as ComposerData.xml.
            Response.AppendHeader("Content-Disposition", "Attachment; Filename=" + "ComposerData.xml");
            Response.OutputStream.Write(bnr, 0, bnr.Length);
            // Flushing and closing the response ends the request, so nothing more of the page is
            // written after the file.
            Response.Flush();
            Response.Close();
        }

        void Write(string s)
        {
            // Each message becomes a literal wrapped in a div, so messages appear in the output
            // placeholder in the order they were written.
            var literal = new Literal();
            literal.Text = "<div>";
            literal.Text += s;
            literal.Text += "</div>";
            output.Controls.Add(literal);
        }
    }
}
