/*
 * Maps community objects to the site URI where each is shown. The type checks run in order, and
 * the first match decides the result. Blog entries and their comments go through the entry's own
 * URI helper. Blogs, image galleries, images, image comments, calendars and events are traced to
 * the entity that owns them, and they get a URI only when that owner is a club. A generic comment
 * gets a URI only when it was made on a product page entity. Every other object gives null.
 */
using System;
using EPiServer.Common;
using EPiServer.Common.Comments;
using EPiServer.Community.Blog;
using EPiServer.Community.Calendar;
using EPiServer.Community.Club;
using EPiServer.Community.ImageGallery;
using EPiServer.Community.MyPage;
using EPiServer.Core;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Pages;
using EPiServer.Globalization;
using EPiServer.Web;
using EPiServer.DemoSite.PageEntity;

namespace EPiServer.DemoSite.CommunityModules
{
  public class UriProvider : EPiServer.Common.Uri.UriProvider
  {
    public override Uri GetUri(object obj)
    {
      if (obj is Entry || obj is EntryComment)
      {
        // An entry comment is swapped for the entry it belongs to, so a comment links to the same
        // place as its entry.
        Entry entry = obj is EntryComment ? ((EntryComment)obj).Entry : (Entry)obj;
        return entry.GetEntryUri();
      }

      if (obj is Blog)
      {
        Blog blog = (Blog)obj;
        // A blog owned by anything other than a club, or with no owner, yields null instead of a
        // URI.
        var club = blog == null || blog.OwnedBy == null || blog.OwnedBy.Entity == null ? null : blog.OwnedBy.Entity as Club;
        if (club == null)
        {
          return null;
        }

        return club.GetClubBlogUri();
      }

      if (obj is ImageGallery || obj is Image || obj is ImageComment)
      {
        ImageGallery imageGallery = obj as ImageGallery;
        Image image = null;

        // For an image or image comment, the gallery is reached through the image. The image stays
        // set, so the club link can point at it.
        if (imageGallery == null)
        {
          image = obj as Image;
          if (image == null)
          {
            image = (obj as ImageComment).Image;
          }

          imageGallery = image.ImageGallery;
        }

        IEntity entity = imageGallery.OwnedBy.Entity;

        Club club = entity as Club;
        if (club != null)
        {
          // An image or image comment gives the club URI carrying the image id. A gallery on its
          // own gives the plain club URI.
          return image != null ? club.GetClubUri(image.ID) : club.GetClubUri();
        }

        return null;
      }

      if (obj is Calendar || obj is Event)
      {
        Event evt = obj as Event;
        // An event is resolved through its calendar, so events and calendars both end at the
        // calendar owner's club event URI.
        IEntity entity = (evt != null ? evt.Calendar : (Calendar)obj).OwnedBy.Entity;
        Club club = entity as Club;
        if (club != null)
        {
          return club.GetClubEventUri();
        }

        return null;
      }

      if (obj is Club)
      {
        return (obj as Club).GetClubUri();
      }

      if (obj is EPiServer.Common.Comments.Comment)
      {
        EPiServer.Common.Comments.Comment comment = obj as EPiServer.Common.Comments.Comment;
        if (comment != null && comment.CommentedEntity != null)
        {
          if (comment.CommentedEntity.GetEntity() is ProductPageEntity)
          {
            PageData pd = ((ProductPageEntity)comment.CommentedEntity.GetEntity()).GetPage();
            if (pd == null)
            {
              return null;
            }
            // The page's LinkURL is combined with the provider's BaseUri to form an absolute URI.
            return new Uri(BaseUri, pd.LinkURL);
          }
        }
      }
      // Unmatched types end here, along with comments whose commented entity is missing or is not
      // a product page entity.
      return null;
    }
  }
}
