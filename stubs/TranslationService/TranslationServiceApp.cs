// Replacement for the Altevia translation service: quotes, their documents and package trees kept in memory,
// on the wire that AlteviaApiClient speaks. A translator hands a translated document back by posting it again
// under the same ID and language.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.API.Requests;

namespace TranslationService
{
    public class TranslationServiceApp
    {
        private class StoredQuote
        {
            public Quote Quote;
            public List<Document> Documents = new List<Document>();
            public List<TreeNode> Packages = new List<TreeNode>();
        }

        private readonly Dictionary<long, StoredQuote> quotes = new Dictionary<long, StoredQuote>();
        private long lastId;

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var service = new TranslationServiceApp();
            app.MapGet("/quotes", () => service.Locked(() => Results.Ok(service.quotes.Values.Select(q => q.Quote).ToList())));
            app.MapPost("/quotes", (Quote quote) => service.Locked(() =>
            {
                quote.ID = ++service.lastId;
                quote.SourceLanguageISOCode = quote.SourceLanguage;
                service.quotes.Add(quote.ID.Value, new StoredQuote { Quote = quote });
                return Results.Ok(quote);
            }));
            app.MapDelete("/quotes/{id}", (long id) => service.Locked(() => service.quotes.Remove(id) ? Results.Ok() : Results.NotFound()));
            app.MapPost("/quotes/{id}/submit", (long id) => service.WithQuote(id, q => Results.Ok(q.Quote.Status = "Submitted")));
            app.MapPost("/quotes/{id}/close", (long id) => service.WithQuote(id, q => Results.Ok(q.Quote.Status = "Closed")));
            app.MapGet("/quotes/{id}/documents", (long id) => service.WithQuote(id, q => Results.Ok(q.Documents)));
            app.MapPost("/quotes/{id}/documents", (long id, List<SaveDocumentsRequest> requests) => service.WithQuote(id, q =>
            {
                foreach (var document in requests.SelectMany(r => r.Documents))
                {
                    q.Documents.RemoveAll(d => d.ID == document.ID && d.Language == document.Language);
                    q.Documents.Add(document);
                }
                return Results.Ok();
            }));
            app.MapGet("/quotes/{id}/packages", (long id) => service.WithQuote(id, q => Results.Ok(q.Packages)));
            app.MapPost("/quotes/{id}/packages", (long id, SavePackageFilesRequest request) => service.WithQuote(id, q =>
            {
                q.Packages = request.Packages?.ToList() ?? new List<TreeNode>();
                return Results.Ok();
            }));
            return app;
        }

        private IResult Locked(Func<IResult> action)
        {
            lock (quotes)
            {
                return action();
            }
        }

        private IResult WithQuote(long id, Func<StoredQuote, IResult> action)
        {
            return Locked(() => quotes.TryGetValue(id, out var quote) ? action(quote) : Results.NotFound());
        }
    }
}
