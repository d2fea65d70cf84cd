// Stand-in for the community module's metadata (EPiServer.Common.Attributes, .Categories and .Tags):
// attribute definitions with their choices, categories in a tree, tags and predefined tags, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Common.Cache;
using EPiServer.Common.Data;

namespace EPiServer.Common.Attributes
{
    public interface IAttributeExtendableEntity : IEntity
    {
        AttributeCollection GetAttributes();
        IAttribute GetAttribute(string attributeName);
        T GetAttributeValue<T>(string attributeName);
        IList<T> GetAttributeValues<T>(string attributeName);
        void SetAttributeValue<T>(string attributeName, T value);
    }

    /// <summary>The type of the values an attribute holds.</summary>
    public class AttributeDataType
    {
        public AttributeDataType(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    public interface IAttribute : IEntity
    {
        string Name { get; }
        Type EntityType { get; }
        AttributeDataType DataType { get; }
        AttributeValueChoiceCollection Choices { get; }
    }

    /// <summary>An attribute that entities of one type may carry.</summary>
    public class Attribute : FrameworkEntityBase, IAttribute
    {
        private AttributeValueChoiceCollection _choices = new AttributeValueChoiceCollection();

        public Attribute(string name, Type entityType, Type dataType)
        {
            Name = name;
            EntityType = entityType;
            DataType = new AttributeDataType(dataType);
        }

        public string Name { get; private set; }
        public Type EntityType { get; private set; }
        public AttributeDataType DataType { get; private set; }
        public AttributeValueChoiceCollection Choices { get { return _choices; } }

        public override object Clone()
        {
            var clone = (Attribute)base.Clone();
            clone._choices = new AttributeValueChoiceCollection();
            clone._choices.AddRange(_choices);
            return clone;
        }
    }

    public interface IAttributeValueChoice
    {
        string Text { get; }
        IAttribute Attribute { get; }
        T GetValue<T>();
    }

    /// <summary>One of the values that an attribute offers to choose from.</summary>
    public class AttributeValueChoice : IAttributeValueChoice
    {
        private readonly object _value;

        public AttributeValueChoice(IAttribute attribute, string text, object value)
        {
            Attribute = attribute;
            Text = text;
            _value = value;
        }

        public string Text { get; private set; }
        public IAttribute Attribute { get; private set; }

        public T GetValue<T>()
        {
            return (T)_value;
        }
    }

    public class AttributeValueChoiceCollection : List<IAttributeValueChoice> { }

    public class AttributeCollection : CacheableCollectionBase<IAttribute, AttributeCollection> { }

    public class AttributeHandler : IEntityProvider
    {
        private readonly EntityList<IAttribute> _attributes = new EntityList<IAttribute>();

        public static readonly AttributeHandler Instance = new AttributeHandler();

        /// <summary>The attributes defined for exactly this entity type.</summary>
        public AttributeCollection GetAttributes(Type entityType)
        {
            return _attributes.Find<AttributeCollection>(a => a.EntityType == entityType);
        }

        public IAttribute AddAttribute(IAttribute attribute)
        {
            return _attributes.Add(attribute);
        }

        public void UpdateAttribute(IAttribute attribute)
        {
            _attributes.Update(attribute);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddAttribute((IAttribute)entity);
        }


        /// <summary>
        /// The real handler builds an entity from the current row of the data reader it is given;
        /// this stub always throws NotSupportedException, because its attributes are kept only in
        /// memory.
        /// </summary>
        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}

namespace EPiServer.Common.Categories
{
    public interface ICategory : IEntity
    {
        string Name { get; }
        ICategory Parent { get; }
        CategoryCollection Children { get; }
    }

    public class Category : FrameworkEntityBase, ICategory
    {
        public Category(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public ICategory Parent { get; set; }

        /// <summary>The stored categories whose parent this is.</summary>
        public CategoryCollection Children
        {
            get { return ID == -1 ? new CategoryCollection() : CategoryHandler.Instance.GetCategories(this); }
        }
    }

    public class CategoryCollection : CacheableCollectionBase<ICategory, CategoryCollection> { }

    public interface ICategorizableEntity : IEntity
    {
        CategoryCollection Categories { get; }
    }

    public class CategoryHandler : IEntityProvider
    {
        private readonly EntityList<ICategory> _categories = new EntityList<ICategory>();

        public static readonly CategoryHandler Instance = new CategoryHandler();

        /// <summary>The categories at the top of the tree.</summary>
        public CategoryCollection GetCategories()
        {
            return _categories.Find<CategoryCollection>(c => c.Parent == null);
        }

        public ICategory GetCategory(int id)
        {
            return _categories.Find<CategoryCollection>(c => c.ID == id).FirstOrDefault();
        }

        /// <summary>The first category of that name, at any depth.</summary>
        public ICategory GetCategory(string name)
        {
            return _categories.Find<CategoryCollection>(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public CategoryCollection GetCategories(ICategory parent)
        {
            return _categories.Find<CategoryCollection>(c => c.Parent != null && c.Parent.ID == parent.ID);
        }

        /// <summary>Stores the category, and first its parent when that is not stored yet.</summary>
        public ICategory AddCategory(ICategory category)
        {
            Store.EnsureSaved(category.Parent);
            return _categories.Add(category);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return AddCategory((ICategory)entity);
        }


        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}

namespace EPiServer.Common.Tags
{
    using EPiServer.Common.Categories;

    public interface ITag : IEntity
    {
        string Name { get; }
    }

    public class Tag : FrameworkEntityBase, ITag
    {
        public Tag(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class TagCollection : CacheableCollectionBase<ITag, TagCollection> { }

    /// <summary>A tag put on an entity, with the author who put it there.</summary>
    public class EntityTag
    {
        public EntityTag(ITag tag, IEntity entity, IAuthor tagger)
        {
            Tag = tag;
            Entity = entity;
            Tagger = tagger;
        }

        public ITag Tag { get; private set; }
        public IEntity Entity { get; private set; }
        public IAuthor Tagger { get; private set; }
    }

    public class EntityTagCollection : List<EntityTag> { }

    public interface ITaggableEntity : IEntity
    {
        TagCollection Tags { get; }
        EntityTagCollection EntityTags { get; }
    }

    public interface IPredefinedTag : IEntity
    {
        ITag Tag { get; }
        CategoryCollection Categories { get; }
        Type Type { get; }
    }

    /// <summary>A tag offered for entities of one type.</summary>
    public class PredefinedTag : FrameworkEntityBase, IPredefinedTag
    {
        private CategoryCollection _categories = new CategoryCollection();

        public PredefinedTag(ITag tag, Type type)
        {
            Tag = tag;
            Type = type;
        }

        public ITag Tag { get; private set; }
        public Type Type { get; private set; }
        public CategoryCollection Categories { get { return _categories; } }

        public override object Clone()
        {
            var clone = (PredefinedTag)base.Clone();
            clone._categories = new CategoryCollection();
            clone._categories.AddRange(_categories);
            return clone;
        }
    }

    public class PredefinedTagCollection : CacheableCollectionBase<IPredefinedTag, PredefinedTagCollection> { }

    public class TagHandler : IEntityProvider
    {
        private readonly EntityList<ITag> _tags = new EntityList<ITag>();
        private readonly EntityList<IPredefinedTag> _predefinedTags = new EntityList<IPredefinedTag>();

        public static readonly TagHandler Instance = new TagHandler();

        /// <summary>The stored tag of that name, or null.</summary>
        public Tag GetTag(string name)
        {
            return (Tag)_tags.Find<TagCollection>(t => t.Name == name).FirstOrDefault();
        }

        public ITag AddTag(ITag tag)
        {
            return _tags.Add(tag);
        }

        /// <summary>The predefined tags of a type; a category or a name prefix, when given, narrows them.</summary>
        public PredefinedTagCollection GetPredefinedTags(Type type, ICategory category, string namePrefix)
        {
            return _predefinedTags.Find<PredefinedTagCollection>(p => p.Type == type
                && (category == null || p.Categories.Any(c => c.ID == category.ID))
                && (namePrefix == null || p.Tag.Name.StartsWith(namePrefix, StringComparison.OrdinalIgnoreCase)));
        }

        public IPredefinedTag AddPredefinedTag(IPredefinedTag predefinedTag)
        {
            Store.EnsureSaved(predefinedTag.Tag);
            return _predefinedTags.Add(predefinedTag);
        }

        public void UpdatePredefinedTag(IPredefinedTag predefinedTag)
        {
            foreach (var category in predefinedTag.Categories)
            {
                Store.EnsureSaved(category);
            }
            _predefinedTags.Update(predefinedTag);
        }

        IEntity IEntityProvider.AddEntityInstance(IEntity entity)
        {
            return entity is ITag ? (IEntity)AddTag((ITag)entity) : AddPredefinedTag((IPredefinedTag)entity);
        }


        object IEntityProvider.GetEntityInstance(Type type, System.Data.Common.DbDataReader reader) { throw new NotSupportedException(); }
    }
}
