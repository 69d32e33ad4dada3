/*
 * Tests quote and package actions end to end. Each test creates settings under its own name,
 * builds a package against the shared host, and then checks what the translation service received
 * or what the add-on's actions report. A private Publish helper adds extra content beside the
 * seeded site. Notifications are read from the in-memory notifier, whose message list grows across
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Notification;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.Optimizely.Models;
using Xunit;

namespace SOLVOFEN.Client.Optimizely.Tests
{
    [Collection("host")]
    public class QuoteTests
    {
        private readonly HostFixture host;

        public QuoteTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public async Task CreatePackageSendsAnXliffDocumentForEachItemAndEachSharedBlockItUses()
        {
            var settingsId = await host.CreateSettings("Create");
            // Only Start is selected as a page. It is sent in the languages sv and de, together
            // with one selected block and one catalogue.
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("Start") }, new[] { host.Id("Campaign block") }, new[] { host.Id("Fashion") }, "sv", "de");

            var documents = await host.Documents(quote.ID.Value);
            // The order is: the page, then the shared block it uses (Contact block, not selected),
            // then the selected block, then the catalogue.
            Assert.Equal(new[] { "Start", "Contact block", "Campaign block", "Fashion" }, documents.Select(d => d.Title));
            Assert.Equal(new[] { "Page", "Block", "Block", "Catalog" }, documents.Select(d => d.DocumentType));
            Assert.Equal($"Page-{host.Id("Start")}-Start.xml", documents[0].FileName);

            // Contents is base64 of an XLIFF file. Each trans-unit's id is a property name, and
            // its source holds the text to translate.
            var body = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(documents[0].Contents))).Descendants("body").Single();
            var units = body.Elements("trans-unit").ToDictionary(u => (string)u.Attribute("id"), u => u.Element("source").Value);
            Assert.Equal("Hello world", units["Heading"]);
            // Value drops element tags, so this match shows that the HTML travels as escaped text
            // and not as XML elements.
            Assert.Equal("<p>The <em>start</em> page.</p>", units["MainBody"]);
            // A list property is sent as one unit, with its values joined by "|".
            Assert.Equal("news|home", units["Tags"]);
            Assert.DoesNotContain("PageCode", units.Keys);
            // A block held in a property becomes a group, named after the property, with its own
            // trans-units.
            var teaser = body.Elements("group").Single(g => (string)g.Attribute("id") == "Teaser");
            Assert.Equal(new[] { "Welcome", "<p>Nice to see you.</p>" }, teaser.Elements("trans-unit").Select(u => u.Element("source").Value));
        }

        // Publishes content of the master language beside the seeded site and answers its id.
        private string Publish(ContentData content, string name, params PropertyData[] properties)
        {
            content.Name = name;
            // Content is saved in the "en" branch, the same source language that CreatePackage
            // sends.
            content.Property.LanguageBranch = "en";
            foreach (var property in properties)
            {
                content.Property.Add(property);
            }
            // Publishing with FullAccess skips access checks. The new content's ID is answered as
            // a string for use in selections.
            return host.Services.GetRequiredService<IContentRepository>().Save(content, SaveAction.Publish, AccessLevel.FullAccess).ID.ToString();
        }

        [Fact]
        public async Task CreatePackageSendsContentThatRefersBackToItOnlyOnce()
        {
            var page = new PageData { LinkURL = "/loop" };
            var pageId = Publish(page, "Loop page", new PropertyData("Heading", typeof(string), "Round"));
            var blockId = Publish(new BlockData(), "Loop block", new PropertyData("Back", typeof(ContentReference), new ContentReference(pageId)));
            // The same page object is saved again. It now also refers to the block, which refers
            // back to the page, so the two form a loop.
            Publish(page, "Loop page", new PropertyData("Related", typeof(ContentReference), new ContentReference(blockId)));

            var created = host.CreatePackage(await host.CreateSettings("Loop"), new[] { pageId });
            // If package creation runs on forever around the loop, the delay wins the race after
            // 30 seconds and the test fails instead of hanging.
            Assert.Same(created, await Task.WhenAny(created, Task.Delay(TimeSpan.FromSeconds(30))));
            var quote = await created;

            // Each item of the loop is sent only once, the page first and then the block.
            Assert.Equal(new[] { pageId, blockId }, (await host.Documents(quote.ID.Value)).Select(d => d.ID));
        }

        [Fact]
        public async Task GetQuotesAndGetQuoteShowTheQuoteWithItsPackageTree()
        {
            var settingsId = await host.CreateSettings("Show");
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("News"), host.Id("About us") });

            Assert.Contains(await host.Get<List<Quote>>($"GetQuotes?settingsId={settingsId}"), q => q.ID == quote.ID && q.Name == quote.Name);
            var model = await host.Get<AlteviaQuoteModel>($"GetQuote?settingsId={settingsId}&idQuote={quote.ID}");
            Assert.Equal(quote.Name, model.Name);
            // The tree nodes come back in the order the pages were selected.
            Assert.Equal(new[] { host.Id("News"), host.Id("About us") }, model.TreeNodes.Select(n => n.ID));
        }

        [Fact]
        public async Task SaveQuoteAddsPagesBlocksAndCataloguesAndGetSelectedListsThemByType()
        {
            var settingsId = await host.CreateSettings("Add");
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("News") }, catalogues: new[] { host.Id("Fashion") });
            // Saving with the existing quote Id adds to its selections instead of replacing them.
            // An empty tree does not clear them either.
            var saved = await host.Send(HttpMethod.Post, $"SaveQuote?settingsId={settingsId}", new AlteviaQuoteModel
            {
                Id = (int)quote.ID,
                SourceLanguage = "en",
                TargetLanguages = new List<string> { "sv" },
                SelectedPageIds = new List<string> { host.Id("About us") },
                SelectedBlockIds = new List<string> { host.Id("Contact block") },
                SelectedCatalogIds = new List<string> { host.Id("Shirts") },
                TreeNodes = new List<TreeNode>()
            });
            Assert.True(await saved.Content.ReadFromJsonAsync<bool>());

            var query = $"?settingsId={settingsId}&idQuote={quote.ID}";
            // Each list holds the earlier selections followed by the new ones: News then About us,
            // and Fashion then Shirts. Blocks hold only Contact block, because the package had
            // none.
            Assert.Equal(new[] { host.Id("News"), host.Id("About us") }, await host.Get<string[]>("getSelectedPages" + query));
            Assert.Equal(new[] { host.Id("Contact block") }, await host.Get<string[]>("getSelectedBlocks" + query));
            Assert.Equal(new[] { host.Id("Fashion"), host.Id("Shirts") }, await host.Get<string[]>("getSelectedCatalogues" + query));
        }

        [Fact]
        public async Task GetContentListAndGetRelatedContentShowTheQuotesDocumentsAsTreeNodesWithEncodedNames()
        {
            var settingsId = await host.CreateSettings("Content");
            // The page named "Q&A" is published here so that the names need encoding.
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("Start"), Publish(new PageData(), "Q&A") });

            foreach (var action in new[] { $"GetContentList?quoteId={quote.ID}&settingsId={settingsId}", $"GetRelatedContent?settingsId={settingsId}&id={quote.ID}" })
            {
                var nodes = await host.Get<List<TreeNode>>(action);
                // Both actions answer the same nodes. The shared block Start uses is listed after
                // Start, and "&" comes back HTML-encoded as "&amp;".
                Assert.Equal(new[] { "Start", "Contact block", "Q&amp;A" }, nodes.Select(n => n.Name));
                // Pages and catalogue items show as File nodes and blocks as Block nodes.
                Assert.Equal(new[] { TreeContentType.File, TreeContentType.Block, TreeContentType.File }, nodes.Select(n => n.ContentType));
            }
        }

        [Fact]
        public async Task SendQuoteAndCloseProjectSetTheStatusAndAnswerFalseForAnUnknownQuote()
        {
            var settingsId = await host.CreateSettings("Status");
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("News") });

            Assert.True(await (await host.Send(HttpMethod.Post, $"SendQuote?settingsId={settingsId}", quote.ID)).Content.ReadFromJsonAsync<bool>());
            Assert.Equal("Submitted", (await host.Get<List<Quote>>($"GetQuotes?settingsId={settingsId}")).Single(q => q.ID == quote.ID).Status);
            Assert.True(await (await host.Send(HttpMethod.Put, $"CloseProject?settingsId={settingsId}", quote.ID)).Content.ReadFromJsonAsync<bool>());
            Assert.Equal("Closed", (await host.Get<List<Quote>>($"GetQuotes?settingsId={settingsId}")).Single(q => q.ID == quote.ID).Status);

            // An id with no quote makes both actions answer false in the body.
            Assert.False(await (await host.Send(HttpMethod.Post, $"SendQuote?settingsId={settingsId}", 9999)).Content.ReadFromJsonAsync<bool>());
            Assert.False(await (await host.Send(HttpMethod.Put, $"CloseProject?settingsId={settingsId}", 9999)).Content.ReadFromJsonAsync<bool>());
        }

        [Fact]
        public async Task DeletePackageRemovesTheQuote()
        {
            var settingsId = await host.CreateSettings("Delete");
            var quote = await host.CreatePackage(settingsId, new[] { host.Id("News") });

            Assert.True(await (await host.Send(HttpMethod.Delete, $"DeletePackage?settingsId={settingsId}", quote.ID)).Content.ReadFromJsonAsync<bool>());
            // Removal may show up only later, so the list is polled up to 50 times at 100 ms,
            // about five seconds, before the last check.
            for (var i = 0; i < 50 && (await host.Get<List<Quote>>($"GetQuotes?settingsId={settingsId}")).Any(q => q.ID == quote.ID); i++)
            {
                await Task.Delay(100);
            }
            Assert.DoesNotContain(await host.Get<List<Quote>>($"GetQuotes?settingsId={settingsId}"), q => q.ID == quote.ID);
        }

        [Fact]
        public async Task NotificationsGoToTheSignedInUserOrToTheNamedUsers()
        {
            // The notifier keeps every message sent by earlier tests on the shared host, so only
            // the last message is checked.
            var messages = ((InMemoryNotifier)host.Services.GetRequiredService<INotifier>()).Messages;
            var current = await host.CreateSettings("Current", new AlteviaSettings { SendNotifications = true, NotificationUsers = "current" });
            var named = await host.CreateSettings("Named", new AlteviaSettings { SendNotifications = true, NotificationUsers = "anna, bo,anna" });
            var quote = await host.CreatePackage(current, new[] { host.Id("News") });

            // With "current" as the recipients, the message goes to the user who made the call,
            // here the translator, and not to the admin who created the quote.
            await host.Send(HttpMethod.Post, $"SendQuote?settingsId={current}", quote.ID, "translator");
            Assert.Equal("Translation quote sent", messages.Last().Subject);
            Assert.Equal(new[] { "translator" }, messages.Last().Recipients.Select(r => r.UserName));

            // The quote was made under other settings, but the settings id in this call picks the
            // recipients. The comma list is trimmed and a repeated name drops out, so its three
            // entries give two users in first-seen order.
            await host.Send(HttpMethod.Put, $"CloseProject?settingsId={named}", quote.ID);
            Assert.Equal("Translation project closed", messages.Last().Subject);
            Assert.Equal(new[] { "anna", "bo" }, messages.Last().Recipients.Select(r => r.UserName));

            await host.Send(HttpMethod.Delete, $"DeletePackage?settingsId={named}", quote.ID);
            Assert.Equal("Package deleted", messages.Last().Subject);
        }
    }
}
