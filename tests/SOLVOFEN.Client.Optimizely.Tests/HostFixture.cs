/*
 * Starts the add-on's web host in memory and a separate translation service on a free local port,
 * then gives tests helpers to call both. One instance is shared by every class in the "host"
 * collection, so settings, quotes and seeded content built by one test are still there in the
 * next. Parallel test runs are switched off. CreateSettings points new settings at the running
 * service, and CreatePackage needs the id it answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.Optimizely.Models;
using TranslationService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLVOFEN.Client.Optimizely.Tests
{
    /// <summary>
    /// Classes marked with the "host" collection get this one fixture. xUnit builds it before the
    /// first of them and disposes of it after the last.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    // One example host for the whole run: the CMS stand-in and the add-on's state are shared.
    // The translation service runs beside it on 127.0.0.1.
    public class HostFixture : IDisposable
    {
        public const string Module = "/EPiServer/SOLVOFEN.Client.Optimizely/AlteviaApi/";
        private readonly WebApplicationFactory<Program> factory = new WebApplicationFactory<Program>();
        private readonly WebApplication service = TranslationServiceApp.Build(new[] { "--urls", "http://127.0.0.1:0" });

        public HostFixture()
        {
            service.StartAsync().GetAwaiter().GetResult();
            ServiceUrl = service.Urls.First();
        }

        public string ServiceUrl { get; }

        public IServiceProvider Services => factory.Services;

        public HttpClient Client(string user = "admin")
        {
            var client = factory.CreateClient();
            // A null user sends no Authorization header, which gives an anonymous call. Otherwise
            // the password is the user name plus "-pass", so "admin" sends Basic credentials
            // admin:admin-pass.
            if (user != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{user}-pass")));
            }
            return client;
        }

        public async Task<T> Get<T>(string action, string user = "admin")
        {
            return await Client(user).GetFromJsonAsync<T>(Module + action);
        }

        public async Task<HttpResponseMessage> Send(HttpMethod method, string action, object body, string user = "admin")
        {
            // The body is always sent as JSON, even for DELETE and for a bare id such as 9999.
            return await Client(user).SendAsync(new HttpRequestMessage(method, Module + action) { Content = JsonContent.Create(body) });
        }

        // The link of the seeded content of that name, as the trees show it.
        public string Id(string name)
        {
            var loader = (IContentLoader)Services.GetService(typeof(IContentLoader));
            // Scans content ids 1 to 100 and takes the first whose name matches; the null check
            // skips ids that load as null. First throws if no name matches.
            return Enumerable.Range(1, 100).Select(i => loader.Get<IContent>(new ContentReference(i))).First(c => c?.Name == name).ContentLink.ToString();
        }

        // Saves settings that point at the running service and answers their id.
        public async Task<Guid> CreateSettings(string name, AlteviaSettings settings = null)
        {
            settings ??= new AlteviaSettings();
            settings.Name = name;
            settings.ApiUrl = ServiceUrl;
            await Send(HttpMethod.Post, "SaveSettings", settings);
            // Earlier tests on the shared host may have saved settings of the same name; Last
            // picks the final match in the list.
            return (await Get<AlteviaSettings[]>("GetAllSettings")).Last(s => s.Name == name).Id;
        }

        public async Task<Quote> CreatePackage(Guid settingsId, string[] pages, string[] blocks = null, string[] catalogues = null, params string[] targetLanguages)
        {
            // With no target languages the quote targets "sv", and null blocks or catalogues
            // become empty lists. Pages ["5","7"] give the name "Quote of 5,7".
            var response = await Send(HttpMethod.Post, $"CreatePackage?settingsId={settingsId}", new AlteviaQuoteModel
            {
                Name = "Quote of " + string.Join(",", pages),
                SourceLanguage = "en",
                TargetLanguages = targetLanguages.Length > 0 ? targetLanguages.ToList() : new List<string> { "sv" },
                SelectedPageIds = pages.ToList(),
                SelectedBlockIds = (blocks ?? new string[0]).ToList(),
                SelectedCatalogIds = (catalogues ?? new string[0]).ToList(),
                TreeNodes = pages.Select(p => new TreeNode { ID = p, Selected = true }).ToList()
            });
            return await response.Content.ReadFromJsonAsync<Quote>();
        }

        public async Task<List<Document>> Documents(long quoteId)
        {
            // Asks the translation service directly, without the add-on or credentials, so the
            // result is exactly what the add-on sent.
            return await new HttpClient().GetFromJsonAsync<List<Document>>($"{ServiceUrl}/quotes/{quoteId}/documents");
        }

        public void Dispose()
        {
            factory.Dispose();
            service.StopAsync().GetAwaiter().GetResult();
        }
    }
}
