/*
 * Loads one content item from its reference string and summarizes it: numeric id, name, a coarse
 * content type, and one entry per stored version with language, status, saver and save time. The
 * constructor does all the work, using a loader and version repository taken from the service
 * locator during field initialization. Any failure, such as an unparsable reference or missing
 * content, escapes the constructor.
 */
using System;
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;

namespace SOLVOFEN.Client.Optimizely.Models
{
    public class ContentInfo: IContentInfo
    {
        private readonly IContentLoader loader = ServiceLocator.Current.GetInstance<IContentLoader>();
        private readonly IContentVersionRepository versionLoader = ServiceLocator.Current.GetInstance<IContentVersionRepository>();
        private IContent content;
        public ContentInfo(string idContent)
        {
            try
            {
                ContentReference contentReference = new ContentReference(idContent);
                Versions = new List<ContentInfoLanguageBranch>();
                content = loader.Get<IContent>(contentReference);
                ID = content.ContentLink.ID.ToString();
                Name = content.Name;
                // Page covers PageData and any type derived from it. Otherwise a provider name
                // containing "Catalog" marks catalog content, and everything else, whatever its
                // real type, is reported as Block.
                if (content.GetType().IsSubclassOf(typeof(PageData)) || content.GetType() == typeof(PageData))
                {
                    ContentType = "Page";
                }
                else if (content.ContentLink.ProviderName != null && content.ContentLink.ProviderName.Contains("Catalog"))
                {
                    ContentType = "Catalog";
                }
                else
                {
                    ContentType = "Block";
                }
                // Each listed version becomes one entry with its own link including the work id,
                // e.g. "12_345" for item 12, while ID above holds only "12".
                IEnumerable<ContentVersion> versions = versionLoader.List(content.ContentLink);
                foreach (ContentVersion version in versions)
                {
                    Versions.Add(
                        new ContentInfoLanguageBranch()
                        {
                            ID = version.ContentLink.ID,
                            Link = version.ContentLink.ToString(),
                            Language = version.LanguageBranch,
                            Name = version.Name,
                            Status = version.Status.ToString(),
                            SavedBy = version.SavedBy,
                            SavedOn = version.Saved
                        });
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public List<ContentInfoLanguageBranch> Versions { get; set; }
    }
}
