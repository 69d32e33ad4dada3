// Stand-in for Optimizely CMS's content repository: one in-memory store of content items, their language
// branches and versions, behind the loader, repository, version, publishing and language interfaces the add-on calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : class;
        T Get<T>(ContentReference contentLink, LoaderOptions options) where T : class;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : class;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions options) where T : class;
    }

    public interface IContentRepository
    {
        T CreateLanguageBranch<T>(ContentReference contentLink, LanguageSelector languageSelector) where T : class;
        ContentReference Save(IContent content, SaveAction action, AccessLevel access);
    }

    public interface IContentCacheRemover
    {
        void Remove(ContentReference contentLink);
    }

    public class InMemoryContentStore : IContentLoader, IContentRepository, IContentVersionRepository, IContentCacheRemover, IPublishedStateAssessor
    {
        private class Version
        {
            public int WorkId;
            public VersionStatus Status;
            public ContentData Content;
            public string SavedBy;
            public DateTime Saved;
            public bool CommonDraft;
        }

        private class Entry
        {
            public int Id;
            public string ProviderName;
            public string MasterLanguage;
            public List<Version> Versions = new List<Version>();
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
        private int lastWorkId;

        private static string LanguageOf(Version version)
        {
            return version.Content.Property.LanguageBranch;
        }

        private static ContentReference LinkOf(Entry entry, Version version)
        {
            return new ContentReference(entry.Id, version.WorkId, entry.ProviderName);
        }

        // The version a reader sees: the one the link names, else the published one of the language, else its common draft, else its latest.
        private Version Find(ContentReference link, string language, out Entry entry)
        {
            entry = null;
            if (link == null || !entries.TryGetValue(link.ID, out entry))
            {
                return null;
            }
            if (link.WorkID != 0)
            {
                return entry.Versions.FirstOrDefault(v => v.WorkId == link.WorkID);
            }
            // Content saved with no language (folders) reads the same in every language.
            var wanted = entry.MasterLanguage == null ? null : language ?? entry.MasterLanguage;
            var inLanguage = entry.Versions.Where(v => LanguageOf(v) == wanted).ToList();
            return inLanguage.FirstOrDefault(v => v.Status == VersionStatus.Published)
                ?? inLanguage.FirstOrDefault(v => v.CommonDraft)
                ?? inLanguage.LastOrDefault();
        }

        private static string LanguageOf(LoaderOptions options)
        {
            var language = options?.FirstOrDefault()?.Language?.Name;
            return string.IsNullOrEmpty(language) ? null : language;
        }

        private static T Copy<T>(Version version) where T : class
        {
            return version?.Content.CreateWritableClone() as T;
        }

        public T Get<T>(ContentReference contentLink) where T : class
        {
            return Get<T>(contentLink, null);
        }

        /// <summary>
        /// Returns null when nothing matches the link or the item is not a T, while Optimizely's
        /// loader throws, for a missing item a ContentNotFoundException. Every call here also
        /// returns a new writable copy, where Optimizely returns a read-only instance.
        /// </summary>
        public T Get<T>(ContentReference contentLink, LoaderOptions options) where T : class
        {
            lock (sync)
            {
                return Copy<T>(Find(contentLink, LanguageOf(options), out _));
            }
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : class
        {
            return GetChildren<T>(contentLink, null);
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, LoaderOptions options) where T : class
        {
            return All<T>(LanguageOf(options), c => c.ParentLink?.ID == contentLink.ID);
        }

        // The items that match, each copied only once it is chosen.
        internal IEnumerable<T> All<T>(string language, Func<ContentData, bool> match) where T : class
        {
            lock (sync)
            {
                return entries.Values.Select(e => Find(new ContentReference(e.Id), language, out _))
                    .Where(v => v != null && match(v.Content))
                    .Select(Copy<T>)
                    .Where(c => c != null)
                    .ToList();
            }
        }

        public T CreateLanguageBranch<T>(ContentReference contentLink, LanguageSelector languageSelector) where T : class
        {
            lock (sync)
            {
                var master = Find(new ContentReference(contentLink.ID), null, out var entry);
                var branch = (ContentData)master.Content.CreateWritableClone();
                branch.ContentLink = new ContentReference(entry.Id, 0, entry.ProviderName);
                branch.Name = null;
                branch.Property.LanguageBranch = languageSelector.LanguageBranch;
                foreach (var property in branch.Property.Where(p => p.IsLanguageSpecific))
                {
                    property.Value = null;
                }
                return branch as T;
            }
        }

        /// <summary>
        /// The access level is ignored here, while Optimizely's Save checks that the current user
        /// holds it and throws when they do not.
        /// </summary>
        public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
        {
            lock (sync)
            {
                var link = content.ContentLink;
                if (link == null || link.ID == 0 || !entries.TryGetValue(link.ID, out var entry))
                {
                    entry = new Entry { Id = entries.Count == 0 ? 1 : entries.Keys.Max() + 1, ProviderName = link?.ProviderName, MasterLanguage = content.Property.LanguageBranch };
                    entries.Add(entry.Id, entry);
                }
                var version = new Version
                {
                    WorkId = ++lastWorkId,
                    Status = action == SaveAction.Publish ? VersionStatus.Published : VersionStatus.CheckedOut,
                    Content = (ContentData)((ContentData)content).CreateWritableClone(),
                    SavedBy = PrincipalInfo.CurrentPrincipal.Identity?.Name ?? string.Empty,
                    Saved = DateTime.Now
                };
                if (version.Status == VersionStatus.Published)
                {
                    foreach (var published in entry.Versions.Where(v => v.Status == VersionStatus.Published && LanguageOf(v) == LanguageOf(version)))
                    {
                        published.Status = VersionStatus.PreviouslyPublished;
                        published.Content.ContentLink = LinkOf(entry, published);
                    }
                    if (version.Content is PageData page && page.StartPublish == null)
                    {
                        page.StartPublish = DateTime.Now;
                    }
                }
                version.Content.ContentLink = version.Status == VersionStatus.Published ? new ContentReference(entry.Id, 0, entry.ProviderName) : LinkOf(entry, version);
                entry.Versions.Add(version);
                content.ContentLink = LinkOf(entry, version);
                return content.ContentLink;
            }
        }

        public IEnumerable<ContentVersion> List(ContentReference contentLink)
        {
            lock (sync)
            {
                return entries.TryGetValue(contentLink.ID, out var entry) ? entry.Versions.Select(v => ToContentVersion(entry, v)).ToList() : new List<ContentVersion>();
            }
        }

        public ContentVersion LoadPublished(ContentReference contentLink, string language)
        {
            lock (sync)
            {
                var version = entries.TryGetValue(contentLink.ID, out var entry)
                    ? entry.Versions.FirstOrDefault(v => v.Status == VersionStatus.Published && LanguageOf(v) == language)
                    : null;
                return version == null ? null : ToContentVersion(entry, version);
            }
        }

        public void SetCommonDraft(ContentReference contentLink)
        {
            lock (sync)
            {
                var version = Find(contentLink, null, out var entry);
                if (version != null)
                {
                    foreach (var other in entry.Versions.Where(v => LanguageOf(v) == LanguageOf(version)))
                    {
                        other.CommonDraft = other == version;
                    }
                }
            }
        }

        public void Remove(ContentReference contentLink)
        {
            // Nothing is cached: every read comes from the store.
        }

        /// <summary>
        /// The status argument is ignored: the item counts as published when the version a reader
        /// gets for its link and language has the Published status, with no other check.
        /// </summary>
        public bool IsPublished(IContent content, PagePublishedStatus status)
        {
            lock (sync)
            {
                return Find(content.ContentLink, content.Property.LanguageBranch, out _)?.Status == VersionStatus.Published;
            }
        }

        private static ContentVersion ToContentVersion(Entry entry, Version version)
        {
            return new ContentVersion
            {
                ContentLink = LinkOf(entry, version),
                LanguageBranch = LanguageOf(version),
                Name = version.Content.Name,
                Status = version.Status,
                SavedBy = version.SavedBy,
                Saved = version.Saved
            };
        }
    }
}

namespace EPiServer.Core
{
    public class ContentAssetHelper
    {
        private readonly InMemoryContentStore loader;

        public ContentAssetHelper(InMemoryContentStore loader)
        {
            this.loader = loader;
        }

        public ContentAssetFolder GetAssetFolder(ContentReference contentLink)
        {
            return loader.All<ContentAssetFolder>(null, c => (c as ContentAssetFolder)?.OwnerLink?.ID == contentLink.ID).FirstOrDefault();
        }

        public IContent GetAssetOwner(ContentReference contentLink)
        {
            var parent = loader.Get<IContent>(loader.Get<IContent>(contentLink)?.ParentLink);
            return parent is ContentAssetFolder folder ? loader.Get<IContent>(folder.OwnerLink) : null;
        }
    }
}

namespace EPiServer.DataAbstraction
{
    /// <summary>
    /// Only three of Optimizely's version statuses; the real enum has more, such as CheckedIn and
    /// Rejected.
    /// </summary>
    public enum VersionStatus
    {
        CheckedOut,
        Published,
        PreviouslyPublished
    }

    public class ContentVersion
    {
        public ContentReference ContentLink { get; set; }
        public string LanguageBranch { get; set; }
        public string Name { get; set; }
        public VersionStatus Status { get; set; }
        public string SavedBy { get; set; }
        public DateTime Saved { get; set; }
    }

    public interface IContentVersionRepository
    {
        IEnumerable<ContentVersion> List(ContentReference contentLink);
        ContentVersion LoadPublished(ContentReference contentLink, string language);
        void SetCommonDraft(ContentReference contentLink);
    }

    public class LanguageBranch
    {
        public LanguageBranch(string language)
        {
            Culture = new CultureInfo(language);
        }

        public CultureInfo Culture { get; }
    }

    public interface ILanguageBranchRepository
    {
        IEnumerable<LanguageBranch> ListEnabled();
    }

    // The host's enabled languages, the first being the master language.
    public class LanguageBranchRepository : ILanguageBranchRepository
    {
        private readonly string[] languages;

        public LanguageBranchRepository(params string[] languages)
        {
            this.languages = languages;
        }

        public IEnumerable<LanguageBranch> ListEnabled()
        {
            return languages.Select(l => new LanguageBranch(l)).ToList();
        }
    }
}

namespace EPiServer.DataAccess
{
    /// <summary>
    /// Only two values, while Optimizely's SaveAction is a flags enum with more actions, such as
    /// CheckIn and Schedule.
    /// </summary>
    public enum SaveAction
    {
        Default,
        Publish
    }
}
