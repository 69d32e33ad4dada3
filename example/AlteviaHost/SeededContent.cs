/*
 * Builds a small example site in the content repository taken from the service provider. Under a
 * root it saves a recycle bin holding a deleted page, a shared block folder with blocks and a
 * subfolder, a start page with child pages and an embedded block, an asset folder owned by the
 * About page, and a separate catalog tree. Each saved item goes through Publish, which needs the
 * repository field that Seed sets first. Parents are saved before their children, because each
 * child's ParentLink is the reference returned when its parent was saved. Seed also sets the
 * static RootPage and GlobalBlockFolder references, and it must run before CatalogRoot is read.
 */
using System;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.SpecializedProperties;
using Microsoft.Extensions.DependencyInjection;

namespace AlteviaHost
{
    /// <summary>
    /// Adds no members: the seeded values live only in each item's property collection.
    /// </summary>
    public class StandardPage : PageData
    {
    }

    public class TeaserBlock : BlockData
    {
    }

    // The example site's content, put into the CMS stand-in at start.
    public class SeededContent
    {
        /// <summary>
        /// Assigned at the start of Seed, so Publish only works once Seed has begun.
        /// </summary>
        private IContentRepository repository;

        public ContentReference CatalogRoot { get; private set; }

        public void Seed(IServiceProvider services)
        {
            repository = services.GetRequiredService<IContentRepository>();

            // The root is saved with no parent, and the reference it gets becomes the static
            // RootPage that later items use as their parent.
            ContentReference.RootPage = Publish(new PageData { PageTypeName = "SysRoot" }, "Root", null);
            var recycleBin = Publish(new PageData { PageTypeName = "SysRecycleBin" }, "Recycle Bin", ContentReference.RootPage);
            // A null language leaves the folder with no language branch, unlike the pages and
            // blocks, which are saved as "en".
            ContentReference.GlobalBlockFolder = Publish(new ContentFolder(), "For All Sites", ContentReference.RootPage, null);

            // The reference kept here is placed later in the start page's MainContentArea.
            var contactBlock = Publish(new TeaserBlock(), "Contact block", ContentReference.GlobalBlockFolder, "en", Text("Heading", "Contact us"), Xhtml("Body", "<p>Write to <b>us</b>.</p>"));
            var campaigns = Publish(new ContentFolder(), "Campaigns", ContentReference.GlobalBlockFolder, null);
            Publish(new TeaserBlock(), "Campaign block", campaigns, "en", Text("Heading", "Winter sale"), Xhtml("Body", "<p>Everything half price.</p>"));

            // A local block: it is never saved as an item of its own but becomes the value of the
            // start page's Teaser property, so its properties go straight into its collection.
            var localTeaser = new TeaserBlock();
            localTeaser.Property.Add(Text("Heading", "Welcome"));
            localTeaser.Property.Add(Xhtml("Body", "<p>Nice to see you.</p>"));
            var startPage = Publish(new StandardPage { URLSegment = "start", LinkURL = "/start" }, "Start", ContentReference.RootPage, "en",
                Text("Heading", "Hello world"),
                Xhtml("MainBody", "<p>The <em>start</em> page.</p>"),
                new PropertyData("Tags", typeof(string[]), new[] { "news", "home" }),
                new PropertyData("PageCode", typeof(string), "START-1", false),
                new PropertyData("Teaser", typeof(TeaserBlock), localTeaser),
                new PropertyData("MainContentArea", typeof(ContentArea), new ContentArea { Items = { new ContentAreaItem { ContentLink = contactBlock } } }));
            var aboutPage = Publish(new StandardPage { URLSegment = "about", LinkURL = "/about" }, "About us", startPage, "en", Text("Heading", "About us"), Xhtml("MainBody", "<p>Who we are.</p>"));
            Publish(new StandardPage { URLSegment = "news", LinkURL = "/news" }, "News", startPage, "en", Text("Heading", "News"), Xhtml("MainBody", "<p>What is new.</p>"));
            // Marked deleted and placed under the recycle bin, so it is an example of removed
            // content.
            var oldPage = new StandardPage { URLSegment = "old", LinkURL = "/old", IsDeleted = true };
            Publish(oldPage, "Old page", recycleBin, "en", Text("Heading", "Old"));

            // Has no parent; it is tied to the About page only through OwnerLink, which
            // ContentAssetHelper matches by ID.
            var aboutAssets = Publish(new ContentAssetFolder { OwnerLink = aboutPage }, "About us assets", null, null);
            Publish(new TeaserBlock(), "About teaser", aboutAssets, "en", Text("Heading", "Our team"));

            // A link with ID 0 makes the store create a new entry and copy the "CatalogContent"
            // provider name into every reference it returns, so the catalog items are given the
            // same kind of link.
            CatalogRoot = Publish(new ContentFolder { ContentLink = new ContentReference(0, 0, "CatalogContent") }, "Catalog Root", null, null);
            var catalog = Publish(new CatalogContent { ContentLink = new ContentReference(0, 0, "CatalogContent") }, "Fashion", CatalogRoot, "en", Text("Description", "Clothes for everyone"));
            Publish(new CatalogContent { ContentLink = new ContentReference(0, 0, "CatalogContent") }, "Shirts", catalog, "en", Text("Description", "Shirts of cotton"));
        }

        /// <summary>
        /// Names the item, sets its parent and language branch, adds the properties and saves it
        /// published with full access. A property whose name is already in the collection replaces
        /// the earlier one. The result is the reference the repository returns, which later calls
        /// use as a parent or link.
        /// </summary>
        private ContentReference Publish(ContentData content, string name, ContentReference parent, string language = "en", params PropertyData[] properties)
        {
            content.Name = name;
            content.ParentLink = parent;
            content.Property.LanguageBranch = language;
            foreach (var property in properties)
            {
                content.Property.Add(property);
            }
            return repository.Save(content, SaveAction.Publish, AccessLevel.FullAccess);
        }

        private static PropertyData Text(string name, string value)
        {
            return new PropertyData(name, typeof(string), value);
        }

        private static PropertyData Xhtml(string name, string value)
        {
            // Gives the markup the XHTML property type instead of the plain string property that
            // Text builds.
            return new PropertyXhtmlString(name, value);
        }
    }
}
