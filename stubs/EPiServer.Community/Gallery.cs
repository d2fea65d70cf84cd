// Stand-in for the community module's image galleries (EPiServer.Community.ImageGallery): galleries,
// images kept in memory with their bytes, comments on images, and thumbnails written as files
// under the site's ImageGallery folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using EPiServer.Common;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;
using EPiServer.Common.Reporting;
using EPiServer.Common.Sorting;

namespace EPiServer.Community.ImageGallery
{
    public class ImageGallery : ExtendableEntityBase
    {
        public ImageGallery(string header, string body, EntityReference ownedBy)
        {
            Header = header;
            Body = body;
            OwnedBy = ownedBy;
        }

        public string Header { get; set; }
        public string Body { get; set; }
        public EntityReference OwnedBy { get; set; }
        public ImageGallery Parent { get; set; }

        /// <summary>The stored galleries whose parent this is.</summary>
        public ImageGalleryCollection Children
        {
            get { return ImageGalleryHandler.Instance.Galleries.Find<ImageGalleryCollection>(g => g.Parent != null && g.Parent.ID == ID); }
        }
    }

    public class ImageGalleryCollection : CacheableCollectionBase<ImageGallery, ImageGalleryCollection> { }

    /// <summary>An image of a gallery; its bytes are read from the stream when it is made.</summary>
    public class Image : ExtendableEntityBase, IReportableEntity
    {
        public Image(ImageGallery imageGallery, string name, string description, IAuthor author, Stream data)
        {
            ImageGallery = imageGallery;
            Name = name;
            Description = description;
            Author = author;
            var buffer = new MemoryStream();
            data.CopyTo(buffer);
            Data = buffer.ToArray();
            Created = DateTime.Now;
        }

        public ImageGallery ImageGallery { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IAuthor Author { get; set; }
        public DateTime Created { get; set; }
        public DateTime EffectiveDate { get { return Created; } }
        internal byte[] Data { get; private set; }
    }

    public class ImageCollection : CacheableCollectionBase<Image, ImageCollection> { }

    public class ImageComment : FrameworkEntityStatusBase, IReportableEntity
    {
        public ImageComment(Image image, string header, string body, IAuthor author)
        {
            Image = image;
            Header = header;
            Body = body;
            Author = author;
            Created = DateTime.Now;
        }

        public Image Image { get; set; }
        public string Header { get; set; }
        public string Body { get; set; }
        public IAuthor Author { get; set; }
        public DateTime Created { get; set; }
    }

    public class ImageCommentCollection : CacheableCollectionBase<ImageComment, ImageCommentCollection> { }

    public enum ImageSortField { Created, EffectiveDate }

    public class ImageSortOrder : SortOrder<ImageSortField>
    {
        public ImageSortOrder(ImageSortField field, SortingDirection direction) : base(field, direction) { }
    }

    /// <summary>ReduceAndCrop fills the size and cuts off the rest.</summary>
    public enum ThumbnailFormat { ReduceAndCrop }

    public class Thumbnail
    {
        internal Thumbnail(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    public class ImageGalleryHandler : IEntityProvider
    {
        internal readonly EntityList<ImageGallery> Galleries = new EntityList<ImageGallery>();
        private readonly EntityList<Image> _images = new EntityList<Image>();
        private readonly EntityList<ImageComment> _comments = new EntityList<ImageComment>();

        public static readonly ImageGalleryHandler Instance = new ImageGalleryHandler();

        public ImageGallery AddImageGallery(ImageGallery gallery)
        {
            Store.EnsureSaved(gallery.Parent);
            gallery.SaveMetadata();
            return Galleries.Add(gallery);
        }

        public void UpdateImageGallery(ImageGallery gallery)
        {
            gallery.SaveMetadata();
            Galleries.Update(gallery);
        }

        /// <summary>Stores the image; it must belong to a stored gallery.</summary>
        public Image AddImage(Image image)
        {
            if (image.ImageGallery == null || image.ImageGallery.ID == -1)
            {
                throw new Common.Exceptions.FrameworkException("An image must belong to a stored gallery.");
            }
            Store.EnsureSaved(image.Author);
            image.SaveMetadata();
            return _images.Add(image);
        }

        public Image GetImage(int id)
        {
            return _images.Find<ImageCollection>(i => i.ID == id).FirstOrDefault();
        }

        /// <summary>Removes the image with its comments.</summary>
        public void RemoveImage(Image image)
        {
            _comments.Remove(c => c.Image.ID == image.ID);
            _images.Remove(i => i.ID == image.ID);
        }

        /// <summary>The images of the galleries with the statuses, in the order asked for.</summary>
        public ImageCollection GetImages(ImageGalleryCollection galleries, int page, int pageSize, EntityStatus status, out int totalItems, params ImageSortOrder[] order)
        {
            var ids = new HashSet<int>(galleries.Where(g => g != null).Select(g => g.ID));
            IEnumerable<Image> images = _images.Find<ImageCollection>(i => ids.Contains(i.ImageGallery.ID) && (i.Status & status) != 0);
            foreach (var sortOrder in Enumerable.Reverse(order ?? new ImageSortOrder[0]))
            {
                images = sortOrder.Apply(images, (i, field) => field == ImageSortField.EffectiveDate ? i.EffectiveDate : i.Created);
            }
            var list = images.ToList();
            totalItems = list.Count;
            var result = new ImageCollection();
            result.AddRange(list.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize));
            return result;
        }

        /// <summary>A thumbnail of the image at the size, written once to ~/ImageGallery/ as a PNG file: the image scaled to cover the size, centred and cropped.</summary>
        public Thumbnail GetThumbnail(Image image, int width, int height, ThumbnailFormat format)
        {
            string name = string.Format("{0:N}_{1}x{2}_{3}.png", image.UniqueID, width, height, format);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageGallery");
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(folder);
                using (var source = new Bitmap(new MemoryStream(image.Data)))
                using (var thumbnail = new Bitmap(width, height))
                using (var graphics = Graphics.FromImage(thumbnail))
                {
                    double scale = Math.Max((double)width / source.Width, (double)height / source.Height);
                    int w = Math.Max(1, (int)Math.Ceiling(source.Width * scale)), h = Math.Max(1, (int)Math.Ceiling(source.Height * scale));
                    graphics.DrawImage(source, (width - w) / 2, (height - h) / 2, w, h);
                    thumbnail.Save(path, ImageFormat.Png);
                }
            }
            return new Thumbnail("/ImageGallery/" + name);
        }

        public ImageComment AddImageComment(ImageComment comment)
        {
            EntityValidator.ValidateIsCommittedEntity(comment.Image, "image");
            Store.EnsureSaved(comment.Author);
            return _comments.Add(comment);
        }

        public ImageComment GetImageComment(int id)
        {
            return _comments.Find<ImageCommentCollection>(c => c.ID == id).FirstOrDefault();
        }

        public void RemoveImageComment(ImageComment comment)
        {
            _comments.Remove(c => c.ID == comment.ID);
        }

        public ImageCommentCollection GetImageComments(Image image, EntityStatus status, int page, int pageSize, out int totalItems)
        {
            return _comments.Page<ImageCommentCollection>(c => c.Image.ID == image.ID && (c.Status & status) != 0, page, pageSize, out totalItems);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            if (entity is Image)
            {
                return AddImage((Image)entity);
            }
            return entity is ImageComment ? (IEntity)AddImageComment((ImageComment)entity) : AddImageGallery((ImageGallery)entity);
        }

        /// <summary>
        /// This stub always throws here instead of building a gallery, image or comment from the
        /// reader's current row as the library does.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}
