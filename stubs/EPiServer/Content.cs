// Stand-in for Optimizely CMS content: references, content items, properties and the loader options.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EPiServer.Core
{
    /// <summary>
    /// Equals and == are not overridden, so two references are equal here only if they are the same
    /// object. Optimizely's ContentReference compares by value, so references built from the same
    /// values are equal there.
    /// </summary>
    public class ContentReference
    {
        public ContentReference(int id, int workId = 0, string providerName = null)
        {
            ID = id;
            WorkID = workId;
            ProviderName = string.IsNullOrEmpty(providerName) ? null : providerName;
        }

        public ContentReference(string link)
        {
            var parsed = Parse(link);
            ID = parsed.ID;
            WorkID = parsed.WorkID;
            ProviderName = parsed.ProviderName;
        }

        public static ContentReference RootPage { get; set; }
        public static ContentReference GlobalBlockFolder { get; set; }

        public int ID { get; }
        public int WorkID { get; }
        public string ProviderName { get; }

        // "5", "5_12" (with a work id), "5__CatalogContent" (with a provider) or "5_12_CatalogContent"
        public static ContentReference Parse(string link)
        {
            var parts = (link ?? string.Empty).Split('_');
            if (!int.TryParse(parts[0], out var id))
            {
                throw new FormatException($"'{link}' is not a content reference.");
            }
            var workId = parts.Length > 1 && parts[1].Length > 0 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
            return new ContentReference(id, workId, parts.Length > 2 ? parts[2] : null);
        }

        public override string ToString()
        {
            var text = ID.ToString(CultureInfo.InvariantCulture);
            if (WorkID != 0 || ProviderName != null)
            {
                text += "_" + (WorkID != 0 ? WorkID.ToString(CultureInfo.InvariantCulture) : string.Empty);
            }
            return ProviderName != null ? text + "_" + ProviderName : text;
        }
    }

    public interface IContent
    {
        string Name { get; set; }
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        bool IsDeleted { get; set; }
        PropertyDataCollection Property { get; }
    }

    public interface ILocalizable
    {
    }

    public class ContentData : IContent, ILocalizable
    {
        public string Name { get; set; }
        public ContentReference ContentLink { get; set; }
        public ContentReference ParentLink { get; set; }
        public bool IsDeleted { get; set; }
        public PropertyDataCollection Property { get; private set; } = new PropertyDataCollection();

        // A copy that shares no mutable value with this item.
        public virtual object CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            clone.Property = new PropertyDataCollection { LanguageBranch = Property.LanguageBranch };
            foreach (var property in Property)
            {
                clone.Property.Add(property.CreateWritableClone());
            }
            return clone;
        }
    }

    public class PageData : ContentData
    {
        public DateTime? StartPublish { get; set; }
        public string PageTypeName { get; set; }
        public string LinkURL { get; set; }
        public string URLSegment { get; set; }
    }

    public class BlockData : ContentData
    {
    }

    public class ContentFolder : ContentData
    {
    }

    // The folder of a page's or block's own assets: OwnerLink names the item that owns it.
    public class ContentAssetFolder : ContentFolder
    {
        public ContentReference OwnerLink { get; set; }
    }

    public class ContentArea
    {
        public List<ContentAreaItem> Items { get; set; } = new List<ContentAreaItem>();
    }

    public class ContentAreaItem
    {
        public ContentReference ContentLink { get; set; }
    }

    /// <summary>
    /// Concrete here and able to hold a value of any type named by PropertyValueType, whereas
    /// Optimizely's PropertyData is abstract, with a subclass for each kind of value.
    /// </summary>
    public class PropertyData
    {
        public PropertyData()
        {
        }

        public PropertyData(string name, Type valueType, object value = null, bool isLanguageSpecific = true)
        {
            Name = name;
            PropertyValueType = valueType;
            Value = value;
            IsLanguageSpecific = isLanguageSpecific;
        }

        public string Name { get; set; }
        public virtual object Value { get; set; }
        public bool IsDynamicProperty { get; set; }
        public bool IsLanguageSpecific { get; set; }
        public Type PropertyValueType { get; set; }

        public virtual PropertyData CreateWritableClone()
        {
            var clone = (PropertyData)MemberwiseClone();
            clone.Value = Value switch
            {
                ContentData content => content.CreateWritableClone(),
                string[] list => list.Clone(),
                ContentArea area => new ContentArea { Items = area.Items.Select(i => new ContentAreaItem { ContentLink = i.ContentLink }).ToList() },
                _ => Value
            };
            return clone;
        }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> properties = new List<PropertyData>();

        public string LanguageBranch { get; set; }

        public PropertyData this[string name] => properties.FirstOrDefault(p => p.Name == name);

        public IEnumerable<string> Keys => properties.Select(p => p.Name).ToList();

        public void Add(PropertyData property)
        {
            Remove(property.Name);
            properties.Add(property);
        }

        public void Remove(string name)
        {
            properties.RemoveAll(p => p.Name == name);
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LanguageLoaderOption
    {
        public CultureInfo Language { get; private set; }

        public static LanguageLoaderOption Specific(CultureInfo language)
        {
            return new LanguageLoaderOption { Language = language };
        }
    }

    public class LoaderOptions : IEnumerable<LanguageLoaderOption>
    {
        private readonly List<LanguageLoaderOption> options = new List<LanguageLoaderOption>();

        public void Add(LanguageLoaderOption option)
        {
            options.Add(option);
        }

        public IEnumerator<LanguageLoaderOption> GetEnumerator()
        {
            return options.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        public string LanguageBranch { get; }
    }

    public enum PagePublishedStatus
    {
        Published
    }

    public interface IPublishedStateAssessor
    {
        bool IsPublished(IContent content, PagePublishedStatus status);
    }
}

namespace EPiServer.SpecializedProperties
{
    /// <summary>
    /// Stores the markup as a plain string with PropertyValueType string, whereas Optimizely's
    /// PropertyXhtmlString holds an XhtmlString.
    /// </summary>
    public class PropertyXhtmlString : EPiServer.Core.PropertyData
    {
        public PropertyXhtmlString(string name, string value) : base(name, typeof(string), value)
        {
        }
    }
}
