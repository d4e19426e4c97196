/*
 * Stand-in for the CMS (the host program, namespaces EPiServer.*), which cannot be had here: only the
 * types and members that the library calls, in their plainest form. The working parts (content store,
 * cache, principal accessor) are in ContentStore.cs, ObjectInstanceCache.cs and PrincipalAccessor.cs.
 */
using System.Globalization;
using EPiServer.Core;

namespace EPiServer
{
    public class Url
    {
    }

    public interface IContentLoader
    {
        IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, CultureInfo language);

        bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData;
    }
}

namespace EPiServer.Core
{
    public interface IContentData
    {
    }

    public interface IContent : IContentData
    {
        string Name { get; set; }

        Guid ContentGuid { get; set; }

        ContentReference ContentLink { get; set; }
    }

    public interface ILocalizable
    {
        CultureInfo Language { get; set; }
    }

    public interface IChangeTrackable
    {
    }

    public interface IVersionable
    {
    }

    public interface ILocale
    {
    }

    public interface IContentCacheKeyCreator
    {
        string VersionKey { get; }
    }

    public class ContentReference
    {
        /// <summary>
        /// ID, WorkID and ProviderName can only be set through this constructor here, while the
        /// CMS's ContentReference also has setters for them.
        /// </summary>
        public ContentReference(int id, int workId = 0, string? providerName = null)
        {
            ID = id;
            WorkID = workId;
            ProviderName = providerName;
        }

        public int ID { get; }

        public int WorkID { get; }

        public string? ProviderName { get; }

        public ContentReference ToReferenceWithoutVersion() => new(ID, 0, ProviderName);

        public override bool Equals(object? obj) =>
            obj is ContentReference other && other.ID == ID && other.WorkID == WorkID && other.ProviderName == ProviderName;

        public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName);

        public override string ToString() =>
            ID + (WorkID != 0 ? "_" + WorkID : "") + (ProviderName != null ? "_" + ProviderName : "");
    }

    public class XhtmlString
    {
    }

    public class ContentArea
    {
    }

    public class ContentAreaItem
    {
    }

    public enum PropertyDataType
    {
        Number
    }

    /// <summary>
    /// Name, ContentLink, Language and Changed are plain auto-properties here, while the CMS's
    /// PageData reads and writes these values through its property collection.
    /// </summary>
    public class PageData : IContent, ILocalizable, ILocale, IChangeTrackable, IVersionable, EPiServer.Web.Routing.IRoutable
    {
        public virtual string Name { get; set; } = "";

        public virtual Guid ContentGuid { get; set; }

        public virtual ContentReference ContentLink { get; set; } = new(0);

        public virtual CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;

        public virtual DateTime Changed { get; set; }
    }

    public class BlockData : IContentData
    {
    }

    /// <summary>
    /// Unlike the CMS's MediaData, which stores its values in a property collection, this stub
    /// keeps Name, ContentGuid, ContentLink and Language in plain auto-properties.
    /// </summary>
    public class MediaData : IContent, ILocalizable, IChangeTrackable
    {
        public virtual string Name { get; set; } = "";

        public virtual Guid ContentGuid { get; set; }

        public virtual ContentReference ContentLink { get; set; } = new(0);

        public virtual CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;
    }

    public class ImageData : MediaData
    {
    }

    public class VideoData : MediaData
    {
    }
}

namespace EPiServer.Core.Internal
{
    // Imported by the library; nothing in it is used.
    internal static class NamespaceMarker
    {
    }
}

namespace EPiServer.Data
{
    // Imported by the library; nothing in it is used.
    internal static class NamespaceMarker
    {
    }
}

namespace EPiServer.ServiceLocation
{
    // Imported by the library; nothing in it is used.
    internal static class NamespaceMarker
    {
    }
}

namespace EPiServer.Web
{
    public class PermanentLinkMap
    {
        public PermanentLinkMap(Guid guid, Core.ContentReference contentReference)
        {
            Guid = guid;
            ContentReference = contentReference;
        }

        public Guid Guid { get; }

        public Core.ContentReference ContentReference { get; }
    }

    public interface IPermanentLinkMapper
    {
        IEnumerable<PermanentLinkMap> Find(IEnumerable<Guid> guids);
    }
}

namespace EPiServer.Web.Routing
{
    public interface IRoutable
    {
    }
}

namespace EPiServer.VisualBuilder
{
    public class ExperienceData : Core.PageData
    {
    }
}

namespace EPiServer.SpecializedProperties
{
    public class LinkItem
    {
    }

    public class LinkItemCollection
    {
    }
}

namespace EPiServer.DataAbstraction
{
    public enum IndexingType
    {
        Default = 0,
        Disabled,
        Queryable,
        Searchable,
        Analyzed,
        NoIndex
    }

    public class PropertyDefinition
    {
        public string Name { get; set; } = "";

        public IndexingType? IndexingType { get; set; }
    }

    public class ContentType
    {
        public IList<PropertyDefinition> PropertyDefinitions { get; } = new List<PropertyDefinition>();
    }

    public interface IContentTypeRepository
    {
        ContentType? Load(Type modelType);
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexingTypeAttribute : Attribute
    {
        public IndexingTypeAttribute(DataAbstraction.IndexingType indexingType)
        {
            IndexingType = indexingType;
        }

        public DataAbstraction.IndexingType IndexingType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SearchableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
    }
}

namespace EPiServer.Security
{
    public interface IPrincipalAccessor
    {
        System.Security.Principal.IPrincipal? Principal { get; set; }
    }
}

namespace EPiServer.Framework.Cache
{
    public enum CacheTimeoutType
    {
        Sliding,
        Absolute
    }

    public class CacheEvictionPolicy
    {
        public CacheEvictionPolicy(TimeSpan expiration, CacheTimeoutType timeoutType, string[] masterKeys)
        {
            Expiration = expiration;
            TimeoutType = timeoutType;
            MasterKeys = masterKeys;
        }

        public TimeSpan Expiration { get; }

        public CacheTimeoutType TimeoutType { get; }

        public string[] MasterKeys { get; }
    }

    public interface IObjectInstanceCache
    {
        object? Get(string key);

        void Insert(string key, object value, CacheEvictionPolicy evictionPolicy);

        void Remove(string key);
    }
}
