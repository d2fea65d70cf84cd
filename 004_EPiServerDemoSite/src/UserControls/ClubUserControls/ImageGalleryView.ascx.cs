using System;
using EPiServer.Community.Club;
using EPiServer.Community.ImageGallery;
using EPiServer.Common;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Utilities;
using System.Web.UI.WebControls;
using EPiServer.Common.Sorting;
namespace EPiServer.DemoSite.UserControls.ClubUserControls
{
    public class ImageGalleryView : ControlBase
    {
        protected Repeater ImageThubnails;
        protected CommentList ImageGalleryComment;

        /// <summary>
        /// Returns every active image in the current club's single gallery, newest first, by asking
        /// for page 1 with int.MaxValue items. The total count is discarded, each read runs the
        /// query again, and null is returned without a club.
        /// </summary>
        public ImageCollection ImageList
        {
            get
            {
                if (CurrentClub == null)
                    return null;

                int totalCount = 0;
                ImageGalleryHandler imageHandler = ImageGalleryHandler.Instance;
                ImageGalleryCollection imageGalleryCollection = new ImageGalleryCollection { CurrentClub.ImageGallery };

                return imageHandler.GetImages(imageGalleryCollection,
                                                       1,
                                                       int.MaxValue,
                                                       EntityStatus.Active,
                                                       out totalCount,
                                                       new ImageSortOrder(ImageSortField.Created, SortingDirection.Descending));
            }
        }
        /// <summary>
        /// Binds only the thumbnail repeater, and only when there is a current club. This override
        /// does not call the base DataBind.
        /// </summary>
        public override void DataBind()
        {
            if (CurrentClub != null)
            {
                ImageThubnails.DataSource = ImageList;
                ImageThubnails.DataBind();
                
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The gallery scripts are registered and the thumbnails rebound on every load,
            // including postbacks.
            Page.RegisterClientScriptFile("jquery.galleria.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.galleria.js"));
            Page.RegisterClientScriptFile("jquery.imagegallery.js", UriSupport.ResolveUrlBySettings("/Templates/DemoSite/Scripts/jquery.imagegallery.js"));
            DataBind();
        }
    }
}
