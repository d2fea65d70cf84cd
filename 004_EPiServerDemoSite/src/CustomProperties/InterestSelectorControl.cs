/*
 * Edits an InterestSelector as a multi-select list box whose items are the choices of the current
 * user's Interests attribute. CreateEditControls builds the list, OnPreRender selects the stored
 * interests in edit renderings, and ApplyEditChanges stores the texts of the selected items. With
 * no current user, the list stays empty.
 */
using EPiServer.Core;
using System.Linq;
using System.Web.UI.WebControls;
using EPiServer.Common.Attributes;
using EPiServer.Community;
using EPiServer.Web.PropertyControls;

namespace EPiServer.DemoSite.CustomProperties
{
    public class InterestSelectorControl : PropertyStringControl
    {
        private ListBox _list;

        private Common.Security.IUser CurrentUser
        {
            get { return CommunitySystem.CurrentContext.DefaultSecurity.CurrentUser; }
        }

        private AttributeValueChoiceCollection PredefinedInterests
        {
            get
            {
                // Null when there is no current user, and CreateEditControls treats that as having
                // no choices.
                return CurrentUser == null ? null : CurrentUser.GetAttribute("Interests").Choices;
            }
        }

        public override void CreateEditControls()
        {
            // With an ID, as Mono's list box renders no name (so posts no choice) without one.
            _list = new ListBox
            {
                ID = "Interests",
                SelectionMode = ListSelectionMode.Multiple,
            };

            if (PredefinedInterests != null)
            {
                foreach (var interest in PredefinedInterests)
                {
                    // Text and value are both the choice text, so saving and preselection depend
                    // on the text alone.
                    _list.Items.Add(new ListItem { Text = interest.Text, Value = interest.Text });
                }
            }
            Controls.Add(_list);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            // Stored interests are preselected in edit and page edit, by exact match on item text.
            if (RenderType == RenderType.OnPageEdit || RenderType == RenderType.Edit)
            {
                // Only marks matching items as selected and never clears any, so selections
                // already made on the list remain.
                var listItems = from ListItem li
                       in _list.Items
                       where InterestSelector.Interests.Contains(li.Text)
                       select li;

                foreach (var listItem in listItems)
                {
                    listItem.Selected = true;
                }
            }
        }

        public override void ApplyEditChanges()
        {
            // Replaces the whole stored list with the selected texts in list order. With nothing
            // selected, the join stores an empty string. _list must already exist, so
            // CreateEditControls has to have run first.
            InterestSelector.Interests = (from ListItem li
                                         in _list.Items
                                          where li.Selected
                                          select li.Text).ToArray();
        }

        public InterestSelector InterestSelector
        {
            get { return PropertyData as InterestSelector; }
        }
    }
}
