// Stand-in for the CMS admin UI's export, import, mirroring and scheduled jobs pages (under
// Settings.UIUrl + "admin/", registered in web.config): plain forms, for administrators only.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using EPiServer.Enterprise;
using EPiServer.Enterprise.Mirroring;
using EPiServer.PlugIn;
using EPiServer.Security;

namespace EPiServer.UI.Admin
{
    /// <summary>An admin page: a form that its page writes, or the package file that it sends.</summary>
    public abstract class AdminPage : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            if (!PrincipalInfo.HasAdminAccess)
            {
                if (!context.Request.IsAuthenticated)
                {
                    FormsAuthentication.RedirectToLoginPage();
                    return;
                }
                throw new HttpException(403, "The admin pages are for administrators.");
            }
            string body = Process(context.Request, context.Response);
            if (body != null)
            {
                context.Response.ContentType = "text/html";
                context.Response.Write("<html><body><form method=\"post\" enctype=\"multipart/form-data\">" + body + "</form></body></html>");
            }
        }

        /// <summary>The page's form with its message; null when the page sent a file instead.</summary>
        protected abstract string Process(HttpRequest request, HttpResponse response);

        /// <summary>The page named in the form's field (the start page when none is).</summary>
        protected static PageReference PageField(HttpRequest request, string name)
        {
            int id;
            return int.TryParse(request.Form[name], out id) ? new PageReference(id) : PageReference.StartPage;
        }

        protected static string Field(string caption, string name, string type)
        {
            return "<p><label>" + caption + " <input name=\"" + name + "\" type=\"" + type + "\" /></label></p>";
        }

        protected static void Send(HttpResponse response, string name, Action<Stream> write)
        {
            using (var package = new MemoryStream())
            {
                write(package);
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", "attachment; filename=" + name + DataExporter.PackageExtension);
                response.BinaryWrite(package.ToArray());
            }
        }

        /// <summary>The form that uploads a package to import under a page, after what came of the import when it was posted.</summary>
        protected static string ImportForm(HttpRequest request, DataImporter importer, string caption)
        {
            return (request.Form["import"] != null ? Import(request, importer) : "")
                + Field(caption, "package", "file") + Field("Under page id", "destination", "text") + "<input type=\"submit\" name=\"import\" value=\"Import\" />";
        }

        /// <summary>Imports the uploaded package under the page the form names and tells what came of it.</summary>
        private static string Import(HttpRequest request, DataImporter importer)
        {
            HttpPostedFile file = request.Files["package"];
            if (file == null || file.ContentLength == 0)
            {
                return "<p>Choose a package file.</p>";
            }
            importer.DestinationRoot = PageField(request, "destination");
            try
            {
                importer.Import(file.InputStream);
            }
            catch (InvalidOperationException e)
            {
                return "<p>" + HttpUtility.HtmlEncode(file.FileName) + " is not an export package: " + HttpUtility.HtmlEncode(e.Message) + "</p>";
            }
            return "<p>Imported:</p><ul>" + string.Concat(importer.SourceRoots.Select(DataFactory.Instance.GetPage).Select(p => "<li><a href=\"" + p.LinkURL + "\">" + HttpUtility.HtmlEncode(p.PageName) + "</a></li>")) + "</ul>"
                + string.Concat(importer.Log.Warnings.Select(w => "<p>Warning: " + HttpUtility.HtmlEncode(w) + "</p>"));
        }
    }

    /// <summary>Export: a page with its sub-pages to a package file that the browser downloads.</summary>
    public class ExportData : AdminPage
    {
        protected override string Process(HttpRequest request, HttpResponse response)
        {
            if (request.Form["export"] != null)
            {
                var exporter = new DataExporter();
                exporter.SourceRoots.Add(new ExportSource(PageField(request, "page"), int.MaxValue));
                Send(response, "export", exporter.Export);
                return null;
            }
            return "<h1>Export</h1>" + Field("Page id", "page", "text") + "<input type=\"submit\" name=\"export\" value=\"Export\" />";
        }
    }

    /// <summary>Import: an uploaded package is imported under the chosen page.</summary>
    public class ImportData : AdminPage
    {
        protected override string Process(HttpRequest request, HttpResponse response)
        {
            return "<h1>Import</h1>" + ImportForm(request, new DataImporter(), "Package");
        }
    }

    /// <summary>Mirroring: a job of a page's tree writes its package; a second site imports it as a mirroring import (pages keep their guids).</summary>
    public class MirroringData : AdminPage
    {
        protected override string Process(HttpRequest request, HttpResponse response)
        {
            if (request.Form["mirror"] != null)
            {
                var info = new MirroringInfo();
                info.Destinations.Add(new DestinationInfo { Id = Guid.NewGuid(), Type = "PageMirroring" });
                Send(response, "mirroring", package => MirroringManager.Mirror(info, PageField(request, "page"), package));
                return null;
            }
            return "<h1>Mirroring</h1>" + Field("Page id", "page", "text") + "<input type=\"submit\" name=\"mirror\" value=\"Run job\" />"
                + ImportForm(request, new MirroringDataImporter(), "Mirroring package");
        }
    }

    /// <summary>Scheduled jobs: the site's scheduled plug-ins; Start runs one and shows the message it returns.</summary>
    public class ScheduledJobs : AdminPage
    {
        protected override string Process(HttpRequest request, HttpResponse response)
        {
            PlugInDescriptor[] jobs = PlugInLocator.FindPlugInTypes(typeof(ScheduledPlugInAttribute));
            PlugInDescriptor started = jobs.FirstOrDefault(j => j.TypeName == request.Form["job"]);
            string message = started == null ? "" : "<p>" + HttpUtility.HtmlEncode(started.TypeName + ": " + started.PlugInType.GetMethod("Execute", BindingFlags.Public | BindingFlags.Static).Invoke(null, null)) + "</p>";
            return "<h1>Scheduled jobs</h1>" + message + "<table>" + string.Concat(jobs.Select(j => "<tr><td>" + HttpUtility.HtmlEncode(j.GetAttribute(typeof(ScheduledPlugInAttribute)).DisplayName) + "</td><td>"
                + HttpUtility.HtmlEncode(j.GetAttribute(typeof(ScheduledPlugInAttribute)).Description) + "</td><td><button type=\"submit\" name=\"job\" value=\"" + j.TypeName + "\">Start</button></td></tr>")) + "</table>";
        }
    }
}
