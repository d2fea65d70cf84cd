// Stand-in for the stored procedures of the CMS's database that the project calls through
// DataAccessBase: here the CMS's database is the stand-in's store, so a command runs its procedure
// on the store. The one procedure called is the add-on's composerCompleteImport.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using EPiServer.Core;

namespace EPiServer.DataAccess
{
    /// <summary>A stored procedure call on the store: ExecuteScalar runs it and answers its result.</summary>
    internal sealed class StoreCommand : IDbCommand
    {
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public IDataParameterCollection Parameters { get { throw new NotSupportedException(); } }

        public object ExecuteScalar()
        {
            if (CommandText != "composerCompleteImport")
            {
                throw new NotSupportedException("The store has no stored procedure " + CommandText + ".");
            }
            lock (Store.Instance)
            {
                return CompleteImport(Store.Instance);
            }
        }

        /// <summary>The properties in which the add-on keeps its block structures, linking pages by guid and ids.</summary>
        private static readonly string[] StructureProperties = { "ExtensionPageProperty", "ExtensionContentFunctionProperty", "ContainerPageProperty" };

        /// <summary>
        /// composerCompleteImport: an import leaves the block structures of the pages it brings naming their
        /// pages by guid only (pid="0"). Each such link gets the ids of the page that has its guid: the version
        /// that holds the structure when it names its own page, else that page's published (or newest) version;
        /// a shadowguid gives the shadow page's id (sid). Answers the number of pages completed.
        /// </summary>
        private static int CompleteImport(Store store)
        {
            var byGuid = new Dictionary<Guid, PageNode>();
            foreach (PageNode node in store.Pages.Values.Where(n => n.Versions.Count > 0))
            {
                byGuid[node.Versions[0].PageGuid] = node;
            }
            int completed = 0;
            foreach (PageNode node in store.Pages.Values)
            {
                bool changed = false;
                foreach (PageData version in node.Versions)
                {
                    foreach (PropertyData property in StructureProperties.Select(name => version.Property[name]).Where(p => p != null && p.Value is string && ((string)p.Value).Contains("pid=\"0\"")))
                    {
                        XDocument structure = XDocument.Parse((string)property.Value);
                        bool linked = false;
                        foreach (XElement link in structure.Descendants().Where(e => (string)e.Attribute("pid") == "0" && e.Attribute("guid") != null && e.Attribute("wid") != null))
                        {
                            PageNode page, shadow;
                            if (!byGuid.TryGetValue((Guid)link.Attribute("guid"), out page))
                            {
                                continue;
                            }
                            PageData target = page == node ? version : store.FindVersion(new PageReference(page.ID), version.LanguageBranch);
                            link.SetAttributeValue("pid", page.ID);
                            link.SetAttributeValue("wid", target == null ? 0 : target.PageLink.WorkID);
                            if ((string)link.Attribute("sid") == "0" && link.Attribute("shadowguid") != null && byGuid.TryGetValue((Guid)link.Attribute("shadowguid"), out shadow))
                            {
                                link.SetAttributeValue("sid", shadow.ID);
                            }
                            linked = true;
                        }
                        if (linked)
                        {
                            property.Value = structure.Declaration + Environment.NewLine + structure;
                            changed = true;
                        }
                    }
                }
                completed += changed ? 1 : 0;
            }
            store.Save();
            return completed;
        }

        public void Cancel() { }
        public IDbDataParameter CreateParameter() { throw new NotSupportedException(); }
        public int ExecuteNonQuery() { throw new NotSupportedException(); }
        public IDataReader ExecuteReader() { throw new NotSupportedException(); }
        public IDataReader ExecuteReader(CommandBehavior behavior) { throw new NotSupportedException(); }
        public void Prepare() { }
        public void Dispose() { }
    }
}
