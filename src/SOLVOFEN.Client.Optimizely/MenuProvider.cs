/*
 * Gives the CMS shell four left-aligned menu entries: a top-level item and three children for the
 * dashboard, a new quote and settings. Each child sits under the top level through its
 * "/global/gpiapi/..." path, and SortIndex orders them. Titles come from the localization service.
 * The authorization policies that AddAlteviaApi registers control who can see each entry.
 */
using EPiServer.Framework.Localization;
using EPiServer.Shell;
using EPiServer.Shell.Navigation;
using System.Collections.Generic;
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely
{
    [MenuProvider]
    public class MenuProvider : IMenuProvider
    {
        private readonly LocalizationService _localizationService;
        public MenuProvider(LocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        public IEnumerable<MenuItem> GetMenuItems()
        {
            //sort index determines order of menu items
            //Alignment = left, puts it on the left side of the screen, right puts it on the right side.

            string alteviaDashboardUrl = Paths.ToResource(GetType(), "AlteviaApi/Dashboard");
            // Paths.ToResource builds each URL relative to the module that contains this type, the
            // same module that AddAlteviaApi adds to ProtectedModuleOptions.
            string alteviaNewquoteUrl = Paths.ToResource(GetType(), "AlteviaApi/NewQuote");
            string alteviaSettingsUrl = Paths.ToResource(GetType(), "AlteviaApi/Settings");

            // The top-level item reuses the dashboard URL, so clicking it opens the dashboard. Its
            // policy admits both the admin role and the translator role.
            UrlMenuItem alteviaApiMenu = new UrlMenuItem(_localizationService.GetString("/gpiapi/menuitem"), "/global/gpiapi", alteviaDashboardUrl)
            {
                SortIndex = 15,
                Alignment = MenuItemAlignment.Left,
                AuthorizationPolicy = "episerver:gpiapi"
            };

            UrlMenuItem alteviaDashMenu = new UrlMenuItem(_localizationService.GetString("/gpiapi/dashboardmenuitem"), "/global/gpiapi/dashboard", alteviaDashboardUrl)
            {
                SortIndex = 1,
                Alignment = MenuItemAlignment.Left,
                AuthorizationPolicy = "episerver:gpiapi"
            };

            UrlMenuItem alteviaNewmenu = new UrlMenuItem(_localizationService.GetString("/gpiapi/newQuotemenuitem"), "/global/gpiapi/newQuote", alteviaNewquoteUrl)
            {
                SortIndex = 2,
                Alignment = MenuItemAlignment.Left,
                AuthorizationPolicy = "episerver:gpiapi"
            };

            // Settings uses the admin-only policy, so translators see the dashboard and new quote
            // items but not this one.
            UrlMenuItem alteviaSettingmenu = new UrlMenuItem(_localizationService.GetString("/gpiapi/settingsmenuitem"), "/global/gpiapi/settings", alteviaSettingsUrl)
            {
                SortIndex = 3,
                Alignment = MenuItemAlignment.Left,
                AuthorizationPolicy = "episerver:gpiapiAdmin"
            };

            // The list order does not decide the display order. SortIndex and the path hierarchy
            // decide it.
            return new List<MenuItem> { alteviaApiMenu, alteviaDashMenu, alteviaNewmenu, alteviaSettingmenu };
        }
    }
}
