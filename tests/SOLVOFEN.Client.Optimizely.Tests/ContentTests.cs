using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Notification;
using Microsoft.Extensions.DependencyInjection;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.API.Requests;
using SOLVOFEN.Client.Optimizely.Models;
using Xunit;

namespace SOLVOFEN.Client.Optimizely.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other. Version counts and
    /// the notifier's last message read here are therefore not changed midway by another test.
    /// </summary>
    [Collection("host")]
    public class ContentTests
    {
        private readonly HostFixture host;

        public ContentTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Creates new settings on every call. Parent '0' asks for the top level of the chosen
        /// tree.
        /// </summary>
        private async Task<List<TreeNode>> Available(string action, string parent)
        {
            var settingsId = await host.CreateSettings("Browse");
            return await host.Get<List<TreeNode>>($"{action}?settingsId={settingsId}&sourceLanguageStr=en&parent={parent}");
        }

        [Fact]
        public async Task GetAvailablePagesLeavesOutTheRecycleBinAndShowsAPagesChildrenWithItsAssetBlocks()
        {
            var top = await Available("GetAvailablePages", "0");
            // Only Start is at the top, so the recycle bin is left out. Names have the form 'Id: 5
            // Start' when Start's id is 5.
            Assert.Equal(new[] { ($"Id: {host.Id("Start")} Start", TreeContentType.Folder) }, top.Select(n => (n.Name, n.ContentType)));
            var children = await Available("GetAvailablePages", host.Id("Start"));
            // About us, which has an asset block below it, comes back as a Folder, while News
            // comes back as a File.
            Assert.Equal(new[] { ($"Id: {host.Id("About us")} About us", TreeContentType.Folder), ($"Id: {host.Id("News")} News", TreeContentType.File) }, children.Select(n => (n.Name, n.ContentType)));
            var assets = await Available("GetAvailablePages", host.Id("About us"));
            Assert.Equal(new[] { ($"Id: {host.Id("About teaser")} About teaser", TreeContentType.Block) }, assets.Select(n => (n.Name, n.ContentType)));
        }

        [Fact]
        public async Task GetAvailableBlocksShowsSharedBlocksAndFoldersOfTheGlobalBlockFolder()
        {
            var top = await Available("GetAvailableBlocks", "0");
            // The shared block comes before the folder. The folder keeps its bare name, without
            // the 'Id:' prefix.
            Assert.Equal(new[] { ($"Id: {host.Id("Contact block")} Contact block", TreeContentType.Block), ("Campaigns", TreeContentType.FolderBase) }, top.Select(n => (n.Name, n.ContentType)));
            var inFolder = await Available("GetAvailableBlocks", host.Id("Campaigns"));
            Assert.Equal(new[] { ($"Id: {host.Id("Campaign block")} Campaign block", TreeContentType.Block) }, inFolder.Select(n => (n.Name, n.ContentType)));
        }

        [Fact]
        public async Task GetAvailableCataloguesShowsTheCatalogsAndTheirNodes()
        {
            var catalogs = await Available("GetAvailableCatalogues", "0");
            // Catalog nodes are compared by id rather than by name.
            Assert.Equal(new[] { (host.Id("Fashion"), TreeContentType.Folder) }, catalogs.Select(n => (n.ID, n.ContentType)));
            var nodes = await Available("GetAvailableCatalogues", host.Id("Fashion"));
            Assert.Equal(new[] { (host.Id("Shirts"), TreeContentType.File) }, nodes.Select(n => (n.ID, n.ContentType)));
        }

        [Fact]
        public void BrowsingFromManyRequestsAtOnceListsEachNodeOnce()
        {
            // The index i % 3 picks one of the three panes, so each pane gets 100 of the 300 runs.
            var panes = new[] { ("Pages", "0"), ("Pages", host.Id("Start")), ("Blocks", "0") };
            var lists = new ConcurrentBag<List<string>>();

            Parallel.For(0, 300, i =>
            {
                // Each iteration uses its own ConnectorModels. All the parallel loads and reads
                // run against the one content store of the host.
                var connector = new ConnectorModels();
                connector.LoadItems("en");
                lists.Add(connector.GetChildren(0, panes[i % 3].Item2, "en", panes[i % 3].Item1).Select(n => n.ID).ToList());
            });

            // Distinct keeps first-occurrence order, so any repeated id fails the check. For
            // example, [3, 4, 3] is compared with [3, 4].
            Assert.All(lists, ids => Assert.Equal(ids.Distinct(), ids));
        }

        [Fact]
        public async Task GetAllLanguagesListsTheEnabledLanguagesWithTheirEnglishNames()
        {
            var languages = await host.Get<List<AlteviaLanguageModel>>("GetAllLanguages");
            // The expected order is the one the host passes to AddCmsStandIn: en, sv, de.
            Assert.Equal(new[] { ("en", "English"), ("sv", "Swedish"), ("de", "German") }, languages.Select(l => (l.Id, l.Name)));
        }

        // What a translator does: puts a <target> beside each source it translates and posts the document back.
        private async Task HandBack(long quoteId, string language, Dictionary<string, string> translations)
        {
            // Fetches the package's documents from the translation service, rewrites them in
            // place, and posts them all back in one request.
            var documents = await host.Documents(quoteId);
            foreach (var document in documents)
            {
                // Contents holds the XLIFF as Base64 of its UTF-8 bytes, and it is written back
                // the same way.
                var xliff = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(document.Contents)));
                // Sources are matched on their exact text. A key that matches no source adds
                // nothing, and every source with that text gets the target.
                foreach (var source in xliff.Descendants("source").Where(s => translations.ContainsKey(s.Value)))
                {
                    source.AddAfterSelf(new XElement("target", translations[source.Value]));
                }
                document.Contents = Convert.ToBase64String(Encoding.UTF8.GetBytes(xliff.ToString()));
                // The service keys stored documents on ID and language. Posting under 'sv'
                // therefore replaces any earlier sv copy of the same document instead of adding
                // another.
                document.Language = language;
            }
            var request = new SaveDocumentsRequest { UserName = "translator", Documents = documents };
            (await new HttpClient().PostAsJsonAsync($"{host.ServiceUrl}/quotes/{quoteId}/documents", new[] { request })).EnsureSuccessStatusCode();
        }

        private async Task<string> Import(Guid settingsId, long quoteId)
        {
            // Posts the quote id as the request body and returns the response text, which is the
            // import summary.
            return await (await host.Send(HttpMethod.Post, $"ImportTranslations?settingsId={settingsId}", quoteId)).Content.ReadAsStringAsync();
        }

        private T Load<T>(string id, string language) where T : class
        {
            var loader = host.Services.GetRequiredService<IContentLoader>();
            // Reads one language branch straight from the host's store, without going through the
            // HTTP API.
            return loader.Get<T>(new ContentReference(id), new LoaderOptions { LanguageLoaderOption.Specific(new CultureInfo(language)) });
        }

        [Fact]
        public async Task ImportTranslationsCreatesALanguageBranchWithTheTargetsAndLeavesTheMasterUnchanged()
        {
            // PublishAll with notifications on, so the import publishes and posts a notification.
            var settingsId = await host.CreateSettings("Import", new AlteviaSettings { PublishSetting = ALTEVIAPublishSetting.PublishAll, SendNotifications = true });
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("Start") }, targetLanguages: "sv");
            // Three sources get targets: Heading, Tags joined with '|', and the Heading inside the
            // local Teaser block. MainBody gets none.
            await HandBack(quote.ID.Value, "sv", new Dictionary<string, string> { ["Hello world"] = "Hej världen", ["news|home"] = "nyheter|hem", ["Welcome"] = "Välkommen" });

            // The notification checked at the end repeats this same summary as its content.
            Assert.Equal("2 items imported in total.", await Import(settingsId, quote.ID.Value));

            var branch = Load<PageData>(host.Id("Start"), "sv");
            Assert.Equal("sv", branch.Property.LanguageBranch);
            Assert.Equal("Start", branch.Name);
            Assert.Equal("Hej världen", branch.Property["Heading"].Value);
            Assert.Equal(new[] { "nyheter", "hem" }, branch.Property["Tags"].Value);
            // MainBody had no target, so the sv branch keeps the master's text.
            Assert.Equal("<p>The <em>start</em> page.</p>", branch.Property["MainBody"].Value);
            Assert.Equal("Välkommen", ((BlockData)branch.Property["Teaser"].Value).Property["Heading"].Value);
            // The en branch still has its English values, including inside the local block, so the
            // import wrote only to the new branch.
            var master = Load<PageData>(host.Id("Start"), "en");
            Assert.Equal("Hello world", master.Property["Heading"].Value);
            Assert.Equal("Welcome", ((BlockData)master.Property["Teaser"].Value).Property["Heading"].Value);
            var notifier = (InMemoryNotifier)host.Services.GetRequiredService<INotifier>();
            // Only the last message is checked, because the notifier keeps every message earlier
            // tests posted.
            Assert.Equal(("Translated items imported", "2 items imported in total."), (notifier.Messages.Last().Subject, notifier.Messages.Last().Content));
        }

        [Fact]
        public async Task ThePublishSettingDecidesWhetherAnImportIsPublishedOrADraft()
        {
            var versions = host.Services.GetRequiredService<IContentVersionRepository>();
            // Two cases. PublishAll should publish the de version of a shared block. DoNotPublish
            // should leave the de version of the asset block checked out.
            foreach (var (block, setting, status) in new[] { ("Campaign block", ALTEVIAPublishSetting.PublishAll, VersionStatus.Published), ("About teaser", ALTEVIAPublishSetting.DoNotPublish, VersionStatus.CheckedOut) })
            {
                var settingsId = await host.CreateSettings("Publish " + setting, new AlteviaSettings { PublishSetting = setting });
                // No pages and one block, with de as the target language.
                var quote = await host.CreatePackage(settingsId, new string[0], new[] { host.Id(block) }, targetLanguages: "de");
                // There is no handback here. The test checks only the status of the de version
                // that the import leaves.
                await Import(settingsId, quote.ID.Value);
                // Single requires exactly one de version of the block, so each block is imported
                // into de once in this test.
                Assert.Equal(status, versions.List(new ContentReference(host.Id(block))).Single(v => v.LanguageBranch == "de").Status);
            }
        }

        [Fact]
        public void TranslateSavesOnlyADocumentInTheTargetLanguageAndAnswersWhetherItDid()
        {
            var versions = host.Services.GetRequiredService<IContentVersionRepository>();
            var link = new ContentReference(host.Id("News"));
            // Versions are counted first, to show that a refused translation saves nothing.
            var before = versions.List(link).Count();
            var item = new ALTEVIATranslatableItem(host.Id("News"), "en", "sv");
            var document = item.CreateXliffFile(out _);
            // A de document for an item that targets sv is refused: Translate gives false and no
            // version is added.
            document.Language = "de";

            Assert.False(item.Translate(document));
            Assert.Equal(before, versions.List(link).Count());

            document.Language = "sv";
            Assert.True(item.Translate(document));
            // The newest version is the sv branch saved by the accepted call.
            Assert.Equal("sv", versions.List(link).Last().LanguageBranch);
        }

        [Fact]
        public void PublishSavesTheItemAsTheSettingDecidesAndSaysWhatItDid()
        {
            var versions = host.Services.GetRequiredService<IContentVersionRepository>();
            var link = new ContentReference(host.Id("Shirts"));

            // Status is read only after the using block ends, so it reflects what Publish and
            // disposal together saved.
            using (var item = new ALTEVIATranslatableItem(host.Id("Shirts")))
            {
                // The message names the language and the setting. Under DoNotPublishCatalogues,
                // the catalog item's newest version stays checked out.
                Assert.Equal("Published en version with configuration: DoNotPublishCatalogues", item.Publish(ALTEVIAPublishSetting.DoNotPublishCatalogues));
            }
            Assert.Equal(VersionStatus.CheckedOut, versions.List(link).Last().Status);

            using (var item = new ALTEVIATranslatableItem(host.Id("Shirts")))
            {
                // PublishOnlyCatalogues publishes the same catalog item.
                item.Publish(ALTEVIAPublishSetting.PublishOnlyCatalogues);
            }
            Assert.Equal(VersionStatus.Published, versions.List(link).Last().Status);
        }

        [Fact]
        public void ConvertTreeNodesToContentInfoGivesEachSelectedItemAndWhatItUsesWithVersions()
        {
            // Only Start is selected, and the unselected News node contributes nothing.
            var tree = new TreeNode { Children = { new TreeNode { ID = host.Id("Start"), Selected = true }, new TreeNode { ID = host.Id("News") } } };

            var infos = ConnectorModels.ConvertTreeNodesToContentInfo(tree, "en");

            // The selected page comes first, then the Contact block it uses, each with its content
            // type.
            Assert.Equal(new[] { ("Start", "Page"), ("Contact block", "Block") }, infos.Select(i => (i.Name, i.ContentType)));
            var version = infos.First().Versions.First(v => v.Language == "en");
            // The en version is Published and has an empty SavedBy. SavedOn must fall within the
            // last hour.
            Assert.Equal(("Published", ""), (version.Status, version.SavedBy));
            Assert.True(version.SavedOn > DateTime.Now.AddHours(-1));
        }

        [Fact]
        public void GetRelatedContentAndGetContentListNameTheContentAnItemUses()
        {
            // Both calls give 'id - name' for the content Start uses. The exceptions text is
            // discarded.
            Assert.Equal(new[] { $"{host.Id("Contact block")} - Contact block" }, ConnectorModels.GetRelatedContent(out _, host.Id("Start")));
            Assert.Equal(new[] { $"{host.Id("Contact block")} - Contact block" }, ConnectorModels.GetContentList(host.Id("Start")));
        }

        [Fact]
        public void GetLogEntriesReadsAllLinesOrThoseOfTheLastDays()
        {
            // The log is read from this fixed path under the working directory, so the test writes
            // the file itself first.
            var path = Path.Combine(".", "modules", "ALTEVIATranslationServicesConnector", "App_Data", "EPiServerHelper_Log.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Lines start with a 'yyyy-MM-dd HH:mm:ss' timestamp. One line is an hour old, one is
            // ten days old, and one has no date.
            var recent = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") + " -- recent";
            var old = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + " -- old";
            File.WriteAllLines(path, new[] { old, recent, "no date" });

            // Without a day count, every line comes back, including the undated one.
            Assert.Equal(new[] { old, recent, "no date" }, ConnectorModels.GetLogEntries());
            // With 2 days, only the hour-old line is returned. The ten-day-old line is too old,
            // and the undated line is dropped.
            Assert.Equal(new[] { recent }, ConnectorModels.GetLogEntries(2));
        }
    }
}
