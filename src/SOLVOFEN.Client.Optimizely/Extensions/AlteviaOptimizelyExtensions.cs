/*
 * Turns CMS content into the add-on's translation structures. ToTreeNode maps a document onto a
 * selected tree node. ToTransUnit makes an XLIFF unit from a property's value, recursing into
 * local blocks. GetUsedContentIds collects the ids of content a property refers to, also recursing
 * into local blocks. Text goes through SanitizeXmlString so the units can be written as XML. When
 * names are asked for, GetUsedContentIds reads the loader and version repository from
 * ServiceLocator.Current, so the locator must be set by then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using SOLVOFEN.Client.API.Contracts;
using SOLVOFEN.Client.Optimizely.Models;

namespace SOLVOFEN.Client.Optimizely.Extensions
{
    public static class AlteviaOptimizelyExtensions
    {
        public static string HtmlEncode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Removes the characters that XML does not allow.
        /// </summary>
        public static string SanitizeXmlString(string text)
        {
            return text == null ? null : new string(text.Where(XmlConvert.IsXmlChar).ToArray());
        }

        public static TreeNode ToTreeNode(this Document document)
        {
            return new TreeNode
            {
                ID = document.ID,
                Name = document.Title,
                Selected = true,
                ContentType = document.DocumentType == "Block" ? TreeContentType.Block : TreeContentType.File
            };
        }

        /// <summary>
        /// The property's text as a translation unit: a string, an XHTML string, a string list joined with '|',
        /// or a local block's own translatable properties. Other values give a unit with nothing to translate.
        /// </summary>
        public static XliffTransUnit ToTransUnit(this PropertyData property)
        {
            var unit = new XliffTransUnit { id = property.Name };
            // A null value, or a value of any other type, matches no case and leaves source null.
            switch (property.Value)
            {
                case string text:
                    unit.source = SanitizeXmlString(text);
                    break;
                case string[] list:
                    // For example, ["news", "home"] gives 'news|home'. The tests expect a
                    // handed-back 'nyheter|hem' to come back as a two-item list.
                    unit.source = SanitizeXmlString(string.Join("|", list));
                    break;
                case BlockData block:
                    // Only the block's language-specific, non-dynamic properties become nested
                    // units. Each goes through this same method, so blocks inside blocks nest
                    // further.
                    var units = block.Property.Where(p => !p.IsDynamicProperty && p.IsLanguageSpecific).Select(p => p.ToTransUnit()).ToList();
                    // The outer unit keeps source null and carries the block as a single
                    // content-area item named after the property. The number of nested units is
                    // stored as an invariant-culture string.
                    unit.ContentAreaItems = new List<XliffContentAreaItem>
                    {
                        new XliffContentAreaItem
                        {
                            id = property.Name,
                            name = block.GetType().Name,
                            TypeName = block.GetType().Name,
                            propertiesCount = units.Count.ToString(CultureInfo.InvariantCulture),
                            transUnits = units
                        }
                    };
                    break;
            }
            return unit;
        }

        /// <summary>
        /// The ids of the content the property refers to: the items of a content area, a content reference,
        /// and those inside a local block; with withName each as "id - name".
        /// </summary>
        public static IEnumerable<string> GetUsedContentIds(this PropertyData property, out string exceptions, string language, bool withName, List<string> itemsStack)
        {
            // Failed loads are reported here, one message per line, instead of being thrown. The
            // value starts empty and is never null.
            exceptions = string.Empty;
            var links = new List<ContentReference>();
            var result = new List<string>();
            switch (property.Value)
            {
                case ContentArea area:
                    links.AddRange(area.Items.Select(i => i.ContentLink));
                    break;
                case ContentReference link:
                    links.Add(link);
                    break;
                case BlockData block:
                    // Every property of a local block is searched, including properties that are
                    // not language-specific, and their messages are appended.
                    foreach (var inner in block.Property)
                    {
                        result.AddRange(inner.GetUsedContentIds(out var innerExceptions, language, withName, itemsStack));
                        exceptions += innerExceptions;
                    }
                    break;
            }

            // Null links and ID 0 are skipped. Duplicates are kept, so a block placed twice in an
            // area gives its id twice.
            foreach (var link in links.Where(l => l != null && l.ID != 0))
            {
                // Rebuilds the link with work id 0, so the id names the content rather than one of
                // its versions.
                var id = new ContentReference(link.ID, 0, link.ProviderName).ToString();
                if (!withName)
                {
                    result.Add(id);
                    continue;
                }
                try
                {
                    var loader = ServiceLocator.Current.GetInstance<IContentLoader>();
                    // With a language, the name comes from that branch only if the branch has a
                    // published version. Otherwise, or with no language, the default load is used,
                    // so a missing branch falls back to the name it gives.
                    var content = string.IsNullOrEmpty(language) || ServiceLocator.Current.GetInstance<IContentVersionRepository>().LoadPublished(link, language) == null
                        ? null
                        : loader.Get<IContent>(link, new LoaderOptions { LanguageLoaderOption.Specific(new CultureInfo(language)) });
                    result.Add($"{id} - {(content ?? loader.Get<IContent>(link))?.Name}");
                }
                catch (Exception ex)
                {
                    // Content whose load throws is left out of the result, and its message is
                    // added to exceptions.
                    exceptions += ex.Message + Environment.NewLine;
                }
            }
            return result;
        }
    }
}
