// Stand-in for the CMS's page store (EPiServer.DataFactory): pages with their versions and language
// branches, kept in memory and written to App_Data (see Store), with the events the project uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Filters;
using EPiServer.Security;

namespace EPiServer
{
    /// <summary>
    /// An in-memory page store behind a DataFactory-shaped API: every read and write locks the
    /// shared Store, reads hand out read-only copies, and loading, saving, publishing, deleting,
    /// moving and copying raise the matching page events around the work done on the Store.
    /// </summary>
    public delegate void PageEventHandler(object sender, PageEventArgs e);
    public delegate void ChildrenEventHandler(object sender, ChildrenEventArgs e);

    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(PageReference pageLink, PageData page)
        {
            PageLink = pageLink;
            Page = page;
        }

        public PageReference PageLink { get; set; }
        public PageData Page { get; set; }
        public PageReference TargetLink { get; set; }
        public PageReference ParentLink { get; set; }
        public bool CancelAction { get; set; }
        public string CancelReason { get; set; }
    }

    /// <summary>The arguments of the save events: the page and the action it is saved with.</summary>
    public class SavePageEventArgs : PageEventArgs
    {
        public SavePageEventArgs(PageReference pageLink, PageData page, SaveAction action) : base(pageLink, page)
        {
            Action = action;
        }

        public SaveAction Action { get; private set; }

        /// <summary>The action without its flags (ForceNewVersion, ForceCurrentVersion, SkipValidation).</summary>
        public SaveAction MaskedAction { get { return Action & (SaveAction)0x7F; } }
    }

    /// <summary>The arguments of the create events for a page made by copying another.</summary>
    public class CopyPageEventArgs : PageEventArgs
    {
        public CopyPageEventArgs(PageReference pageLink, PageData page, PageReference sourcePageLink) : base(pageLink, page)
        {
            SourcePageLink = sourcePageLink;
        }

        public PageReference SourcePageLink { get; private set; }
    }

    public class ChildrenEventArgs : EventArgs
    {
        public ChildrenEventArgs(PageReference pageLink, PageDataCollection children)
        {
            PageLink = pageLink;
            Children = children;
        }

        public PageReference PageLink { get; private set; }
        public PageDataCollection Children { get; set; }
    }

    /// <summary>
    /// Reads and writes pages. Pages handed out are read-only copies; CreateWritableClone gives one
    /// that can be changed and saved. A page reference without a WorkID stands for the published
    /// version (or, before the first publish, the newest) in the requested or preferred language.
    /// </summary>
    public class DataFactory : IPageSource
    {
        private static readonly DataFactory _instance = new DataFactory();

        public static DataFactory Instance { get { return _instance; } }

        public event PageEventHandler LoadingPage;
        public event PageEventHandler LoadedPage;
        public event ChildrenEventHandler FinishedLoadingChildren;
        public event PageEventHandler CreatingPage;
        public event PageEventHandler CreatedPage;
        public event PageEventHandler SavingPage;
        public event PageEventHandler SavedPage;
        public event PageEventHandler PublishingPage;
        public event PageEventHandler PublishedPage;
        public event PageEventHandler DeletingPage;
        public event PageEventHandler DeletedPage;
        public event PageEventHandler MovingPage;
        public event PageEventHandler MovedPage;

        public PageData CurrentPage { get { return null; } }

        private static Store Store { get { return Store.Instance; } }

        public PageData GetPage(PageReference pageLink)
        {
            return GetPage(pageLink, null);
        }

        public PageData GetPage(PageReference pageLink, ILanguageSelector selector)
        {
            if (PageReference.IsNullOrEmpty(pageLink))
            {
                throw new PageNotFoundException(pageLink ?? PageReference.EmptyReference);
            }
            var args = new PageEventArgs(pageLink, null);
            Raise(LoadingPage, args);
            if (args.CancelAction && args.Page != null)
            {
                return args.Page;
            }
            PageData page;
            lock (Store)
            {
                PageData stored = Store.FindVersion(pageLink, selector == null ? null : selector.LanguageBranch);
                if (stored == null)
                {
                    throw new PageNotFoundException(pageLink);
                }
                page = Store.ReadOnlyCopy(stored);
            }
            args = new PageEventArgs(pageLink, page);
            Raise(LoadedPage, args);
            return args.Page;
        }

        public PageDataCollection GetChildren(PageReference pageLink)
        {
            return GetChildren(pageLink, null);
        }

        public PageDataCollection GetChildren(PageReference pageLink, ILanguageSelector selector)
        {
            var children = new PageDataCollection();
            lock (Store)
            {
                foreach (var node in Store.ChildNodes(pageLink.ID))
                {
                    PageData version = Store.FindVersion(new PageReference(node.ID), selector == null ? null : selector.LanguageBranch);
                    if (version != null)
                    {
                        children.Add(Store.ReadOnlyCopy(version));
                    }
                }
            }
            var args = new ChildrenEventArgs(pageLink, children);
            if (FinishedLoadingChildren != null)
            {
                FinishedLoadingChildren(this, args);
            }
            return args.Children;
        }

        /// <summary>The pages below the page whose categories (the PageCategory property: names or ids, comma-separated) include one of those given.</summary>
        public PageDataCollection GetPagesByCategories(IEnumerable<string> categories, PageReference pageLink)
        {
            var wanted = new HashSet<string>(categories, StringComparer.OrdinalIgnoreCase);
            var result = new PageDataCollection();
            foreach (PageReference link in GetDescendents(pageLink))
            {
                PageData page = GetPage(link);
                string pageCategories = page == null ? null : page["PageCategory"] as string;
                if (pageCategories != null && pageCategories.Split(',').Any(c => wanted.Contains(c.Trim())))
                {
                    result.Add(page);
                }
            }
            return result;
        }

        /// <summary>Removes one version of a page: the one with the reference's WorkID.</summary>
        public void DeleteVersion(PageReference versionLink)
        {
            lock (Store)
            {
                PageNode node = Store.Node(versionLink.ID);
                if (node == null || node.Versions.RemoveAll(v => v.PageLink.WorkID == versionLink.WorkID) == 0)
                {
                    throw new PageNotFoundException(versionLink);
                }
                Store.Save();
            }
        }

        /// <summary>Every page below the page, at any depth.</summary>
        public IList<PageReference> GetDescendents(PageReference pageLink)
        {
            lock (Store)
            {
                return Store.Descendants(pageLink.ID).Select(n => new PageReference(n.ID)).ToList();
            }
        }

        public PageDataCollection GetLanguageBranches(PageReference pageLink)
        {
            lock (Store)
            {
                var node = Store.Node(pageLink.ID);
                var pages = new PageDataCollection();
                if (node != null)
                {
                    foreach (string language in node.Versions.Select(v => v.LanguageBranch).Distinct())
                    {
                        pages.Add(Store.ReadOnlyCopy(Store.FindVersion(new PageReference(node.ID), language)));
                    }
                }
                return pages;
            }
        }

        public bool IsWastebasket(PageReference pageLink)
        {
            return pageLink != null && pageLink.ID == PageReference.WasteBasket.ID;
        }

        public PageData GetDefaultPageData(PageReference parentPageLink, int pageTypeID)
        {
            return GetDefaultPageData(parentPageLink, pageTypeID, null);
        }

        public PageData GetDefaultPageData(PageReference parentPageLink, string pageTypeName)
        {
            return GetDefaultPageData(parentPageLink, PageType.Load(pageTypeName).ID, null);
        }

        /// <summary>A new, unsaved page of the type under the parent, with the type's properties and their default values.</summary>
        public PageData GetDefaultPageData(PageReference parentPageLink, int pageTypeID, ILanguageSelector selector)
        {
            PageType pageType = PageType.Load(pageTypeID);
            if (pageType == null)
            {
                throw new EPiServerException("There is no page type with the id " + pageTypeID + ".");
            }
            var page = new PageData();
            Store.AddTypeProperties(page, pageType);
            page.ParentLink = parentPageLink;
            page.PageTypeID = pageTypeID;
            page.PageTypeName = pageType.Name;
            string language = selector == null || string.IsNullOrEmpty(selector.LanguageBranch) ? Store.MasterLanguage : selector.LanguageBranch;
            page.LanguageBranch = language;
            page.MasterLanguageBranch = Store.MasterLanguage;
            page.VisibleInMenu = true;
            page.StartPublish = DateTime.Now;
            page.Status = VersionStatus.NotCreated;
            lock (Store)
            {
                PageData parent = PageReference.IsNullOrEmpty(parentPageLink) ? null : Store.FindVersion(parentPageLink, null);
                if (parent != null)
                {
                    page.ACL = Store.Node(parentPageLink.ID).ACL.Copy();
                }
            }
            return page;
        }

        /// <summary>A new, unsaved language branch of the page, with the master language's values.</summary>
        public PageData CreateLanguageBranch(PageReference pageLink, ILanguageSelector selector)
        {
            PageData master = GetPage(new PageReference(pageLink.ID), new LanguageSelector(Store.MasterLanguage)).CreateWritableClone();
            master.PageLink = new PageReference(pageLink.ID);
            master.LanguageBranch = selector.LanguageBranch;
            master.Status = VersionStatus.NotCreated;
            return master;
        }

        public PageReference Save(PageData page, SaveAction action)
        {
            return Save(page, action, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Stores the page. A new page gets an ID; saving a published version, or with
        /// ForceNewVersion, makes a new version unless ForceCurrentVersion is given; Publish makes
        /// the version the published one of its language. Returns the saved version's reference.
        /// </summary>
        public PageReference Save(PageData page, SaveAction action, AccessLevel access)
        {
            return Save(page, action, access, null);
        }

        /// <summary>As Save; a page made by copying (copySource set) is announced with CopyPageEventArgs when created.</summary>
        private PageReference Save(PageData page, SaveAction action, AccessLevel access, PageReference copySource)
        {
            bool isNew = PageReference.IsNullOrEmpty(page.PageLink);
            bool publish = (action & (SaveAction)0x7F) == SaveAction.Publish;
            Func<PageReference, PageData, PageEventArgs> createArgs = (link, p) => copySource != null ? new CopyPageEventArgs(link, p, copySource) : (PageEventArgs)new SavePageEventArgs(link, p, action);
            if (isNew)
            {
                var creating = createArgs(page.PageLink, page);
                creating.ParentLink = page.ParentLink;
                Raise(CreatingPage, creating);
                if (creating.CancelAction)
                {
                    throw new EPiServerCancelException(creating.CancelReason ?? "Creating the page was cancelled.");
                }
            }
            var saving = new SavePageEventArgs(page.PageLink, page, action);
            Raise(SavingPage, saving);
            if (saving.CancelAction)
            {
                throw new EPiServerCancelException(saving.CancelReason ?? "Saving the page was cancelled.");
            }
            if (publish)
            {
                // This stub never reads CancelAction after a PublishingPage handler, so the
                // publish always goes ahead; EPiServer stops the publish when a handler cancels
                // it.
                Raise(PublishingPage, new SavePageEventArgs(page.PageLink, page, action));
            }
            PageData saved;
            lock (Store)
            {
                if (access != AccessLevel.NoAccess && !isNew && !Store.Node(page.PageLink.ID).ACL.QueryDistinctAccess(PrincipalInfo.CurrentPrincipal, access))
                {
                    throw new AccessDeniedException();
                }
                saved = Store.SaveVersion(Store.CopyAnew(page), action);
                Store.Save();
                saved = Store.ReadOnlyCopy(saved);
            }
            if (!page.IsReadOnly)
            {
                // The page handed in now stands for the version it was saved as.
                page.PageLink = saved.PageLink;
                page.ParentLink = saved.ParentLink;
                page.PageGuid = saved.PageGuid;
                page.Status = saved.Status;
            }
            if (isNew)
            {
                Raise(CreatedPage, createArgs(saved.PageLink, saved));
            }
            Raise(SavedPage, new SavePageEventArgs(saved.PageLink, saved, action));
            if (publish)
            {
                Raise(PublishedPage, new SavePageEventArgs(saved.PageLink, saved, action));
            }
            return saved.PageLink;
        }

        /// <summary>The versions of the page, in all languages.</summary>
        public PageVersionCollection ListVersions(PageReference pageLink) { return PageVersion.List(pageLink); }

        public void Delete(PageReference pageLink, bool forceDelete)
        {
            Delete(pageLink, forceDelete, AccessLevel.NoAccess);
        }

        /// <summary>Deletes the page with everything below it; deleting the wastebasket empties it.</summary>
        public void Delete(PageReference pageLink, bool forceDelete, AccessLevel access)
        {
            var args = new PageEventArgs(pageLink, null);
            Raise(DeletingPage, args);
            if (args.CancelAction)
            {
                return;
            }
            lock (Store)
            {
                if (IsWastebasket(pageLink))
                {
                    foreach (var child in Store.ChildNodes(pageLink.ID).ToList())
                    {
                        Store.Remove(child.ID);
                    }
                }
                else
                {
                    if (Store.Node(pageLink.ID) == null)
                    {
                        throw new PageNotFoundException(pageLink);
                    }
                    Store.Remove(pageLink.ID);
                }
                Store.Save();
            }
            Raise(DeletedPage, new PageEventArgs(pageLink, null));
        }

        public void Move(PageReference pageLink, PageReference destinationLink)
        {
            Move(pageLink, destinationLink, AccessLevel.NoAccess, AccessLevel.NoAccess);
        }

        public void Move(PageReference pageLink, PageReference destinationLink, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess)
        {
            var args = new PageEventArgs(pageLink, null) { TargetLink = destinationLink };
            // This stub never reads CancelAction from MovingPage handlers and ignores both access
            // levels; EPiServer stops the move when a handler cancels it, and it checks the
            // required access on the source and the destination.
            Raise(MovingPage, args);
            lock (Store)
            {
                var node = Store.Node(pageLink.ID);
                if (node == null)
                {
                    throw new PageNotFoundException(pageLink);
                }
                if (Store.Node(destinationLink.ID) == null)
                {
                    throw new PageNotFoundException(destinationLink);
                }
                node.ParentID = destinationLink.ID;
                foreach (var version in node.Versions)
                {
                    version.ParentLink = new PageReference(destinationLink.ID);
                }
                Store.Save();
            }
            Raise(MovedPage, args);
        }

        /// <summary>Copies the page and everything below it under the destination; returns the copy's reference.</summary>
        public PageReference Copy(PageReference pageLink, PageReference destinationLink, AccessLevel requiredSourceAccess, AccessLevel requiredDestinationAccess, bool publishOnDestination, bool allowThreading)
        {
            // This stub ignores requiredSourceAccess, requiredDestinationAccess and
            // allowThreading, so the copy always runs at once on the calling thread with no rights
            // check; EPiServer checks the given access levels for the current user.
            return CopyTree(pageLink, destinationLink, publishOnDestination);
        }

        public PageReference Copy(PageReference pageLink, PageReference destinationLink, bool publishOnDestination, bool allowThreading)
        {
            return CopyTree(pageLink, destinationLink, publishOnDestination);
        }

        private PageReference CopyTree(PageReference pageLink, PageReference destinationLink, bool publish)
        {
            PageReference copyLink = null;
            foreach (PageData language in GetLanguageBranches(new PageReference(pageLink.ID)).OrderBy(p => p.IsMasterLanguageBranch ? 0 : 1))
            {
                PageData copy = language.CreateWritableClone();
                copy.PageLink = copyLink == null ? PageReference.EmptyReference : new PageReference(copyLink.ID);
                copy.ParentLink = destinationLink;
                copy.PageGuid = copyLink == null ? Guid.Empty : copy.PageGuid;
                copy.Status = VersionStatus.NotCreated;
                PageReference saved = Save(copy, publish ? SaveAction.Publish : SaveAction.Save, AccessLevel.NoAccess, new PageReference(pageLink.ID));
                copyLink = copyLink ?? new PageReference(saved.ID);
            }
            foreach (var child in GetChildren(new PageReference(pageLink.ID)))
            {
                CopyTree(child.PageLink, copyLink, publish);
            }
            return copyLink;
        }

        public PageDataCollection FindPagesWithCriteria(PageReference pageLink, PropertyCriteriaCollection criterias)
        {
            return FindPagesWithCriteria(pageLink, criterias, null);
        }

        public PageDataCollection FindPagesWithCriteria(PageReference pageLink, PropertyCriteriaCollection criterias, string languageBranch)
        {
            return FindPagesWithCriteria(pageLink, criterias, languageBranch, null);
        }

        /// <summary>
        /// The pages below the page (in the language, or in every language) that meet every
        /// required criterion and, when there are optional ones, at least one of them.
        /// </summary>
        public PageDataCollection FindPagesWithCriteria(PageReference pageLink, PropertyCriteriaCollection criterias, string languageBranch, ILanguageSelector selector)
        {
            var result = new PageDataCollection();
            lock (Store)
            {
                foreach (var node in Store.Descendants(pageLink.ID))
                {
                    IEnumerable<string> languages = string.IsNullOrEmpty(languageBranch) ? node.Versions.Select(v => v.LanguageBranch).Distinct() : new[] { languageBranch };
                    foreach (string language in languages)
                    {
                        PageData version = Store.FindVersion(new PageReference(node.ID), language, false);
                        if (version != null && criterias.Matches(version))
                        {
                            result.Add(Store.ReadOnlyCopy(version));
                        }
                    }
                }
            }
            return result;
        }

        PageDataCollection IPageSource.GetChildren(PageReference pageLink) { return GetChildren(pageLink); }

        private void Raise(PageEventHandler handler, PageEventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    public class PropertyCriteria
    {
        public string Name { get; set; }
        public PropertyDataType Type { get; set; }
        public string Value { get; set; }
        public CompareCondition Condition { get; set; }
        public bool Required { get; set; }
        public bool IsNull { get; set; }

        /// <summary>Whether the page's property of that name meets the condition.</summary>
        public bool Matches(PageData page)
        {
            PropertyData property = page.Property[Name];
            if (IsNull)
            {
                return property == null || property.IsNull;
            }
            if (property == null || property.IsNull)
            {
                return false;
            }
            string text = property.ToString();
            switch (Condition)
            {
                case CompareCondition.NotEqual:
                    return !Equal(property, text);
                case CompareCondition.Contained:
                    return text.IndexOf(Value ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
                case CompareCondition.StartsWith:
                    return text.StartsWith(Value ?? "", StringComparison.OrdinalIgnoreCase);
                case CompareCondition.EndsWith:
                    return text.EndsWith(Value ?? "", StringComparison.OrdinalIgnoreCase);
                case CompareCondition.GreaterThan:
                    return Compare(property, text) > 0;
                case CompareCondition.LessThan:
                    return Compare(property, text) < 0;
                default:
                    return Equal(property, text);
            }
        }

        private bool Equal(PropertyData property, string text)
        {
            var reference = property.Value as PageReference;
            if (reference != null)
            {
                PageReference other;
                return PageReference.TryParse(Value, out other) && reference.CompareToIgnoreWorkID(other);
            }
            if (property.Value is bool)
            {
                return (bool)property.Value == string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(text, Value, StringComparison.OrdinalIgnoreCase);
        }

        private int Compare(PropertyData property, string text)
        {
            if (property.Value is int)
            {
                return ((int)property.Value).CompareTo(int.Parse(Value, CultureInfo.InvariantCulture));
            }
            if (property.Value is DateTime)
            {
                return ((DateTime)property.Value).CompareTo(DateTime.Parse(Value, CultureInfo.InvariantCulture));
            }
            return string.Compare(text, Value, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class PropertyCriteriaCollection : List<PropertyCriteria>
    {
        public bool Matches(PageData page)
        {
            var optional = this.Where(c => !c.Required).ToList();
            return this.Where(c => c.Required).All(c => c.Matches(page)) && (optional.Count == 0 || optional.Any(c => c.Matches(page)));
        }
    }
}
