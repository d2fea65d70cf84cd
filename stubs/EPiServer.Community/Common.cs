// Stand-in for the community module's common framework (EPiServer.Common and its Data, Queries and
// Cache namespaces): entities kept in memory and saved to a file in App_Data, with only the members
// that the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EPiServer.Common.Attributes;
using EPiServer.Common.Categories;
using EPiServer.Common.Data;
using EPiServer.Common.Security;
using EPiServer.Common.Tags;

namespace EPiServer.Common
{
    public interface IEntity
    {
        int ID { get; }
        Guid UniqueID { get; }
    }

    [Flags]
    public enum EntityStatus
    {
        None = 0,
        Approved = 1,
        Pending = 2,
        Rejected = 4,
        Removed = 8,
        Published = Approved,
        Visible = Approved,
        Unapproved = Pending | Rejected,
        Enabled = Approved,
        Active = Approved | Pending | Rejected
    }

    /// <summary>An entity not yet stored has the ID -1; the handler that adds it gives it one.</summary>
    public abstract class EntityBase : IEntity, ICloneable
    {
        protected EntityBase() : this(-1) { }

        protected EntityBase(int id)
        {
            ID = id;
            UniqueID = Guid.NewGuid();
        }

        public int ID { get; internal set; }
        public Guid UniqueID { get; internal set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public abstract class FrameworkEntityBase : EntityBase, Cache.ICacheable
    {
        protected FrameworkEntityBase() { }
        protected FrameworkEntityBase(int id) : base(id) { }

        /// <summary>The key the entity is cached under: its type and ID.</summary>
        public virtual string[] CacheKey
        {
            get { return new[] { GetType().FullName, ID.ToString() }; }
        }
    }

    public class EntityCollection : List<IEntity> { }

    /// <summary>A link from one entity to another, such as the club that owns a blog or a gallery.</summary>
    public class EntityReference
    {
        public EntityReference(IEntity entity)
        {
            Entity = entity;
        }

        public IEntity Entity { get; private set; }

        public IEntity GetEntity()
        {
            return Entity;
        }
    }

    public abstract class FrameworkEntityStatusBase : FrameworkEntityBase
    {
        private EntityStatus _status = EntityStatus.Approved;

        public EntityStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }

    /// <summary>The base of the entities that carry attribute values, tags and categories.</summary>
    public abstract class ExtendableEntityBase : FrameworkEntityStatusBase, IAttributeExtendableEntity, ITaggableEntity, ICategorizableEntity
    {
        private Dictionary<string, List<object>> _attributeValues = new Dictionary<string, List<object>>();
        private EntityTagCollection _entityTags = new EntityTagCollection();
        private CategoryCollection _categories = new CategoryCollection();

        public AttributeCollection GetAttributes()
        {
            return AttributeHandler.Instance.GetAttributes(GetType());
        }

        /// <summary>The attribute of that name defined for the entity's type, or null.</summary>
        public IAttribute GetAttribute(string attributeName)
        {
            return GetAttributes().FirstOrDefault(a => a.Name == attributeName);
        }

        public IList<T> GetAttributeValues<T>(string attributeName)
        {
            List<object> values;
            return _attributeValues.TryGetValue(attributeName, out values) ? values.Cast<T>().ToList() : new List<T>();
        }

        /// <summary>The first value of the attribute, or the type's default when it has none.</summary>
        public T GetAttributeValue<T>(string attributeName)
        {
            return GetAttributeValues<T>(attributeName).FirstOrDefault();
        }

        /// <summary>A list or other sequence sets every value it holds; any other value sets that one value.</summary>
        public void SetAttributeValue<T>(string attributeName, T value)
        {
            var values = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : new object[] { value };
            _attributeValues[attributeName] = values.ToList();
        }

        public TagCollection Tags
        {
            get
            {
                var tags = new TagCollection();
                tags.AddRange(_entityTags.Select(t => t.Tag));
                return tags;
            }
        }

        public EntityTagCollection EntityTags
        {
            get { return _entityTags; }
        }

        public CategoryCollection Categories
        {
            get { return _categories; }
        }

        public override object Clone()
        {
            var clone = (ExtendableEntityBase)base.Clone();
            clone._attributeValues = _attributeValues.ToDictionary(p => p.Key, p => p.Value.ToList());
            clone._entityTags = new EntityTagCollection();
            clone._entityTags.AddRange(_entityTags);
            clone._categories = new CategoryCollection();
            clone._categories.AddRange(_categories);
            return clone;
        }

        /// <summary>Stores the tags and categories that are not stored yet.</summary>
        internal void SaveMetadata()
        {
            foreach (var entityTag in _entityTags)
            {
                Store.EnsureSaved(entityTag.Tag);
            }
            foreach (var category in _categories)
            {
                Store.EnsureSaved(category);
            }
        }
    }

    public interface IAuthor : IEntity
    {
        string Name { get; }
        string Email { get; }
        string GetPresentationName(int maxLength, bool htmlEncode);
    }

    public abstract class AuthorBase : FrameworkEntityStatusBase, IAuthor
    {
        public abstract string Name { get; }
        public virtual string Email { get; set; }

        /// <summary>The name, cut to at most maxLength characters, HTML-encoded when asked.</summary>
        public string GetPresentationName(int maxLength, bool htmlEncode)
        {
            string name = Name ?? string.Empty;
            name = name.Length > maxLength ? name.Substring(0, maxLength) : name;
            return htmlEncode ? System.Web.HttpUtility.HtmlEncode(name) : name;
        }
    }

    /// <summary>An author who is not a user of the site.</summary>
    public class GuestAuthor : AuthorBase
    {
        private string _name;

        public GuestAuthor(string name)
        {
            _name = name;
        }

        public override string Name { get { return _name; } }
    }

    /// <summary>A user of the site writing under his own name.</summary>
    public class UserAuthor : AuthorBase
    {
        public UserAuthor(IUser user)
        {
            User = user;
        }

        public IUser User { get; private set; }

        public override string Name
        {
            get { return string.IsNullOrEmpty(User.Alias) ? User.UserName : User.Alias; }
        }

        public override string Email { get { return User.EMail; } }
    }

    /// <summary>A user of the site writing under a pseudonym.</summary>
    public class AnonymousAuthor : AuthorBase
    {
        private string _name;

        public AnonymousAuthor(IUser user, string name)
        {
            User = user;
            _name = name;
        }

        public IUser User { get; private set; }

        public override string Name { get { return _name; } }
    }

    public class AuthorCollection : Cache.CacheableCollectionBase<IAuthor, AuthorCollection> { }

    public class AuthorHandler : IEntityProvider
    {
        private readonly EntityList<IAuthor> _authors = new EntityList<IAuthor>();

        public static readonly AuthorHandler Instance = new AuthorHandler();

        /// <summary>The authors through which the user writes, of the given statuses.</summary>
        public AuthorCollection GetAuthors(IUser user, EntityStatus status)
        {
            return _authors.Find<AuthorCollection>(a => UserOf(a) != null && UserOf(a).ID == user.ID && (((AuthorBase)a).Status & status) != 0);
        }

        /// <summary>Puts the new author in the old one's place (or just stores it when there is no old one) and returns it stored.</summary>
        public IAuthor ChangeAuthor(IAuthor oldAuthor, IAuthor newAuthor)
        {
            if (oldAuthor != null && oldAuthor.ID > 0)
            {
                _authors.Remove(a => a.ID == oldAuthor.ID);
            }
            return newAuthor.ID > 0 ? newAuthor : AddAuthor(newAuthor);
        }

        public IAuthor AddAuthor(IAuthor author)
        {
            Store.EnsureSaved(UserOf(author));
            return _authors.Add(author);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddAuthor((IAuthor)entity);
        }


        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }

        private static IUser UserOf(IAuthor author)
        {
            var userAuthor = author as UserAuthor;
            return userAuthor != null ? userAuthor.User : author is AnonymousAuthor ? ((AnonymousAuthor)author).User : null;
        }
    }

