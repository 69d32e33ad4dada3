/*
 * Tests that settings can be saved, read, replaced and deleted by an admin, and that anonymous and
 * translator calls are refused. Settings names are unique, because the host and its stored
 * settings are shared with other tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using SOLVOFEN.Client.Optimizely.Models;
using Xunit;

namespace SOLVOFEN.Client.Optimizely.Tests
{
    [Collection("host")]
    public class SettingsTests
    {
        private readonly HostFixture host;

        public SettingsTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public async Task SavedSettingsGetAnIdAndCanBeReplacedAndDeleted()
        {
            // No Id is sent here, so the saved entry must be given a non-empty Guid.
            var saved = await host.Send(HttpMethod.Post, "SaveSettings", new AlteviaSettings { Name = "Saved", ApiKey = "key-1" });
            Assert.True(await saved.Content.ReadFromJsonAsync<bool>());
            var stored = (await host.Get<AlteviaSettings[]>("GetAllSettings")).Single(s => s.Name == "Saved");
            Assert.NotEqual(Guid.Empty, stored.Id);
            Assert.Equal("key-1", (await host.Get<AlteviaSettings>($"GetSettings?settingsId={stored.Id}")).ApiKey);

            stored.ApiKey = "key-2";
            await host.Send(HttpMethod.Post, "SaveSettings", stored);
            // Saving again with the stored Id must replace the entry rather than add a second one
            // with the same Id.
            var replaced = (await host.Get<AlteviaSettings[]>("GetAllSettings")).Where(s => s.Id == stored.Id).ToList();
            Assert.Equal("key-2", Assert.Single(replaced).ApiKey);

            // The id to delete goes in the JSON body, not in the query.
            var deleted = await host.Send(HttpMethod.Delete, "DeleteSettings", stored.Id);
            Assert.True(await deleted.Content.ReadFromJsonAsync<bool>());
            Assert.DoesNotContain(await host.Get<AlteviaSettings[]>("GetAllSettings"), s => s.Id == stored.Id);
        }

        [Fact]
        public async Task AnonymousCallsAndATranslatorsSaveAndDeleteAreRefused()
        {
            // With no credentials the call is rejected as unauthenticated.
            var anonymous = await host.Client(null).GetAsync(HostFixture.Module + "GetAllSettings");
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

            var saved = await host.Send(HttpMethod.Post, "SaveSettings", new AlteviaSettings { Name = "By translator" }, "translator");
            Assert.Equal(HttpStatusCode.Forbidden, saved.StatusCode);
            // The refused save must also leave nothing stored.
            Assert.DoesNotContain(await host.Get<AlteviaSettings[]>("GetAllSettings"), s => s.Name == "By translator");

            // A random Guid matches no settings, yet the answer is still 403, so the refusal does
            // not depend on the id.
            var translator = await host.Send(HttpMethod.Delete, "DeleteSettings", Guid.NewGuid(), "translator");
            Assert.Equal(HttpStatusCode.Forbidden, translator.StatusCode);
        }
    }
}
