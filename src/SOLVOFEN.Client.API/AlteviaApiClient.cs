/*
 * Calls a translation service about quotes, their documents and their package trees. Each public
 * method maps to one HTTP verb and a path under apiUrl, and all of them go through the non-generic
 * Send. The generic Send adds a final step that reads the JSON answer into the requested type and
 * then disposes the response. One static HttpClient carries the requests of every instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.API.Requests;

namespace SOLVOFEN.Client.API
{
    /// <summary>
    /// Client of the Altevia translation service: JSON over HTTP at apiUrl, the keys sent as headers.
    /// Every call throws when the service answers with a failed status.
    /// </summary>
    public class AlteviaApiClient
    {
        public const string DefaultApiUrl = "http://api.translation-service.example";

        /// <summary>
        /// Shared by all instances. The per-client keys are placed on each HttpRequestMessage
        /// instead of on this client, so clients with different keys do not interfere.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly string apiKey;
        private readonly string secretKey;
        private readonly string apiUrl;

        public AlteviaApiClient(string apiKey, string secretKey, string apiUrl = DefaultApiUrl)
        {
            this.apiKey = apiKey;
            this.secretKey = secretKey;
            this.apiUrl = (apiUrl ?? DefaultApiUrl).TrimEnd('/');
        }

        public Task<List<Quote>> GetQuotes() => Send<List<Quote>>(HttpMethod.Get, "quotes");

        public Task<Quote> CreateQuote(Quote quote) => Send<Quote>(HttpMethod.Post, "quotes", quote);

        public Task DeleteQuote(long id) => Send(HttpMethod.Delete, $"quotes/{id}");

        /// <summary>
        /// The quote ID in the path comes from the request, and the whole request is also sent as
        /// the body.
        /// </summary>
        public Task SubmitQuote(SubmitQuoteRequest request) => Send(HttpMethod.Post, $"quotes/{request.QuoteID}/submit", request);

        public Task CloseQuote(long id) => Send(HttpMethod.Post, $"quotes/{id}/close");

        public Task<List<Document>> GetDocuments(long id) => Send<List<Document>>(HttpMethod.Get, $"quotes/{id}/documents");

        public Task SaveDocuments(long id, List<SaveDocumentsRequest> requests) => Send(HttpMethod.Post, $"quotes/{id}/documents", requests);

        public Task<List<TreeNode>> GetPackages(long id) => Send<List<TreeNode>>(HttpMethod.Get, $"quotes/{id}/packages");

        public Task SavePackages(long id, SavePackageFilesRequest request) => Send(HttpMethod.Post, $"quotes/{id}/packages", request);

        private async Task<T> Send<T>(HttpMethod method, string path, object body = null)
        {
            // The using statement disposes the response only after its body has been read.
            using var response = await Send(method, path, body);
            return await response.Content.ReadFromJsonAsync<T>();
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, $"{apiUrl}/{path}");
            // A null key is sent as an empty header value, so both headers are present on every
            // request.
            request.Headers.Add("X-Api-Key", apiKey ?? string.Empty);
            request.Headers.Add("X-Secret-Key", secretKey ?? string.Empty);
            if (body != null)
            {
                // Serializes by the runtime type, so every property of the object actually passed
                // is written, for example each SaveDocumentsRequest in a list.
                request.Content = JsonContent.Create(body, body.GetType());
            }
            var response = await http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return response;
        }
    }
}