    /// <summary>Tells which entity types of the module carry a feature, such as attributes or tags.</summary>
    public static class ImplementationModule
    {
        public static IEnumerable<Type> GetExtendableTypes(Type featureInterface)
        {
            return typeof(ImplementationModule).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && featureInterface.IsAssignableFrom(t)).ToList();
        }
    }

    /// <summary>The stored entities of one kind, in the order they were added; kept in the store file under the kind's name.</summary>
    internal sealed class EntityList<T> where T : class, IEntity
    {
        /// <summary>Read from the store when used, not when the handler is made (the store's folder may not be known yet).</summary>
        private Stored Data { get { return Store.Get<Stored>(typeof(T).FullName); } }

        internal sealed class Stored
        {
            public readonly List<T> Items = new List<T>();
            public int LastId;
        }

        public T Add(T entity)
        {
            lock (Store.Sync)
            {
                ((EntityBase)(object)entity).ID = ++Data.LastId;
                Data.Items.Add(entity);
                Store.Save();
            }
            return entity;
        }

        public void Update(T entity)
        {
            lock (Store.Sync)
            {
                int index = Data.Items.FindIndex(e => e.ID == entity.ID);
                if (index < 0)
                {
                    throw new ArgumentException("No stored entity has the ID " + entity.ID + ".");
                }
                Data.Items[index] = entity;
                Store.Save();
            }
        }

