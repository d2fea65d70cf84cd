/*
 * Builds the edit control that lets an editor pick one image by browsing a folder tree and
 * clicking a thumbnail, and stores the choice as a serialized SimpleImage in a long-string
 * property. CreateEditControls binds the tree to a file-system data source rooted at the
 * configured Root, restores the saved folder and name, and lays out the table; choosing a folder
 * fills the thumbnail grid through BindImages. Thumbnail clicks only write into two hidden text
 * boxes and a path box through client script, and ApplyChanges rebuilds the SimpleImage from those
 * boxes on post-back, also copying its URL into a page property when the page defines one.
 * ImagePickerPropertySettings and its admin UI supply the root folder and the comma-separated
 * extension filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.DataAccess;
using Galvinia.Extension.Core;
using EPiServer.Framework;
using EPiServer.Shell;
using EPiServer.Web.PropertyControls;
using EPiServer.PlugIn;
using EPiServer.Web.WebControls;
using EPiServer.UI.Hosting;
using System.Web.Hosting;
using EPiServer.Web.Hosting;
using System.Web;
using System.Configuration;
using EPiServer.Editor;
using EPiServer.Security;
using EPiServer.Core.PropertySettings;
using System.Web.UI.HtmlControls;
namespace EPiServer.DemoSite.ComposerFunctions.Image
{
    ///<summary>
    ///Property control for supply Image
    /// </summary>
    [PropertySettings(typeof(ImagePickerPropertySettings), true)]
    public class ImagePickerPropertyControl : PropertyLongStringControl
    {
        /// <summary>
        /// Hidden image url property name on composer page 
        /// </summary>
        public const string HiddenImageUrlPropertyName = "HiddenImageUrlForExport";
        /// <summary>
        /// Shared by CreateEditControls, OnPreRender, BindImages and ApplyChanges; ApplyChanges
        /// resolves the posted folder path through FindNode, so the tree has to be bound before
        /// changes are applied.
        /// </summary>
        private TreeView _folderTree = new TreeView();
        /// <summary>
        /// Wraps the thumbnail grid inside the right-hand cell.
        /// </summary>
        private HtmlGenericControl viewDiv = new HtmlGenericControl("div");
        /// <summary>
        /// Holds the selected file name; thumbnail clicks write it, the Clear button and folder
        /// changes empty it, and ApplyChanges reads it.
        /// </summary>
        TextBox _hiddenImageNameTextBox = new TextBox();
        /// <summary>
        /// Holds the ValuePath of the chosen image's folder; ApplyChanges finds the tree node by
        /// this value to build the URL.
        /// </summary>
        TextBox _hiddenPathTextBox = new TextBox();
        /// <summary>
        /// A border-less text box used as a label, so the client script can set it with jQuery
        /// val().
        /// </summary>
        TextBox _pathLabel = new TextBox();
        DataList _imageGrid;

        /// <summary>
        /// CSS class shared by every thumbnail of this picker, which lets the click and Clear
        /// scripts reset all of them at once; the property name suffix keeps two pickers on one
        /// page apart.
        /// </summary>
        string _className;
        /// <summary>
        /// These three hold names of JavaScript global variables, not element ids; OnPreRender
        /// declares them with the real ClientIDs and the click scripts look elements up through
        /// them, e.g. property Logo gives HiddenImageNameClientIdLogo.
        /// </summary>
        string _hiddenImageNameClientId;
        string _hiddenPathClientId;
        string _selectedPathLabelClientId;

        /// <summary>
        /// Image Picker property from composer function
        /// </summary>
        public ImagePickerProperty ImagePickerProperty
        {
            get
            {
                // Null when PropertyData is of another type; CreateEditControls, OnPreRender and
                // BindImages use it without a null check.
                return PropertyData as ImagePickerProperty;
            }
            set
            {
                PropertyData = value;
            }
        }


        ///<summary>
        ///Raises the PreRender event for Image Picker Control
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Declares the three global variables that map the per-property names to the ClientIDs
            // of the hidden boxes and path label; by PreRender, CreateEditControls has added those
            // boxes to the tree.
            if (!Page.ClientScript.IsClientScriptIncludeRegistered(GetType(), "ImagePickerPropertyControl"))
            {
                //Register client ids of the hidden textboxes and the path label
                string client = "var " + _hiddenImageNameClientId + " = '" + _hiddenImageNameTextBox.ClientID + "';" + @"
                                          var " + _hiddenPathClientId + " = '" + _hiddenPathTextBox.ClientID + "';" + @"
                                          var " + _selectedPathLabelClientId + " = '" + _pathLabel.ClientID + "';";
                // The key ends with the property name, so each picker registers its own block,
                // e.g. var HiddenImageNameClientIdLogo = 'ctl00_..._ctl01'; the final true wraps
                // the text in script tags.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "ImagePickerPropertyControl_HiddenTextBoxClientId" + ImagePickerProperty.Name, client, true);
            }

            // When no node is selected, the tree is collapsed and only the ancestors of the saved
            // folder are opened again, if that folder can be found.
            if (_folderTree.SelectedNode == null)
            {
                _folderTree.CollapseAll();
                // No saved value: the tree stays fully collapsed.
                if (ImagePickerProperty.Value == null) return;
                //Binding previous selection
                SimpleImage currentImage = Serializer.Deserialize<SimpleImage>(ImagePickerProperty.Value.ToString());
                if (currentImage != null && !String.IsNullOrEmpty(currentImage.ParentFolderValuePath))
                {
                    TreeNode node = _folderTree.FindNode(currentImage.ParentFolderValuePath);
                    // Depth 0 is the root, which has no Parent; for deeper nodes the parent and
                    // every ancestor up to the root are expanded, so the saved folder shows while
                    // staying collapsed itself.
                    if (node != null && node.Depth > 0)
                    {
                        //Expand node
                        Expand(node.Parent);
                    }
                }
            }
        }

        ///<summary>
        ///Generate Tree View to choose folder from file system, and image in folder.
        /// </summary>
        public override void CreateEditControls()
        {
            //create Images path
            _folderTree.ExpandImageUrl = "/Galvinia/Plugin/Extension/UI/Images/FunctionBar/Icons/folder.collapse.gif";
            _folderTree.CollapseImageUrl = "/Galvinia/Plugin/Extension/UI/Images/FunctionBar/Icons/folder.expand.gif";
            _folderTree.NoExpandImageUrl = "/Galvinia/Plugin/Extension/UI/Images/FunctionBar/Icons/folder.collapse.gif";

            //init variables
            _className = "imagepicker" + ImagePickerProperty.Name;
            // These names are used as JavaScript identifiers, so the property name must be valid
            // inside an identifier for the emitted script to parse.
            _hiddenImageNameClientId = "HiddenImageNameClientId" + ImagePickerProperty.Name;
            _hiddenPathClientId = "HiddenPathClientId" + ImagePickerProperty.Name;
            _selectedPathLabelClientId = "SelectedPathLabelClientId" + ImagePickerProperty.Name;
            // display:none hides the boxes while keeping them in the form, so their values still
            // post back.
            _hiddenImageNameTextBox.Attributes.Add("style", "display:none;");
            _hiddenPathTextBox.Attributes.Add("style", "display:none;");

            //create grid; it is bound again on each load, so it keeps no view state (Mono's DataList
            //fails rebuilding items from a view state that holds no item count).
            _imageGrid = new DataList { EnableViewState = false };

            //Image area
            HtmlTableCell imageArea = new HtmlTableCell();
            // imageArea ends up holding the folder tree (left cell, 180px wide) and treeViewArea
            // the thumbnail grid (right cell).
            HtmlTableCell treeViewArea = new HtmlTableCell();
            HtmlGenericControl folderControl = new HtmlGenericControl("div");
            folderControl.Attributes.Add("style", "background-color: white; color: black; width: 180px; overflow: auto; height: 100%;");
            viewDiv.Attributes.Add("style", "background-color: white; color: black; width: 100%;");
            imageArea.Attributes.Add("style", "height: 200px; padding: 0; width: 180px;" + " background-color:#FBFBFB;" + "border:1px solid #888888;");
            treeViewArea.Attributes.Add("style", "height: 100%; background-color:#FBFBFB; border:1px solid #888888; padding: 5px;");

            //Setup root from settings
            FileSystemDataSource folderDataSource = new FileSystemDataSource { HideFilesFromList = true, IncludeRoot = true };
            // Without settings, Root is left unset on the data source; GetDefaultValues supplies
            // an empty Root.
            var settings = PropertyData.GetSetting(typeof(ImagePickerPropertySettings)) as ImagePickerPropertySettings;
            if (settings != null)
            {
                folderDataSource.Root = settings.Root;
            }

            //Bind the tree view to Folder datasource.
            _folderTree.SelectedNodeChanged += SelectedNodeChanged;

            // The tree is bound before the saved selection is restored below, because FindNode
            // searches only bound nodes.
            _folderTree.DataSource = folderDataSource;
            _folderTree.DataBind();

            //deserialize value
            if (ImagePickerProperty.Value != null)
            {
                // Value holds the text that ApplyChanges wrote with
                // Serializer.Serialize<SimpleImage>.
                SimpleImage currentImage = Serializer.Deserialize<SimpleImage>(ImagePickerProperty.Value.ToString());
                if (currentImage != null)
                {
                    if (!String.IsNullOrEmpty(currentImage.ParentFolderValuePath))
                    {
                        // ParentFolderValuePath is a TreeNode ValuePath, so it resolves only while
                        // the folder structure under Root is unchanged.
                        TreeNode node = _folderTree.FindNode(currentImage.ParentFolderValuePath);
                        if (node != null)
                        {

                            // Mono raises SelectedNodeChanged for this restore (it clears the image
                            // name, so the name is set after); the grid is filled directly by
                            // BindImages.
                            node.Selected = true;
                            node.Select();
                            // Restoring the hidden path means a post-back with no new click saves
                            // the same folder again.
                            _hiddenPathTextBox.Text = node.ValuePath;
                            //bind images
                            BindImages(node.DataPath);
                        }
                    }
                    _hiddenImageNameTextBox.Text = currentImage.Name;
                }
            }

            //Setup control
            viewDiv.Controls.Add(_imageGrid);
            folderControl.Controls.Add(_folderTree);
            imageArea.Controls.Add(folderControl);
            treeViewArea.Controls.Add(viewDiv);

            HtmlTableRow row = new HtmlTableRow();
            row.Cells.Add(imageArea);
            row.Cells.Add(treeViewArea);
            row.Attributes.Add("style", "height: 100%;");

            //Row 2: Clear button

            HtmlTableRow row2 = new HtmlTableRow();
            HtmlTableCell viewButtons = new HtmlTableCell { ColSpan = 2 };
            viewButtons.Attributes.Add("style", "padding-right: 0;");
            Button button = new Button
            {
                OnClientClick = "$('." + _className + "').css('background-color', '#FBFBFB');" + @"
                                       $('#' + " + _hiddenImageNameClientId + ").val('');" + @"
                                       $('#' + " + _hiddenPathClientId + ").val('');" + @"
                                       return false;",
                Text = LanguageManager.Instance.Translate("/button/clear")
            };
            HtmlGenericControl divRightAlign = new HtmlGenericControl("div");
            divRightAlign.Attributes.Add("class", "epitoolbuttonrowrightaligned");
            HtmlGenericControl divButton = new HtmlGenericControl("span");
            divButton.Attributes.Add("class", "epi-cmsButton");
            divButton.Controls.Add(button);
            divRightAlign.Controls.Add(divButton);
            viewButtons.Controls.Add(divRightAlign);
            row2.Cells.Add(viewButtons);

            //Setup output table
            HtmlTable htmlTable = new HtmlTable { CellSpacing = 2 };
            // Three rows in order: the selected-path title row, the tree and grid row, and the
            // Clear button row.
            htmlTable.Attributes.Add("style", "height: 160px; width: 650px;");

            Literal lbSelectedImage = new Literal { Text = LanguageManager.Instance.Translate("/customproperty/imagepickerproperty/selectedimage") };
            HtmlTableCell labelCell = new HtmlTableCell();
            labelCell.Controls.Add(lbSelectedImage);

            HtmlTableCell textboxCell = new HtmlTableCell();
            textboxCell.Attributes.Add("style", "width: 100%; padding: 0;");
            _pathLabel.Attributes.Add("style", "border: none; background-color: transparent; width: 455px; padding-top: 3px; padding-bottom: 3px; overflow: hidden;");
            textboxCell.Controls.Add(_pathLabel);

            HtmlTableRow titleRow = new HtmlTableRow();
            titleRow.Cells.Add(labelCell);
            titleRow.Cells.Add(textboxCell);
            htmlTable.Rows.Add(titleRow);

            htmlTable.Rows.Add(row);
            htmlTable.Rows.Add(row2);

            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Controls.Add(htmlTable);

            // The hidden boxes sit outside the table but inside this control, so they post back
            // with the form.
            Controls.Add(div);
            Controls.Add(_hiddenImageNameTextBox);
            Controls.Add(_hiddenPathTextBox);
        }

        ///<summary>
        ///Expand current node and parent.
        /// </summary>
        private void Expand(TreeNode node)
        {
            // Recurses up to depth 0, so a node at depth 3 expands itself and its three ancestors;
            // the chain has to reach the root, since each call reads Parent.
            node.Expand();
            if (node.Depth > 0)
                Expand(node.Parent);
        }

        ///<summary>
        ///Bind image grid with data from folder node data.
        /// </summary>
        private void BindImages(string dataPath)
        {
            // Null when the virtual path provider gives no UnifiedDirectory for the path; the
            // method then returns before binding the grid.
            UnifiedDirectory unifiedDirectory = HostingEnvironment.VirtualPathProvider.GetDirectory(dataPath) as UnifiedDirectory;
            List<string> extenstions = new List<string>();
            var settings = PropertyData.GetSetting(typeof(ImagePickerPropertySettings)) as ImagePickerPropertySettings;
            if (settings != null)
            {
                // Entries are split on commas, trimmed and lower-cased, so the default gives
                // '*.png', '*.jpg', '*.bmp' and '*.gif'; without settings the list stays empty and
                // no file matches.
                extenstions = settings.Extensions.Split(',').ToList();
                for (int i = 0; i < extenstions.Count; i++)
                {
                    extenstions[i] = extenstions[i].Trim().ToLower();
                }
            }
            List<SimpleImage> imageList = new List<SimpleImage>();
            // The saved value is read again here so that the saved image can be flagged as
            // Selected in the grid.
            var selectedItem = ImagePickerProperty.Value == null ? null : Serializer.Deserialize<SimpleImage>(ImagePickerProperty.Value.ToString());
            if (unifiedDirectory == null) return;
            foreach (UnifiedFile file in unifiedDirectory.Files)
            {
                // Matching is exact string equality after prefixing '*', so an extension such as
                // .JPG becomes '*.jpg' and matches the default list; other wildcard patterns are
                // compared only as plain text.
                if (extenstions.Contains("*" + file.Extension.ToLower()))
                {
                    SimpleImage image = new SimpleImage
                    {
                        Name = file.Name,
                        Url = file.VirtualPath
                    };
                    // Every listed image gets the tree's selected node as its folder; during the
                    // restore in CreateEditControls that is the node just selected.
                    if (_folderTree.SelectedNode != null)
                    {
                        image.ParentFolderValuePath = _folderTree.SelectedNode.ValuePath;
                    }
                    if (selectedItem != null && selectedItem.Url != null)
                    {
                        // Case-sensitive comparison of the saved Url against each file's virtual
                        // path.
                        image.Selected = selectedItem.Url.Equals(file.VirtualPath);
                        // The label shows the saved URL whenever a saved value exists and the
                        // folder has at least one matching file, even if the saved image is in
                        // another folder.
                        _pathLabel.Text = selectedItem.Url;
                    }
                    else
                    {
                        image.Selected = false;
                    }
                    imageList.Add(image);
                }
            }

            //binding with unified directory.
            _imageGrid.ItemTemplate = new ImageTemplate(_className, _hiddenPathClientId, _hiddenImageNameClientId, _selectedPathLabelClientId);
            // Five thumbnails per row; the template is set before DataBind, so each item is built
            // from it.
            _imageGrid.RepeatColumns = 5;
            _imageGrid.DataSource = imageList;
            _imageGrid.DataBind();
        }

        ///<summary>
        ///Fire when TreeView change selected node, and bind Image grid with data from selected node.
        /// </summary>
        private void SelectedNodeChanged(object sender, EventArgs e)
        {
            TreeView sendView = sender as TreeView;
            if (sendView == null) return;
            // The grid is bound before the boxes change; BindImages takes the folder path from the
            // tree's selected node, not from these boxes.
            BindImages(sendView.SelectedNode.DataPath);
            _hiddenPathTextBox.Text = sendView.SelectedNode.ValuePath;
            // Choosing another folder clears the name, so saving without a thumbnail click makes
            // ApplyChanges build Url as the folder's DataPath alone.
            _hiddenImageNameTextBox.Text = String.Empty;
            // Shows the folder's DataPath until a thumbnail click replaces it with the image URL.
            _pathLabel.Text = sendView.SelectedNode.DataPath;
        }

        ///<summary>
        ///Save data to page value
        /// </summary>
        public override void ApplyChanges()
        {
            // Built from the hidden boxes only; e.g. name 'a.jpg' and a node whose DataPath is
            // '/Global/Products/' give Url '/Global/Products/a.jpg', because the two are simply
            // joined.
            SimpleImage imageData = new SimpleImage { Name = _hiddenImageNameTextBox.Text, ParentFolderValuePath = _hiddenPathTextBox.Text };
            if (!String.IsNullOrEmpty(_hiddenPathTextBox.Text))
            {
                // When the folder is no longer in the tree, Url stays null while the name and path
                // are still stored.
                TreeNode node = _folderTree.FindNode(_hiddenPathTextBox.Text);
                if (node != null)
                {
                    imageData.Url = node.DataPath + _hiddenImageNameTextBox.Text;
                }
            }

            // The copy of the URL is written to a writable clone of the current page and saved at
            // once, apart from the save of this property, with SaveAction.ForceCurrentVersion and
            // AccessLevel.NoAccess.
            PageData pageData = (PageSource.CurrentPage as PageData).CreateWritableClone();
            PropertyData hiddenImageUrl = pageData.Property[HiddenImageUrlPropertyName];
            // The mirror property is written whenever the page type defines it.
            if (hiddenImageUrl != null)
            {
                hiddenImageUrl.Value = imageData.Url;
                DataFactory.Instance.Save(pageData, SaveAction.Save | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            // Stores the serialized SimpleImage as the property value, which CreateEditControls
            // and OnPreRender read back; Selected is stored too, but BindImages recomputes it from
            // Url.
            SetValue(Serializer.Serialize<SimpleImage>(imageData));
        }

        /// <summary>
        /// Created for DataListItem
        /// </summary>
        public class ImageTemplate : ITemplate
        {
            /// <summary>
            /// Refers to the div of the item built most recently by InstantiateIn; the binding
            /// handlers write to it, so each item has to be bound right after it is instantiated.
            /// </summary>
            HtmlGenericControl _nameAndImageDiv;
            public string ClassName { get; set; }
            public string HiddenPathClientId { get; set; }
            public string HiddenImageNameClientId { get; set; }
            public string SelectedPathLabelClientId { get; set; }
            /// <summary>
            /// Receives the JavaScript variable names, not element ids; the click script resolves
            /// the ids through those variables.
            /// </summary>
            public ImageTemplate(string className, string hiddenPathClientId, string hiddenImageNameClientId, string selectedPathLabelClientId)
            {
                ClassName = className;
                HiddenPathClientId = hiddenPathClientId;
                HiddenImageNameClientId = hiddenImageNameClientId;
                SelectedPathLabelClientId = selectedPathLabelClientId;
            }
            /// <summary>
            /// Builds an outer div holding a 70x50 thumbnail area and a name area; their content is
            /// filled by the DataBinding handlers.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                _nameAndImageDiv = new HtmlGenericControl("div");

                HtmlGenericControl imageDiv = new HtmlGenericControl("div");
                imageDiv.Attributes.Add("style", "width: 70px; height: 50px; text-align: center; padding-top: 5px; ");
                HtmlGenericControl name = new HtmlGenericControl("div");
                name.Attributes.Add("style", "width: 70px; word-wrap: break-word; text-align: center;");

                HostingThumbnailImage image = new HostingThumbnailImage();
                image.DataBinding += ImageBinding;
                Literal dataLiteral = new Literal();
                dataLiteral.DataBinding += ImageNameBinding;
                name.Controls.Add(dataLiteral);

                imageDiv.Controls.Add(image);

                _nameAndImageDiv.Controls.Add(imageDiv);
                _nameAndImageDiv.Controls.Add(name);
                container.Controls.Add(_nameAndImageDiv);

            }
            private void ImageNameBinding(object sender, EventArgs e)
            {
                Literal boundLabel = (Literal)sender;
                // Inside the template the NamingContainer is the DataListItem, whose DataItem is a
                // SimpleImage from BindImages.
                DataListItem item = (DataListItem)boundLabel.NamingContainer;
                boundLabel.Text = ((SimpleImage)item.DataItem).Name;
                string folderPath = ((SimpleImage)item.DataItem).ParentFolderValuePath;

                // The class lets the click and Clear scripts reset all thumbnails of this picker
                // before highlighting one.
                _nameAndImageDiv.Attributes.Add("class", ClassName);
                // Values are encoded for single-quoted JavaScript strings.
                _nameAndImageDiv.Attributes.Add("onclick", String.Format(@"$('." + ClassName + "').css('background-color', '#FBFBFB');" + @"
                                            this.style.backgroundColor='#d1d1d1';" + @"
                                            $('#' + " + HiddenPathClientId + ").val('{0}');" + @"
                                            $('#' + " + HiddenImageNameClientId + ").val('{1}');" + @"
                                            $('#' + " + SelectedPathLabelClientId + ").val('{2}');", HttpUtility.JavaScriptStringEncode(folderPath), HttpUtility.JavaScriptStringEncode(boundLabel.Text), HttpUtility.JavaScriptStringEncode(((SimpleImage)item.DataItem).Url)));
            }

            public void ImageBinding(object sender, EventArgs e)
            {
                HostingThumbnailImage boundImage = (HostingThumbnailImage)sender;
                DataListItem item = (DataListItem)boundImage.NamingContainer;
                SimpleImage imageData = (SimpleImage)item.DataItem;
                // ImageUrl is the file's virtual path; AlternateText and ToolTip show the file
                // name.
                boundImage.ImageUrl = imageData.Url;
                boundImage.AlternateText = imageData.Name;
                boundImage.ToolTip = imageData.Name;
                if (imageData.Selected)
                {
                    // Gives the saved image the same grey that the click script sets, so it shows
                    // as selected on load.
                    _nameAndImageDiv.Attributes.Add("style", "background-color: #d1d1d1");
                }
            }
        }
    }

    /// <summary>
    /// Image Picker Setting
    /// </summary>
    [PropertySettingsUI(AdminControl = typeof(ImagePickerPropertySettingsUI))]
    public class ImagePickerPropertySettings : PropertySettingsBase
    {
        /// <summary>
        /// Root path to query folder from server
        /// </summary>
        public String Root { get; set; }

        /// <summary>
        /// Extentions allow to query from Root path
        /// </summary>
        public String Extensions { get; set; }

        /// <summary>
        /// Get Default Setting Value
        /// </summary>
        public override IPropertySettings GetDefaultValues()
        {
            // The extensions use the '*.ext' form that BindImages matches exactly; an empty Root
            // is the default.
            return new ImagePickerPropertySettings { Extensions = "*.png,*.jpg,*.bmp,*.gif", Root = String.Empty };
        }

    }

    /// <summary>
    /// Image Picker Setting UI.
    /// </summary>
    public class ImagePickerPropertySettingsUI : PropertySettingsControlBase
    {
        private TextBox _rootPath;
        private TextBox _extensions;
        /// <summary>
        /// Create all element into control.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            HtmlGenericControl rootPathDiv = new HtmlGenericControl("div");
            rootPathDiv.Attributes.Add("class", "epi-size10");
            HtmlGenericControl ImageExtensionsDiv = new HtmlGenericControl("div");
            ImageExtensionsDiv.Attributes.Add("class", "epi-size10");
            // The IDs let the labels point at their boxes through AssociatedControlID.
            _rootPath = new TextBox { ID = "RootPathValue" };
            Label lblRootPath = new Label { Text = LanguageManager.Instance.Translate("/customproperty/imagepickerproperty/rootpath"), AssociatedControlID = "RootPathValue" };
            _extensions = new TextBox { ID = "ExtensionsValue" };
            Label lblExtensions = new Label { Text = LanguageManager.Instance.Translate("/customproperty/imagepickerproperty/imageextensions"), AssociatedControlID = "ExtensionsValue" };

            rootPathDiv.Controls.Add(lblRootPath);
            rootPathDiv.Controls.Add(_rootPath);
            Controls.Add(rootPathDiv);
            ImageExtensionsDiv.Controls.Add(lblExtensions);
            ImageExtensionsDiv.Controls.Add(_extensions);
            Controls.Add(ImageExtensionsDiv);
        }

        /// <summary>
        /// Load Data from Current Property Setting into UI Field.
        /// </summary>
        public override void LoadSettingsUI(IPropertySettings propertySettings)
        {
            // Creates the text boxes if needed, since this can be called before
            // CreateChildControls has run.
            EnsureChildControls();
            // The casts throw InvalidCastException for any other settings type.
            _rootPath.Text = ((ImagePickerPropertySettings)propertySettings).Root;
            _extensions.Text = ((ImagePickerPropertySettings)propertySettings).Extensions;
        }

        /// <summary>
        /// Update Data from Current UI Field into Property Setting.
        /// </summary>
        public override void UpdateSettings(IPropertySettings propertySettings)
        {
            EnsureChildControls();
            ((ImagePickerPropertySettings)propertySettings).Root = _rootPath.Text;
            ((ImagePickerPropertySettings)propertySettings).Extensions = _extensions.Text;
        }
    }

    /// <summary>
    /// The picker's stored value; Selected is used only while rendering the grid, and
    /// ParentFolderValuePath is a tree ValuePath.
    /// </summary>
    [Serializable]
    public class SimpleImage
    {
        /// <summary>
        /// Image name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Image Url
        /// </summary>
        public String Url { get; set; }

        /// <summary>
        /// Is Current Image Selected or not
        /// </summary>
        public Boolean Selected { get; set; }

        /// <summary>
        /// Value Path of Parent folder
        /// </summary>
        public String ParentFolderValuePath { get; set; }

    }

}
