using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLVOFEN.Client.Optimizely.Tests
{
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    // One example host for the whole run: the CMS stand-in and the add-on's state are shared.
    public class HostFixture : IDisposable
    {
        public const string Module = "/EPiServer/SOLVOFEN.Client.Optimizely/AlteviaApi/";
        private readonly WebApplicationFactory<Program> factory = new WebApplicationFactory<Program>();

        public IServiceProvider Services => factory.Services;

        public HttpClient Client(string user = "admin")
        {
            var client = factory.CreateClient();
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
            return await Client(user).SendAsync(new HttpRequestMessage(method, Module + action) { Content = JsonContent.Create(body) });
        }

        public void Dispose()
        {
            factory.Dispose();
        }
    }
}