        public void Remove(Func<T, bool> match)
        {
            lock (Store.Sync)
            {
                Data.Items.RemoveAll(e => match(e));
                Store.Save();
            }
        }

        public TCollection Find<TCollection>(Func<T, bool> match) where TCollection : ICollection<T>, new()
        {
            var result = new TCollection();
            lock (Store.Sync)
            {
                foreach (var item in Data.Items.Where(match))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>One page of the matching entities (pages count from 1), and how many match in all.</summary>
        public TCollection Page<TCollection>(Func<T, bool> match, int page, int pageSize, out int totalItems) where TCollection : ICollection<T>, new()
        {
            var all = Find<List<T>>(match);
            totalItems = all.Count;
            var result = new TCollection();
            foreach (var item in all.Skip((int)Math.Min(int.MaxValue, (page - 1) * (long)pageSize)).Take(pageSize))
            {
                result.Add(item);
            }
            return result;
        }
    }

    /// <summary>
    /// The module's stored data: every entity list and the few other stored collections, by name, in
    /// memory and written as one object graph to App_Data/community-store.bin after each change, read
    /// back when first used in a new application domain. The folder is the domain's DataDirectory (or
    /// App_Data under a web application's root); without either the data stays in memory only.
    /// </summary>
    internal static class Store
    {
        internal static readonly object Sync = new object();
        private static Dictionary<string, object> _data;

        private static string FilePath
        {
            get
            {
                string folder = AppDomain.CurrentDomain.GetData("DataDirectory") as string
                    ?? (System.Web.Hosting.HostingEnvironment.IsHosted ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data") : null);
                return folder == null ? null : Path.Combine(folder, "community-store.bin");
            }
        }

        /// <summary>The stored object of that name, loaded from the file on first use, or a new one.</summary>
        public static TStored Get<TStored>(string name) where TStored : class, new()
        {
            lock (Sync)
            {
                if (_data == null)
                {
                    string file = FilePath;
                    _data = file != null && File.Exists(file) && new FileInfo(file).Length > 0
                        ? (Dictionary<string, object>)Formatter().Deserialize(new MemoryStream(File.ReadAllBytes(file)))
                        : new Dictionary<string, object>();
                }
                object stored;
                if (!_data.TryGetValue(name, out stored))
                {
                    _data[name] = stored = new TStored();
                }
                return (TStored)stored;
            }
        }

        /// <summary>Writes all the stored data to the file.</summary>
        public static void Save()
        {
            lock (Sync)
            {
                string file = FilePath;
                if (file == null || _data == null)
                {
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                {
                    Formatter().Serialize(stream, _data);
                }
            }
        }

        /// <summary>A binary formatter that also writes objects of types not marked serializable, field by field.</summary>
        private static BinaryFormatter Formatter()
        {
            return new BinaryFormatter { SurrogateSelector = new FieldSurrogateSelector() };
        }

        private sealed class FieldSurrogateSelector : ISurrogateSelector, ISerializationSurrogate
        {
            private readonly ISerializationSurrogate _surrogate;

            /// <summary>The surrogate is wrapped so that objects referring to each other in a cycle read back.</summary>
            public FieldSurrogateSelector()
            {
                _surrogate = FormatterServices.GetSurrogateForCyclicalReference(this);
            }

            public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                selector = this;
                return type.IsSerializable ? null : _surrogate;
            }

            public void ChainSelector(ISurrogateSelector selector) { throw new NotSupportedException(); }

            public ISurrogateSelector GetNextSelector() { return null; }

            private static IEnumerable<FieldInfo> Fields(Type type)
            {
                for (; type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        yield return field;
                    }
                }
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (var field in Fields(obj.GetType()))
                {
                    info.AddValue(field.DeclaringType.FullName + ":" + field.Name, field.GetValue(obj), field.FieldType);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (var field in Fields(obj.GetType()))
                {
                    field.SetValue(obj, info.GetValue(field.DeclaringType.FullName + ":" + field.Name, field.FieldType));
                }
                return obj;
            }
        }

        /// <summary>Adds an entity that has no ID yet through the provider of its type.</summary>
        public static void EnsureSaved(IEntity entity)
        {
            if (entity != null && entity.ID == -1)
            {
                EntityProviderHandler.Instance.GetEntityProvider(entity.GetType()).AddEntityInstance(entity);
            }
        }
    }
}

namespace EPiServer.Common.Data
{
    public interface IEntityProvider
    {
        IEntity AddEntityInstance(IEntity entity);

        /// <summary>Builds an entity from a row that a stored procedure returned (the module's own entities live in memory and refuse).</summary>
        object GetEntityInstance(Type type, System.Data.Common.DbDataReader reader);
    }

    /// <summary>Finds the handler that stores each type of entity.</summary>
    public class EntityProviderHandler
    {
        private readonly Dictionary<Type, IEntityProvider> _providers = new Dictionary<Type, IEntityProvider>();

        public static readonly EntityProviderHandler Instance = new EntityProviderHandler();

        private EntityProviderHandler()
        {
            _providers[typeof(User)] = SecurityHandler.Instance;
            _providers[typeof(Group)] = SecurityHandler.Instance;
            _providers[typeof(AuthorBase)] = AuthorHandler.Instance;
            _providers[typeof(Tag)] = TagHandler.Instance;
            _providers[typeof(PredefinedTag)] = TagHandler.Instance;
            _providers[typeof(Category)] = CategoryHandler.Instance;
            _providers[typeof(Attributes.Attribute)] = AttributeHandler.Instance;
            _providers[typeof(Community.Blog.Blog)] = Community.Blog.BlogHandler.Instance;
            _providers[typeof(Community.Blog.Entry)] = Community.Blog.BlogHandler.Instance;
            _providers[typeof(Community.Blog.EntryComment)] = Community.Blog.BlogHandler.Instance;
            _providers[typeof(Community.Club.Club)] = Community.Club.ClubHandler.Instance;
            _providers[typeof(Community.Poll.Poll)] = Community.Poll.PollHandler.Instance;
            _providers[typeof(Community.ImageGallery.ImageGallery)] = Community.ImageGallery.ImageGalleryHandler.Instance;
            _providers[typeof(Community.ImageGallery.Image)] = Community.ImageGallery.ImageGalleryHandler.Instance;
            _providers[typeof(Community.ImageGallery.ImageComment)] = Community.ImageGallery.ImageGalleryHandler.Instance;
            _providers[typeof(Community.Calendar.Calendar)] = Community.Calendar.CalendarHandler.Instance;
            _providers[typeof(Community.Calendar.Event)] = Community.Calendar.CalendarHandler.Instance;
            _providers[typeof(Community.Calendar.Registration)] = Community.Calendar.CalendarHandler.Instance;
        }

        /// <summary>
        /// The provider of the type or of its nearest base type that has one; for a type of another
        /// assembly, the provider that assembly defines (a class with a static GetProviderInstance()).
        /// </summary>
        public IEntityProvider GetEntityProvider(Type entityType)
        {
            for (Type type = entityType; type != null; type = type.BaseType)
            {
                IEntityProvider provider;
                if (_providers.TryGetValue(type, out provider))
                {
                    return provider;
                }
            }
            Type[] types;
            try
            {
                types = entityType.Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var own = types.FirstOrDefault(t => typeof(IEntityProvider).IsAssignableFrom(t) && t.GetMethod("GetProviderInstance", Type.EmptyTypes) != null);
            if (own != null)
            {
                return (IEntityProvider)own.GetMethod("GetProviderInstance", Type.EmptyTypes).Invoke(null, null);
            }
            throw new NotSupportedException("No entity provider is registered for " + entityType.FullName + ".");
        }

        /// <summary>The name under which a type is written, read back with Type.GetType.</summary>
        public string GetTypeName(Type type)
        {
            return type.FullName;
        }
    }
}

namespace EPiServer.Common.Queries
{
    /// <summary>A query selects stored entities; a query with no criteria set selects them all.</summary>
    public abstract class QueryBase
    {
        protected internal abstract IEnumerable Execute();
    }

    public class QueryHandler
    {
        public static readonly QueryHandler Instance = new QueryHandler();

        public TCollection GetQueryResult<T, TCollection>(QueryBase query) where TCollection : ICollection<T>, new()
        {
            var result = new TCollection();
            foreach (T item in query.Execute())
            {
                result.Add(item);
            }
            return result;
        }

        /// <summary>Query results are not cached here, so there is nothing to remove.</summary>
        public void RemoveQueryResultCache(QueryBase query)
        {
        }
    }
}

namespace EPiServer.Common.Cache
{
    public class CacheableCollectionBase<T, TCollection> : List<T>
    {
    }
}
