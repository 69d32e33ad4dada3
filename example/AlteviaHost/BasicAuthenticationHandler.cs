/*
 * Authenticates requests with HTTP Basic against the user list in configuration.
 * HandleAuthenticateAsync decodes the header and compares name and password with each child of the
 * Users section. It then builds a principal with a name claim, plus one role claim for each of the
 * two add-on permissions the user lists. HandleChallengeAsync adds the WWW-Authenticate header
 * before the default challenge runs.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SOLVOFEN.Client.Optimizely;

namespace AlteviaHost
{
    // Signs in the users of appsettings' "Users" with HTTP Basic, and gives the add-on's virtual roles
    // to those who hold its permissions.
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// The header scheme, the name Program.cs registers the handler under, and the identity's
        /// authentication type all use this one value.
        /// </summary>
        public const string SchemeName = "Basic";
        private readonly IConfiguration configuration;

        public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration configuration)
            : base(options, logger, encoder)
        {
            this.configuration = configuration;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A missing header, a header that is not Basic, or one with no parameter gives
            // NoResult rather than Fail. The scheme comparison is case-sensitive, so a header
            // starting with 'basic' is not handled here.
            if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header) || header.Scheme != SchemeName || header.Parameter == null)
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            // The limit of 2 keeps any ':' inside the password. For example, 'ann:a:b' gives name
            // 'ann' and password 'a:b'.
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
            // A decoded string without ':' gives a one-element array. Length is checked before
            // credentials[1] is read, so such a string matches no user. The first child whose Name
            // and Password both match wins.
            var user = configuration.GetSection("Users").GetChildren()
                .FirstOrDefault(u => u["Name"] == credentials[0] && credentials.Length == 2 && u["Password"] == credentials[1]);
            if (user == null)
            {
                return Task.FromResult(AuthenticateResult.Fail("Unknown user or wrong password."));
            }
            // A user without a Permissions array gets only the name claim and no role.
            var permissions = user.GetSection("Permissions").Get<string[]>() ?? Array.Empty<string>();
            var identity = new ClaimsIdentity(SchemeName);
            identity.AddClaim(new Claim(ClaimTypes.Name, user["Name"]));
            // Exact, case-sensitive match against the Name of the add-on's permission type.
            if (permissions.Contains(ALTEVIA_SOLVOFEN.Admin.Name))
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, "ALTEVIAAdminVirtualRole"));
            }
            if (permissions.Contains(ALTEVIA_SOLVOFEN.Translator.Name))
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, "ALTEVIATranslatorVirtualRole"));
            }
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // This is set before the base call, so the 401 response carries the realm for the
            // browser's login prompt.
            Response.Headers.WWWAuthenticate = $"{SchemeName} realm=\"AlteviaHost\"";
            return base.HandleChallengeAsync(properties);
        }
    }
}
