namespace Galvinia.Extension.UI.Edit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI.WebControls;
    using EPiServer;
    using log4net;
    using EPiServer.Configuration;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.Web;
    using Galvinia.Extension.Common;
    using static Galvinia.Extension.Common.GlobalSettings;
    using Galvinia.Extension.Core;
    using Galvinia.Extension.Controllers;

    /// <summary>
    /// Edit page that shows tree of pages where a Extension Page with cf is choosen and tree of all Content functions in chosen Extension Page
    /// </summary>
    public partial class FunctionPicker : EditPageBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FunctionPicker));
        private int[] ignoreList;
        private List<int> expandedPages;

        /// <summary>
        /// Gets or sets selected Page Id in ViewState
        /// </summary>
        private int selectedNode
        {
            get
            {
                // ViewState keeps the selection across postbacks; 0 means nothing selected.
                return (int)(ViewState["selectedNode"] ?? 0);
            }

            set
            {
                ViewState["selectedNode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets selected function Id in ViewState
        /// </summary>
        private int selectedFunction
        {
            get
            {
                return (int)(ViewState["selectedFunction"] ?? 0);
            }

            set
            {
                ViewState["selectedFunction"] = value;
            }
        }

        /// <summary>
        /// Resolves function id to name for use in javascript
        /// </summary>
        /// <param name="functionId">Function id</param>
        /// <returns>Name of function</returns>
        private string ResolveFunctionName(int functionId)
        {
            // 0 stands for the first function choice and has no name.
            if (functionId == 0)
            {
                return string.Empty;
            }

            string s = string.Empty;

            try
            {
                EPiServer.Core.PageData data = DataFactory.Instance.GetPage(new PageReference(functionId));
                s = ContentFunctionType.Load(data.PageTypeID).Name;
            }
            catch (EPiServerException ex)
            {
                log.Error("Failed to load episerverpage(X3-function) in functionpicker.aspx", ex);
                s = "Error reading page";
            }

            return s;
        }

        /// <summary>
        /// Setup pages that can't be chosen in tree
        /// </summary>
        private void SetupIgnoreList()
        {
            // global extension page
            // wastebasket
            ignoreList = new int[] { ConfigurationSettings.ExtensionDataPageLink.ID, PageReference.WasteBasket.ID };
        }

        /// <summary>
        /// Gets id of current function
        /// </summary>
        private int CurrentFunctionId
        {
            get
            {
                if (!string.IsNullOrEmpty(Request.QueryString["currentfunctionid"]))
                {
                    // A non-numeric value throws a FormatException here, unlike the TryParse used
                    // for the function parameter.
                    return Convert.ToInt32(Request.QueryString["currentfunctionid"]);
                }

                return 0;
            }
        }

        /// <summary>
        /// Setup managment of latest choosen node and function - for use in javascript and treeview
        /// </summary>
        private void SetupSelectionManagement()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["page"]))
            {
                selectedNode = Convert.ToInt32(Request.QueryString["page"]);

                // load path of pages
                expandedPages = new List<int>();

                // load pages recursive
                PageReference pr = new PageReference(selectedNode);

                // Walks up from the selected page, collecting its ancestors so the tree opens
                // along that path; the root page is excluded.
                while (pr != null)
                {
                    expandedPages.Add(pr.ID);
                    try
                    {
                        pr = DataFactory.Instance.GetPage(pr).ParentLink;
                        if (pr.ID == EPiServer.Configuration.Settings.Instance.PageRootId)
                        {
                            pr = null;
                        }
                    }
                    catch (AccessDeniedException ex)
                    {
                        if (log.IsWarnEnabled)
                        {
                            log.Warn("Acces denied to page: " + pr, ex);
                        }

                        // An inaccessible or missing ancestor stops the walk, so the path is
                        // expanded only up to that point.
                        pr = null;
                    }
                    catch (global::EPiServer.Core.PageNotFoundException ex)
                    {
                        if (log.IsWarnEnabled)
                        {
                            log.Warn("Page not found: " + pr, ex);
                        }

                        pr = null;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Request.QueryString["function"]))
            {
                string funcValue = Request.QueryString["function"];
                int func = 0;
                // A non-numeric function value selects 0, the first function choice.
                int.TryParse(funcValue, out func);

                selectedFunction = func;
            }
        }

        /// <summary>
        /// Initialize the tree of extension pages
        /// </summary>
        private void InitPageTree()
        {
            // Start with Root page
            AppendPageNodesToTree(pageTree.Nodes, new PageReference(EPiServer.Configuration.Settings.Instance.PageRootId));
            pageTree.DataBind();
        }

        /// <summary>
        /// Appends children of root page to the tree as nodes.
        /// </summary>
        /// <param name="collection">Collection of nodes in tree</param>
        /// <param name="rootPage">Children of wich EPiServer page to append to <paramref name="collection"/>, expects EPiServer object</param>
        private void AppendPageNodesToTree(TreeNodeCollection collection, PageReference rootPage)
        {
            var childrenOfRoot = DataFactory.Instance.GetChildren(rootPage);

            foreach (EPiServer.Core.PageData co in childrenOfRoot)
            {
                if (!ignoreList.Contains(co.PageLink.ID))
                {
                    var newNode = new TreeNode(co.PageName, co.PageLink.ID.ToString());
                    // Children are loaded on demand only for pages that have any, so leaf nodes
                    // show no expander.
                    newNode.PopulateOnDemand = DataFactory.Instance.GetChildren(co.PageLink).Count > 0;
                    newNode.SelectAction = TreeNodeSelectAction.Expand;

                    // Select node switch
                    newNode.Selected = co.PageLink.ID == selectedNode;

                    // Every node can expand, but only Extension pages can also be selected.
                    if (PageTypeManager.IsExtensionPageType(co.PageTypeID))
                    {                        
                        // Only Extension pages allow to be selected
                        newNode.SelectAction = TreeNodeSelectAction.SelectExpand;
                    }

                    if (expandedPages != null)
                    {
                        // Expand path of pages
                        newNode.Expanded = expandedPages.Contains(co.PageLink.ID);
                    }

                    collection.Add(newNode);
                }
            }
        }

        /// <summary>
        /// Appends Content areas to function tree
        /// </summary>
        /// <param name="collection">Collection in tree</param>
        /// <param name="areas">List of Content Areas</param>
        /// <returns>True or false if any child is selected</returns>
        private bool AppendAreaNodesToTree(TreeNodeCollection collection, List<ContentAreaData> areas)
        {
            bool containsSelected = false;
            foreach (ContentAreaData child in areas)
            {
                var newNode = new TreeNode(child.ID, child.ID);
                newNode.SelectAction = TreeNodeSelectAction.None;
                newNode.Expanded = false;

                if (child.FunctionCount > 0)
                {
                    newNode.Expanded = AppendFunctionNodesToTree(newNode.ChildNodes, child.ContentFunctions);
                }

                // An area node is expanded only when something inside it is selected, and that
                // state is passed up so its parents expand too.
                containsSelected = containsSelected || newNode.Expanded.Value;
                collection.Add(newNode);
            }

            return containsSelected;
        }

        /// <summary>
        /// Adds content function to inspect as nodes in tree view
        /// </summary>
        /// <param name="collection">Collection in tree</param>
        /// <param name="functions">List of Content functions</param>
        /// <returns>True or false if any child is selected</returns>
        private bool AppendFunctionNodesToTree(TreeNodeCollection collection, List<ContentFunctionData> functions)
        {
            bool containsSelected = false;
            foreach (ContentFunctionData child in functions)
            {
                if (child.Load())
                {
                    // Skip current function
                    if (CurrentFunctionId <= 0 || child.FunctionPageLink.ID != CurrentFunctionId)
                    {
                        ContentFunctionType currentFunctionType = ContentFunctionType.Load(child.FunctionTypeID);
                        // The node value is the content function link ID, which is what
                        // FunctionTree_SelectedNodeChanged stores, while Selected is compared
                        // against FunctionID.
                        TreeNode newNode = new TreeNode(currentFunctionType.Name.TrimPrefix(), child.ContentFunctionLink.ID.ToString())
                        {
                            SelectAction = TreeNodeSelectAction.Select,
                            Selected = selectedFunction == child.FunctionID,
                            Expanded = false
                        };

                        containsSelected = containsSelected || newNode.Selected;

                        // If any content areas (remember first page has content areas)
                        if (child.AreaCount > 0)
                        {
                            newNode.Expanded = AppendAreaNodesToTree(newNode.ChildNodes, child.ContentAreas);
                        }

                        // A node without child areas keeps Expanded false.
                        if (newNode.Expanded.HasValue)
                        {
                            containsSelected = containsSelected || newNode.Expanded.Value;
                        }

                        collection.Add(newNode);
                    }
                }
            }

            return containsSelected;
        }

        /// <summary>
        /// Recreates function tree of selected extension page
        /// </summary>
        /// <param name="pr">Page reference</param>
        private void RepopulateFunctionTree(PageReference pr)
        {
            functionTree.Nodes.Clear();
            PageData selectedPage = null;
            try
            {
                selectedPage = DataFactory.Instance.GetPage(pr);
            }
            catch (AccessDeniedException ex)
            {
                if (log.IsWarnEnabled)
                {
                    log.Warn("Acces denied to page: " + pr, ex);
                }
            }
            catch (global::EPiServer.Core.PageNotFoundException ex)
            {
                if (log.IsWarnEnabled)
                {
                    log.Warn("Page not found: " + pr, ex);
                }
            }

            if (selectedPage != null && PageTypeManager.IsExtensionPageType(selectedPage.PageTypeID))
            {
                // Add first function choice
                TreeNode firstChoiceNode = new TreeNode(Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/SelectFirstFunction"), "0");
                firstChoiceNode.SelectAction = TreeNodeSelectAction.Select;
                firstChoiceNode.Selected = selectedFunction == 0;

                functionTree.Nodes.Add(firstChoiceNode);

                // Load extension page
                var extData = ExtensionPageData.Load(selectedPage.PageLink);
                if (extData != null && extData.ContentAreas != null)
                {
                    AppendAreaNodesToTree(functionTree.Nodes, extData.ContentAreas);
                }
            }

            functionTree.DataBind();
            // ExpandAll runs after binding, so every node ends up expanded whatever the flags
            // computed above.
            functionTree.ExpandAll();
        }

        /// <summary>
        /// Handles the load event of the page
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Title = Globalization.TranslateText("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Title");

            // Trees are built only on first load; after that their state comes back from view
            // state and the event handlers rebuild what changes.
            if (!IsPostBack)
            {
                // Setup selected page and function
                SetupSelectionManagement();

                // Populate tree with all pages in episerver
                InitPageTree();

                // Populate second tree
                if (this.selectedNode != 0)
                {
                    RepopulateFunctionTree(new PageReference(this.selectedNode));
                }
            }
        }

        /// <summary>
        /// Handles the init event of the page
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            SetupIgnoreList();

            // Register event handlers
            this.pageTree.SelectedNodeChanged += this.PageTree_SelectedNodeChanged;
            this.pageTree.TreeNodePopulate += this.PageTree_TreeNodePopulate;
            this.functionTree.SelectedNodeChanged += this.FunctionTree_SelectedNodeChanged;
            this.PreRender += this.FunctionPicker_PreRender;
        }

        /// <summary>
        /// Handles the prerender event
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        private void FunctionPicker_PreRender(object sender, EventArgs e)
        {
            // Generate javascript for button and selected functions

            string pageName = string.Empty;
            bool isExtensionPageSelected = false;
            if (this.selectedNode > 0)
            {
                try
                {
                    EPiServer.Core.PageData data = DataFactory.Instance.GetPage(new PageReference(selectedNode));
                    pageName = data.PageName;
                    isExtensionPageSelected = PageTypeManager.IsExtensionPageType(data.PageTypeID);
                }
                catch (EPiServerException ex)
                {
                    log.Error("Failed to load episerverpage in functionpicker.aspx", ex);
                    pageName = "Error reading page";
                }
            }

            string functionName = this.ResolveFunctionName(this.selectedFunction);

            Page.ClientScript.RegisterClientScriptBlock(
                typeof(FunctionPicker),
                "selectedPage",
                "var selectedPage = " + selectedNode + ";var selectedPageName = '" + System.Web.HttpUtility.JavaScriptStringEncode(pageName) + "'; var isExtensionPageSelected = " + (isExtensionPageSelected ? "true" : "false") + ";",
                true);

            Page.ClientScript.RegisterClientScriptBlock(
                    typeof(FunctionPicker),
                    "selectedFunction",
                    "var selectedFunction = " + this.selectedFunction + ";var selectedFunctionName = '" + System.Web.HttpUtility.JavaScriptStringEncode(functionName) + "'",
                    true);

            if (this.selectedNode > 0)
            {
                // The select button is enabled once any page is selected, even one that is not an
                // Extension page; the script also gets isExtensionPageSelected.
                Page.ClientScript.RegisterStartupScript(
                    typeof(FunctionPicker),
                    "buttonEnabler",
                    "enableSelectButton();",
                    true);
            }
        }

        /// <summary>
        /// Handles the function tree select event
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        private void FunctionTree_SelectedNodeChanged(object sender, EventArgs e)
        {
            this.selectedFunction = int.Parse(this.functionTree.SelectedNode.Value);
        }

        /// <summary>
        /// Handles the populate node event of the page tree
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        private void PageTree_TreeNodePopulate(object sender, TreeNodeEventArgs e)
        {
            PageReference parent = EPiServer.Core.PageReference.Parse(e.Node.Value);

            this.AppendPageNodesToTree(e.Node.ChildNodes, parent);
            this.pageTree.DataBind();
        }

        /// <summary>
        /// Handles the select node event of the page tree
        /// </summary>
        /// <param name="sender">Current instance</param>
        /// <param name="e">Event arguments</param>
        private void PageTree_SelectedNodeChanged(object sender, EventArgs e)
        {
            EPiServer.Core.PageReference pr = PageReference.Parse(pageTree.SelectedNode.Value);

            // Clear function if page selection have changed
            if (this.selectedNode != pr.ID)
            {
                this.selectedFunction = 0;
            }

            this.selectedNode = pr.ID;

            this.RepopulateFunctionTree(pr);
        }
    }
}
