// Stand-in for the CMS's file system (EPiServer.Web.Hosting): the site's own folders seen through
// ASP.NET's virtual path provider, with a summary (author, title, ...) per file kept in the CMS
// store; the folder tree data source and thumbnail image of the file manager; the file manager's
// command event (EPiServer.Demo.FileManager).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace EPiServer.Web.Hosting
{
    /// <summary>What is said about a file besides its content.</summary>
    public class UnifiedSummary
    {
        public string Author { get; set; }
        public string Comments { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
    }

    public class FileSummaryRecord
    {
        public string VirtualPath;
        public UnifiedSummary Summary;
    }

    /// <summary>A file of the site, by its virtual path ("/Global/a.png").</summary>
    public class UnifiedFile : VirtualFile
    {
        private UnifiedSummary _summary;

        public UnifiedFile(string virtualPath) : base(virtualPath) { }

        public string PhysicalPath { get { return HostingEnvironment.MapPath(VirtualPath); } }
        public override string Name { get { return Path.GetFileName(PhysicalPath); } }
        public string Extension { get { return Path.GetExtension(PhysicalPath); } }
        public DateTime Changed { get { return File.GetLastWriteTime(PhysicalPath); } }

        /// <summary>The file's summary as last saved with FileSystemUtility.UpdateFileSummary.</summary>
        public UnifiedSummary Summary
        {
            get
            {
                if (_summary == null)
                {
                    lock (Store.Instance)
                    {
                        var record = Store.Instance.Data.FileSummaries.FirstOrDefault(r => r.VirtualPath == VirtualPath);
                        _summary = record == null ? new UnifiedSummary() : record.Summary;
                    }
                }
                return _summary;
            }
        }

        public override Stream Open() { return File.OpenRead(PhysicalPath); }

        public void Delete()
        {
            File.Delete(PhysicalPath);
            FileSystemUtility.ForgetSummaries(VirtualPath);
        }
    }

    /// <summary>A folder of the site, by its virtual path ending in "/".</summary>
    public class UnifiedDirectory : VirtualDirectory
    {
        public UnifiedDirectory(string virtualPath) : base(VirtualPathUtility.AppendTrailingSlash(virtualPath)) { }

        public string PhysicalPath { get { return HostingEnvironment.MapPath(VirtualPath); } }
        public override string Name { get { return new DirectoryInfo(PhysicalPath).Name; } }

        public UnifiedFile[] GetFiles()
        {
            return Directory.GetFiles(PhysicalPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => new UnifiedFile(VirtualPath + Path.GetFileName(f))).ToArray();
        }

        public UnifiedDirectory[] GetDirectories()
        {
            return Directory.GetDirectories(PhysicalPath).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new UnifiedDirectory(VirtualPath + Path.GetFileName(d))).ToArray();
        }

        public override IEnumerable Files { get { return GetFiles(); } }
        public override IEnumerable Directories { get { return GetDirectories(); } }
        public override IEnumerable Children { get { return GetDirectories().Cast<VirtualFileBase>().Concat(GetFiles()).ToList(); } }

        /// <summary>The folder of that name in this one, made when it does not exist.</summary>
        public UnifiedDirectory CreateSubdirectory(string name)
        {
            Directory.CreateDirectory(Path.Combine(PhysicalPath, name));
            return new UnifiedDirectory(VirtualPath + name);
        }

        public void Delete()
        {
            Directory.Delete(PhysicalPath, true);
            FileSystemUtility.ForgetSummaries(VirtualPath);
        }
    }

    /// <summary>Gives a UnifiedDirectory for every existing folder of the site; files are served as before.</summary>
    public class VirtualPathUnifiedProvider : VirtualPathProvider
    {
        public override VirtualDirectory GetDirectory(string virtualDir)
        {
            string path = VirtualPathUtility.ToAbsolute(virtualDir);
            return Directory.Exists(HostingEnvironment.MapPath(path)) ? new UnifiedDirectory(path) : Previous.GetDirectory(virtualDir);
        }
    }

    public class VirtualFileBaseCollection : List<VirtualFileBase> { }

    public static class FileSystemUtility
    {
        /// <summary>The file of that name in the folder, or null.</summary>
        public static UnifiedFile GetFile(UnifiedDirectory directory, string name)
        {
            return directory.GetFiles().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes the content as a new file of the folder, the comment as its summary's comments.</summary>
        public static UnifiedFile CreateFile(UnifiedDirectory directory, string name, string comment, Stream content)
        {
            var file = new UnifiedFile(directory.VirtualPath + name);
            using (var target = File.Create(file.PhysicalPath))
            {
                content.CopyTo(target);
            }
            file.Summary.Comments = comment;
            UpdateFileSummary(file, null);
            return file;
        }

        /// <summary>Saves the summary (the file's own when null) as the file's.</summary>
        public static void UpdateFileSummary(UnifiedFile file, UnifiedSummary summary)
        {
            lock (Store.Instance)
            {
                var records = Store.Instance.Data.FileSummaries;
                records.RemoveAll(r => r.VirtualPath == file.VirtualPath);
                records.Add(new FileSummaryRecord { VirtualPath = file.VirtualPath, Summary = summary ?? file.Summary });
                Store.Instance.Save();
            }
        }

        public static void DeleteItems(VirtualFileBaseCollection items)
        {
            foreach (VirtualFileBase item in items)
            {
                if (item is UnifiedFile)
                {
                    ((UnifiedFile)item).Delete();
                }
                else if (item is UnifiedDirectory)
                {
                    ((UnifiedDirectory)item).Delete();
                }
            }
        }

        internal static void ForgetSummaries(string virtualPath)
        {
            lock (Store.Instance)
            {
                Store.Instance.Data.FileSummaries.RemoveAll(r => r.VirtualPath == virtualPath || r.VirtualPath.StartsWith(VirtualPathUtility.AppendTrailingSlash(virtualPath), StringComparison.Ordinal));
                Store.Instance.Save();
            }
        }
    }
}

namespace EPiServer.Web.WebControls
{
    using EPiServer.Web.Hosting;

    /// <summary>
    /// The folders (and files, unless HideFilesFromList) below Root (the site's root when empty) as
    /// a tree for a TreeView: a node's value is its name, its data path its virtual path. A Root
    /// that does not exist gives an empty tree.
    /// </summary>
    public class FileSystemDataSource : HierarchicalDataSourceControl
    {
        public string Root { get; set; }
        public bool HideFilesFromList { get; set; }
        public bool IncludeRoot { get; set; }

        protected override HierarchicalDataSourceView GetHierarchicalView(string viewPath)
        {
            return new View(this);
        }

        private sealed class View : HierarchicalDataSourceView
        {
            private readonly FileSystemDataSource _owner;

            public View(FileSystemDataSource owner) { _owner = owner; }

            public override IHierarchicalEnumerable Select()
            {
                var directory = new UnifiedDirectory(VirtualPathUtility.ToAbsolute(string.IsNullOrEmpty(_owner.Root) ? "~/" : _owner.Root));
                var root = new Node(directory, _owner.HideFilesFromList);
                return !Directory.Exists(directory.PhysicalPath) ? new Nodes() : _owner.IncludeRoot ? new Nodes { root } : (Nodes)root.GetChildren();
            }
        }

        private sealed class Nodes : List<Node>, IHierarchicalEnumerable
        {
            public IHierarchyData GetHierarchyData(object enumeratedItem) { return (Node)enumeratedItem; }
        }

        private sealed class Node : IHierarchyData, INavigateUIData
        {
            private readonly VirtualFileBase _item;
            private readonly bool _hideFiles;

            public Node(VirtualFileBase item, bool hideFiles) { _item = item; _hideFiles = hideFiles; }

            public bool HasChildren { get { return _item is UnifiedDirectory && ((IList)GetChildren()).Count > 0; } }
            public string Path { get { return _item.VirtualPath; } }
            public object Item { get { return _item; } }
            public string Type { get { return _item.IsDirectory ? "Directory" : "File"; } }
            public string Name { get { return _item.Name; } }
            public string Value { get { return _item.Name; } }
            public string NavigateUrl { get { return _item.VirtualPath; } }
            public string Description { get { return null; } }

            public IHierarchicalEnumerable GetChildren()
            {
                var nodes = new Nodes();
                var directory = _item as UnifiedDirectory;
                if (directory != null)
                {
                    nodes.AddRange(directory.GetDirectories().Select(d => new Node(d, _hideFiles)));
                    if (!_hideFiles)
                    {
                        nodes.AddRange(directory.GetFiles().Select(f => new Node(f, _hideFiles)));
                    }
                }
                return nodes;
            }

            public IHierarchyData GetParent() { return null; }

            public override string ToString() { return Name; }
        }
    }
}

namespace EPiServer.UI.Hosting
{
    /// <summary>A small picture of an image file: the image itself, scaled by the browser.</summary>
    public class HostingThumbnailImage : System.Web.UI.WebControls.Image { }
}

namespace EPiServer.Demo.FileManager
{
    /// <summary>A command of the file manager (such as "ChildCollectionChanged") on a file or folder.</summary>
    public class FileManagerCommandEventArgs : EventArgs
    {
        public FileManagerCommandEventArgs(string commandName, VirtualFileBase item)
        {
            CommandName = commandName;
            Item = item;
        }

        public string CommandName { get; private set; }
        public VirtualFileBase Item { get; private set; }
    }
}
