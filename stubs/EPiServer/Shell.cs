// Stand-in for Optimizely CMS's shell: resource paths, the menu's types, protected modules,
// the localization service over the add-ons' XML language files, and policy registration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.AspNetCore.Authorization;

namespace EPiServer.Shell
{
    public static class Paths
    {
        // Where the host routes a protected module: /EPiServer/{module}/{path}
        public static string ToResource(Type moduleType, string path)
        {
            return ToClientResource(moduleType.Assembly.GetName().Name, path);
        }

        public static string ToClientResource(string moduleName, string path)
        {
            return $"/EPiServer/{moduleName}/{path}";
        }
    }
}

namespace EPiServer.Shell.Navigation
{
    public enum MenuItemAlignment
    {
        Left,
        Right
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute
    {
    }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    public class MenuItem
    {
        public MenuItem(string text, string path)
        {
            Text = text;
            Path = path;
        }

        public string Text { get; }
        public string Path { get; }
        public string Url { get; protected set; }
        public int SortIndex { get; set; }
        public MenuItemAlignment Alignment { get; set; }
        public string AuthorizationPolicy { get; set; }
    }

    public class UrlMenuItem : MenuItem
    {
        public UrlMenuItem(string text, string path, string url) : base(text, path)
        {
            Url = url;
        }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleDetails
    {
        public string Name { get; set; }
    }

    public class ProtectedModuleOptions
    {
        public List<ModuleDetails> Items { get; } = new List<ModuleDetails>();
    }
}

namespace EPiServer.Framework.Localization
{
    // Reads every XML language file in the host's lang folder: <languages><language id="en">...</language></languages>
    public class LocalizationService
    {
        private readonly List<XElement> languages;

        public LocalizationService(string folder)
        {
            languages = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("language")).ToList()
                : new List<XElement>();
        }

        /// <summary>
        /// In this stub a path found in no file gives back the path itself, whereas the CMS's
        /// LocalizationService returns a missing-text message.
        /// </summary>
        public string GetString(string path)
        {
            var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return languages.OrderBy(l => (string)l.Attribute("id") == culture ? 0 : 1)
                .Select(l => l.XPathSelectElement("." + path)?.Value)
                .FirstOrDefault(text => text != null) ?? path;
        }
    }
}

namespace EPiServer.Authorization
{
    public static class AuthorizationOptionsExtensions
    {
        public static void TryAddPolicy(this AuthorizationOptions options, string name, Action<AuthorizationPolicyBuilder> configurePolicy)
        {
            if (options.GetPolicy(name) == null)
            {
                options.AddPolicy(name, configurePolicy);
            }
        }
    }
}
