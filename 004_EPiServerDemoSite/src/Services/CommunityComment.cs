/*
 * Web service operations to list, report, delete and post comments on three kinds of target: blog
 * entries and gallery images, addressed by integer ID, and page entities, addressed by Guid. Each
 * operation starts from a result with IsSuccess false and sets it to true only after the target is
 * found and the action completes. An unknown entity type or a non-integer ID therefore just
 * returns the failure result. Page entities are resolved through GetPageEntity, which creates a
 * missing one, and ServiceBase supplies the current user and translations.
 */
using System;
using System.Linq;
using System.ServiceModel.Activation;
using EPiServer.Community;
using EPiServer.Community.Blog;
using EPiServer.Community.ImageGallery;
using EPiServer.Common.Comments;
using EPiServer.Common.Sorting;
using EPiServer.Mail.Core.Site;
using EPiServer.Common;
using EPiServer.Common.Security;
using EPiServer.DemoSite.Extensions;
using EPiServer.DemoSite.Services.DTO;
using EPiServer.DemoSite.PageEntity;
using EPiServer.Common.Reporting;

namespace EPiServer.DemoSite.Services
{
    /// <summary>
    /// Allowed lets the service run with or without ASP.NET compatibility mode.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CommunityComment : ServiceBase, ICommunityComment
    {
        #region ICommunityComment Members

        public CommunityCommentResult GetCommentList(CommentableEntityType entityType, string entityID)
        {
            var result = new CommunityCommentResult { IsSuccess = false };

            // Null or empty IDs return before any lookup, with Items left unset.
            if (string.IsNullOrEmpty(entityID))
            {
                return result;
            }

            var total = 0;
            int intEntityID;
            switch (entityType)
            {
                case CommentableEntityType.BlogEntry:
                    if (!int.TryParse(entityID, out intEntityID))
                    {
                        return result;
                    }

                    var entry = BlogHandler.Instance.GetEntry(intEntityID);
                    // Page 1 with a page size of int.MaxValue fetches every approved comment in
                    // one call.
                    var entryComments = BlogHandler.Instance.GetEntryComments(entry, EntityStatus.Approved, 1, int.MaxValue, out total);
                    // Select is deferred, so the conversion to DTOs runs when the result is
                    // enumerated, for example during serialization.
                    result.Items = entryComments.Select(c => c.ToDtoComment());
                    result.IsSuccess = true;

                    break;
                case CommentableEntityType.Image:
					if (!int.TryParse(entityID, out intEntityID))
                    {
                        return result;
                    }

                    var image = ImageGalleryHandler.Instance.GetImage(intEntityID);
                    var imageComments = ImageGalleryHandler.Instance.GetImageComments(image, EntityStatus.Approved, 1, int.MaxValue, out total);
                    result.Items = imageComments.Select(c => c.ToDtoComment());
                    result.IsSuccess = true;

                    break;
                case CommentableEntityType.PageEntity:
					// The Guid constructor throws on a string that is not a valid Guid, so this
					// case does not return a failure result the way the integer cases do.
					var entityGuid = new Guid(entityID);
					// Listing comments can create a page entity, because GetPageEntity adds one
					// when none exists.
					PageEntity.PageEntity item = GetPageEntity(entityGuid);
					if (item == null)
					{
						return result;
					}
					// Takes approved comments created from DateTime.MinValue up to now, oldest
					// first.
					var entityComments = CommentHandler.Instance.GetComments(item, null, DateTime.MinValue, DateTime.Now, EntityStatus.Approved, 1, int.MaxValue, out total, new CommentSortOrder(CommentSortField.DateCreated, SortingDirection.Ascending));
                    result.IsSuccess = true;
                    result.Items = entityComments.Select(c => c.ToDtoComment());
                    break;
                default:
                    break;
            }

            return result;
        }

        public CommunityCommentResult ReportComment(CommentableEntityType entityType, int commentID)
        {
            var result = new CommunityCommentResult { IsSuccess = false };
            // Stays null for unknown entity types, which makes the method report failure.
            IReportableEntity commentReport = null;

            switch (entityType)
            {
                case CommentableEntityType.BlogEntry:
                    // Each entity type loads the comment by ID through its own handler.
                    commentReport = BlogHandler.Instance.GetEntryComment(commentID);
                    break;
                case CommentableEntityType.Image:
                    commentReport = ImageGalleryHandler.Instance.GetImageComment(commentID);
                    break;
                case CommentableEntityType.PageEntity:
                    commentReport = CommentHandler.Instance.GetComment(commentID);
                    break;
                default:
                    break;
            }

            if (commentReport != null)
            {
                // The report is attributed to the current user and carries the translated
                // inappropriate-content text as its reason.
                var report = new Report(commentReport, new UserAuthor(CurrentUser), Translate("/common/inappropriatecontent"));
                ReportHandler.Instance.AddReport(report);
                result.IsSuccess = true;
            }

            return result;
        }

        public CommunityCommentResult DeleteComment(CommentableEntityType entityType, int commentID)
        {
            var result = new CommunityCommentResult { IsSuccess = false };

            switch (entityType)
            {
                case CommentableEntityType.BlogEntry:
                    var blogComment = BlogHandler.Instance.GetEntryComment(commentID);
                    // Removal needs both an existing comment and remove rights for the current
                    // user; otherwise IsSuccess stays false.
                    if (blogComment != null && CurrentUser.HasRemoveAccessRights(blogComment))
                    {
                        BlogHandler.Instance.RemoveEntryComment(blogComment);
                        result.IsSuccess = true;
                    }
                    break;
                case CommentableEntityType.Image:
                    var imageComment = ImageGalleryHandler.Instance.GetImageComment(commentID);
                    if (imageComment != null && CurrentUser.HasRemoveAccessRights(imageComment))
                    {
                        ImageGalleryHandler.Instance.RemoveImageComment(imageComment);
                        result.IsSuccess = true;
                    }
                    break;
                case CommentableEntityType.PageEntity:
                    var pageComment = CommentHandler.Instance.GetComment(commentID);
                    if (pageComment != null && CurrentUser.HasRemoveAccessRights(pageComment))
                    {
                        CommentHandler.Instance.RemoveComment(pageComment);
                        result.IsSuccess = true;
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        public CommunityCommentResult PostComment(CommentableEntityType entityType, string entityID, string header, string body)
        {
            var result = new CommunityCommentResult { IsSuccess = false };

            if (string.IsNullOrEmpty(entityID))
            {
                return result;
            }

            // When there is no current user, nothing is posted and the failure result is returned.
            if (CurrentUser != null)
            {
                // A null header becomes an empty string; the body is passed through unchanged.
                header = header ?? string.Empty;
                switch (entityType)
                {
                    case CommentableEntityType.BlogEntry:
                        int intEntityID;
                        if (!int.TryParse(entityID, out intEntityID))
                        {
                            return result;
                        }

                        var entry = BlogHandler.Instance.GetEntry(intEntityID);
                        var entryComment = new EntryComment(entry, header, body, new UserAuthor(CurrentUser));
                        entryComment = BlogHandler.Instance.AddEntryComment(entryComment);
                        result.IsSuccess = true;
                        break;
                    case CommentableEntityType.Image:
                        if (!int.TryParse(entityID, out intEntityID))
                        {
                            return result;
                        }

                        var image = ImageGalleryHandler.Instance.GetImage(intEntityID);
                        var imageComment = new ImageComment(image, header, body, new UserAuthor(CurrentUser));
                        imageComment = ImageGalleryHandler.Instance.AddImageComment(imageComment);
                        result.IsSuccess = true;
                        break;
                    case CommentableEntityType.PageEntity:
                        // As in GetCommentList, an invalid Guid string throws, and a missing page
                        // entity is created before the comment is attached.
                        var entityGuid = new Guid(entityID);
						PageEntity.PageEntity item = GetPageEntity(entityGuid);
                        if (item == null)
                        {
                            return result;
                        }

                        var comment = new EPiServer.Common.Comments.Comment(item, header, body, new UserAuthor(CurrentUser));
                        CommentHandler.Instance.AddComment(comment);
                        result.IsSuccess = true;
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

		/// <summary>
		/// Looks up the page entity by Guid. When none exists, it creates a ProductPageEntity for
		/// the current site, stores it, and returns what the add call returns.
		/// </summary>
		private static PageEntity.PageEntity GetPageEntity(Guid pageGuid)
		{
			PageEntity.PageEntity item = PageEntityHandler.GetPageEntityByGUID(pageGuid);
			if (item == null)
			{
				item = new ProductPageEntity(pageGuid, SiteHandler.Instance.CurrentSite);
				item = PageEntityHandler.AddPageEntity(item);
			}
			return item;
		}

        #endregion
    }
}
