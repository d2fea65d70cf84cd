namespace Galvinia.Extension.UI.Edit.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using EPiServer.PlugIn;
    using EPiServer.DataAbstraction;
    using EPiServer.Core;
    using Galvinia.Extension.Core;
    using Galvinia.Extension.Controllers;
    using Galvinia.Extension.SpecializedProperties;
    using Galvinia.Extension.Common;

    /// <summary>
    /// Report page that shows which Content Functions that have picked the specified Function.
    /// Since cascaded Extension pages can pick Functions from other pages that already picked, the hierarchy
    /// is shown.
    /// </summary>
    [GuiPlugIn(Area = PlugInArea.ReportMenu, Category = "Composer", Url = "~/Galvinia/Plugin/Extension/UI/Edit/Reports/FunctionPickerReport.aspx", DisplayName = "composerdynamicfunction", Description = "composerdynamicfunction")]
    public partial class FunctionPickerReport : global::EPiServer.UI.SystemPageBase
    {
        /// <summary>
        /// Handles load event and populates report
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.SystemMessageContainer.Heading = this.Translate("/reportcenter/report[@name='composerdynamicfunction']/heading");
            this.SystemMessageContainer.Description = this.Translate("/reportcenter/report[@name='composerdynamicfunction']/info");
            this.SystemMessageContainer.HelpFile = EPiServer.Composer.Configuration.ComposerSection.Instance.GetWebHelpUrl();

            // Locate relevant properties
            var report = new List<ReportItem>();
            // Every distinct picker property name is scanned separately, so a page with two picker
            // properties can add two report rows.
            var distinctPropertyNames = FunctionPickerManager.Instance.FindUniqueFunctionPickerPropertyNames();
            foreach (var propertyName in distinctPropertyNames)
            {
                PopulateReportFromProperty(propertyName, report);
            }

            // Show report
            this.ReportView.DataSource = report;
            this.ReportView.DataBind();
        }

        /// <summary>
        /// Populates the report from specified property
        /// </summary>
        /// <param name="propertyName">Name of FunctionPicker property to locate references to</param>
        /// <param name="report">Report that will get updated</param>
        private void PopulateReportFromProperty(string propertyName, List<ReportItem> report)
        {
            PageDataCollection pages = FunctionPickerManager.Instance.FindCascadingContentFunctionPages(propertyName);
            pages.ToList().ForEach(page =>
            {
                var fp = page.Property[propertyName] as FunctionPickerProperty;
                if (fp != null)
                {
                    // Properties whose XML does not deserialize or has no page link add no row.
                    var pickerData = FunctionPickerData.Deserialize(fp.XmlData);
                    if (pickerData != null && pickerData.PageLink != null)
                    {
                        var item = CreateReportItemFromPickerData(pickerData, page.PageLink);
                        if (item != null)
                        {
                            // A property with a warning shows the warning text instead of the
                            // cascade chain, and its source fields keep the direct pick.
                            if (fp.HasWarning)
                            {
                                item.HierarchyInfo = fp.EditWarning();
                            }
                            else
                            {
                                // Populate cascaded picks
                                List<ReportItem> hierarchyReport = new List<ReportItem>();
                                // The chain is followed starting from the function this property
                                // picked, one level per recursive call.
                                ExtractHierarchyInfo(propertyName, hierarchyReport, pickerData);

                                if (hierarchyReport.Count > 0)
                                {
                                    // Display cascaded picks
                                    StringBuilder sb = new StringBuilder();
                                    hierarchyReport.ForEach(i => sb.AppendLine(i.DescriptionText));
                                    item.HierarchyInfo = sb.ToString();

                                    // Update SourcePage and SourceFunction for display
                                    var firstHierarchyElement = hierarchyReport[hierarchyReport.Count - 1];
                                    item.SourcePage = firstHierarchyElement.SourcePage;
                                    item.SourceFunctionLink = firstHierarchyElement.SourceFunctionLink;
                                    item.SourceFunctionName = firstHierarchyElement.SourceFunctionName;
                                }
                            }

                            report.Add(item);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates an report item from FunctionPickerData
        /// </summary>
        /// <param name="pickerData">Picker data to use</param>
        /// <param name="propertyPage">Page that property belongs to</param>
        /// <returns>ReportItem with populated information</returns>
        private ReportItem CreateReportItemFromPickerData(FunctionPickerData pickerData, PageReference propertyPage)
        {
            // Check that have page (the user might have selected the option that any Function can refer)
            if (!PageReference.IsNullOrEmpty(pickerData.PageLink.PageReference))
            {
                // A function page that nothing refers to is left out of the report entirely.
                var referrals = SoftLink.LoadReferencing(propertyPage);

                // Make sure their is any references
                if (referrals.Count == 0)
                {
                    return null;
                }

                ReportItem item = new ReportItem();

                // Populate target function (the one we try to locate)
                foreach (var referal in referrals)
                {
                    var page = GetPage(referal.OwnerPageLink);
                    // The first referring page of an Extension page type becomes the target page;
                    // if none qualifies TargetPage stays null, and DescriptionText then returns an
                    // empty string.
                    if (PageTypeManager.IsExtensionPageType(page.PageTypeID))
                    {
                        item.TargetPage = page;
                        break;
                    }
                }

                PageData functionPage = GetPage(propertyPage);

                item.TargetFunctionLink = functionPage.PageLink;
                item.TargetFunctionName = ContentFunctionType.Load(functionPage.PageTypeID).Name.TrimPrefix();


                // Populate source function (the one that uses the Function we search for)
                item.SourcePage = GetPage(pickerData.PageLink.PageReference);
                               
                PageData sourceFunctionPageData;
                // An empty function link means the pick points at the page's first function
                // choice, so a translated label and an empty reference stand in for the source
                // function.
                if (!PageReference.IsNullOrEmpty(pickerData.FunctionLink.PageReference))
                {
                    sourceFunctionPageData = GetPage(pickerData.FunctionLink.PageReference);
                    item.SourceFunctionName = ContentFunctionType.Load(sourceFunctionPageData.PageTypeID).Name.TrimPrefix();
                    item.SourceFunctionLink = sourceFunctionPageData.PageLink;
                }
                else
                {
                    item.SourceFunctionName = (Translate("/Galvinia/Plugin/Extension/UI/Edit/FunctionPicker/Report/FirstPage"));
                    item.SourceFunctionLink = PageReference.EmptyReference;
                }

                return item;
            }

            // A pick with no page (any function may be referred to) produces no row.
            return null;
        }

        /// <summary>
        /// Exctract the connections between every Function-Function couple
        /// </summary>
        /// <param name="propertyName">Name of property to extract hierarchy info from</param>
        /// <param name="items">Collection that will get info from this level of the hierarchy</param>
        /// <param name="pickerData">Picker data to use as base for subsequent iterations</param>
        private void ExtractHierarchyInfo(string propertyName, List<ReportItem> items, FunctionPickerData pickerData)
        {
            // Load Function that use the Function that calls this method
            if (!PageReference.IsNullOrEmpty(pickerData.FunctionLink.PageReference))
            {
                var functionPage = GetPage(pickerData.FunctionLink.PageReference);
                var fp = functionPage.Property[propertyName] as FunctionPickerProperty;
                if (fp != null)
                {
                    var fpData = FunctionPickerData.Deserialize(fp.XmlData);
                    if (fpData != null && fpData.PageLink != null)
                    {
                        var item = CreateReportItemFromPickerData(fpData, functionPage.PageLink);
                        if (item != null)
                        {
                            // Don't add items twice
                            if (items.Exists(x => x.SourceFunctionLink.Equals(item.SourceFunctionLink) && x.TargetFunctionLink.Equals(item.TargetFunctionLink)))
                            {
                                return;
                            }

                            items.Add(item);
                            // Recursion continues from the picker data just read, walking one
                            // level deeper per call until a pick has no function link, no picker,
                            // or repeats.
                            ExtractHierarchyInfo(propertyName, items, fpData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single report item that display info about a certain reference
    /// </summary>
    public class ReportItem
    {
        // Info about the page and Content Function that refers to another function
        /// <summary>
        /// Gets or sets page that the Content function that picks another function belongs to
        /// </summary>
        public PageData SourcePage { get; set; }

        /// <summary>
        /// Gets or sets name of function that the referring Content Function belongs to
        /// </summary>
        public string SourceFunctionName { get; set; }

        /// <summary>
        /// Gets or sets instance of the Content Function that belongs to the function that refers to another function
        /// </summary>
        public PageReference SourceFunctionLink { get; set; }

        // Info about the target page
        /// <summary>
        /// Gets or sets target page that has the Content Function that is referred by the content function (this is the one we are looking for)
        /// </summary>
        public PageData TargetPage { get; set; }

        /// <summary>
        /// Gets or sets PageReference to instance of Content Function that is referred by the content function
        /// </summary>
        public PageReference TargetFunctionLink { get; set; }

        /// <summary>
        /// Gets or sets name of content function that is referred
        /// </summary>
        public string TargetFunctionName { get; set; }

        /// <summary>
        /// Gets or sets hierachy information about reference (in case of cascaded functions)
        /// </summary>
        public string HierarchyInfo { get; set; }

        /// <summary>
        /// Gets description of the current item
        /// </summary>
        public string DescriptionText
        {
            get
            {
                // Placeholders put the target first and the source after the arrow, so the text
                // reads target => source.
                string message = "{4} [{5}]/{6} [{7}]  =>  {0} [{1}]/{2} [{3}] <br/>";
                try
                {
                    // Any null part, such as a missing target page, throws here and the catch
                    // turns the whole line into an empty string.
                    message = string.Format(message,
                         SourcePage.PageName, SourcePage.PageLink.ToString(),
                         SourceFunctionName, SourceFunctionLink.ToString(),
                         TargetPage.PageName, TargetPage.PageLink.ToString(),
                         TargetFunctionName, TargetFunctionLink.ToString());

                    // The text is HTML-encoded before the div wrapper is added, so page names
                    // cannot inject markup while the div still renders.
                    message = "<div>" + System.Web.HttpUtility.HtmlEncode(message) + "</div>";
                    return message;
                }
                catch
                {
                }

                return string.Empty;
            }
        }
    }
}
