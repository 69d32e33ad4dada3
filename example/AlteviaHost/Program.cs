using System.Linq;
using System.Net;
using System.Reflection;
using AlteviaHost;
using EPiServer.DependencyInjection;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using Mediachase.Commerce.Catalog;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);
var seeded = new SeededContent();
builder.Services.AddCmsStandIn("en", "sv", "de");
// The lambda reads seeded.CatalogRoot when the converter is first resolved, not at registration
// time.
builder.Services.AddSingleton(_ => new ReferenceConverter(seeded.CatalogRoot));
builder.Services.AddAlteviaApi();
builder.Services.AddControllersWithViews();
builder.Services.AddAuthentication(BasicAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthenticationHandler.SchemeName, null);
builder.Services.AddAuthorization();

var app = builder.Build();
// This must run before requests are served. Code such as GetUsedContentIds resolves services
// through ServiceLocator.Current, which is null until this call.
ServiceLocator.SetServiceProvider(app.Services);
seeded.Seed(app.Services);

app.UseAuthentication();
app.UseAuthorization();

// The module list is read once at startup, so only modules present in the options by then get a
// route.
foreach (var module in app.Services.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value.Items)
{
    app.MapControllerRoute(module.Name, $"EPiServer/{module.Name}/{{controller}}/{{action}}/{{id?}}");
}

// The shell's menu: the items of each [MenuProvider] whose policy the signed-in user passes.
app.MapGet("/", async (HttpContext context, IAuthorizationService authorization, ApplicationPartManager parts) =>
{
    // Scans every assembly part for classes marked [MenuProvider]. A marked class that does not
    // implement IMenuProvider is skipped.
    var providers = parts.ApplicationParts.OfType<AssemblyPart>().SelectMany(p => p.Types)
        .Where(t => t.GetCustomAttribute<MenuProviderAttribute>() != null && typeof(IMenuProvider).IsAssignableFrom(t));
    var links = "";
    // Each provider is created anew for every request, with its constructor arguments taken from
    // the request's services.
    foreach (var item in providers.SelectMany(t => ((IMenuProvider)ActivatorUtilities.CreateInstance(context.RequestServices, t)).GetMenuItems()))
    {
        // An item without a policy is shown to every user who reaches this endpoint.
        if (item.AuthorizationPolicy == null || (await authorization.AuthorizeAsync(context.User, item.AuthorizationPolicy)).Succeeded)
        {
            // Url, Path and Text are all HTML-encoded because they are written into markup.
            links += $"<li><a href=\"{WebUtility.HtmlEncode(item.Url)}\" data-path=\"{WebUtility.HtmlEncode(item.Path)}\">{WebUtility.HtmlEncode(item.Text)}</a></li>";
        }
    }
    return Results.Content($"<!DOCTYPE html><html><head><title>AlteviaHost</title></head><body><h1>Menu</h1><ul>{links}</ul></body></html>", "text/html");
}).RequireAuthorization();

app.Run();

public partial class Program
{
}
