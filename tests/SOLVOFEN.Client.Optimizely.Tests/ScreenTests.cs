/*
 * Requests the add-on's HTML screens and the site's start page as different users, and checks
 * titles, the shared script, access refusal and which menu links each user sees.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace SOLVOFEN.Client.Optimizely.Tests
{
    [Collection("host")]
    public class ScreenTests
    {
        private readonly HostFixture host;

        public ScreenTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public async Task EachScreenOpensForAnAdminWithItsOwnContent()
        {
            foreach (var (screen, title) in new[] { ("Dashboard", "Translation quotes"), ("NewQuote", "New translation quote"), ("Settings", "Translation settings"), ("RelatedContent?id=1", "Related content of quote") })
            {
                // Each screen should carry its own h1 title and the inline script function the
                // page uses to call the API.
                var html = await host.Client().GetStringAsync(HostFixture.Module + screen);
                Assert.Contains($"<h1>{title}", html);
                Assert.Contains("async function api(", html);
            }
        }

        [Fact]
        public async Task TheSettingsScreenIsRefusedToATranslator()
        {
            // The translator is signed in but lacks the right to this screen, so the answer is 403
            // rather than 401.
            Assert.Equal(HttpStatusCode.Forbidden, (await host.Client("translator").GetAsync(HostFixture.Module + "Settings")).StatusCode);
        }

        [Fact]
        public async Task TheMenuShowsTheLocalizedItemsWhosePolicyTheUserPasses()
        {
            var expected = new[] { ("Translations", HostFixture.Module + "Dashboard"), ("Dashboard", HostFixture.Module + "Dashboard"), ("New quote", HostFixture.Module + "NewQuote"), ("Settings", HostFixture.Module + "Settings") };
            foreach (var (user, count) in new[] { ("admin", 4), ("translator", 3) })
            {
                var html = await host.Client(user).GetStringAsync("/");
                // The pattern takes every anchor's href and text and swaps them into (text, href)
                // pairs.
                var links = Regex.Matches(html, "<a href=\"([^\"]*)\"[^>]*>([^<]*)</a>").Select(m => (m.Groups[2].Value, m.Groups[1].Value));
                // The whole link list must match exactly and in order. The translator gets the
                // first three items, losing only Settings.
                Assert.Equal(expected.Take(count), links);
            }
        }
    }
}
