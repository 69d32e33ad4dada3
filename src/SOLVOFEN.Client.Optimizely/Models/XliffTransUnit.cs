/*
 * Moves one translatable property between XLIFF and content properties. The XElement constructor
 * recurses through group children, so a local block inside another becomes a tree of units.
 * ToXliff writes that same shape back: a group for each ContentAreaItems entry, or else a
 * trans-unit when there is source text. TargetToPropertyData is the final step and copies the
 * translated text into a PropertyData.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EPiServer.Core;

namespace SOLVOFEN.Client.Optimizely.Models
{
    /// <summary>
    /// One translatable property in XLIFF: a &lt;trans-unit&gt; with its text in &lt;source&gt; and the translation in &lt;target&gt;,
    /// or, for a local block, a &lt;group&gt; whose ContentAreaItems hold the block's own units.
    /// </summary>
    public class XliffTransUnit
    {
        public XliffTransUnit()
        {
        }

        public XliffTransUnit(XElement element)
        {
            // A missing id attribute casts to null, and the ?? turns it into an XmlException for
            // groups and trans-units alike.
            id = (string)element.Attribute("id") ?? throw new XmlException($"<{element.Name}> has no id.");
            if (element.Name.LocalName == "group")
            {
                // A group becomes a single item whose id matches the group's, with resname used as
                // both name and TypeName. Every child element is parsed as a unit, so any child
                // that is neither a group nor a trans-unit throws.
                ContentAreaItems = new List<XliffContentAreaItem>
                {
                    new XliffContentAreaItem
                    {
                        id = id,
                        name = (string)element.Attribute("resname"),
                        TypeName = (string)element.Attribute("resname"),
                        transUnits = element.Elements().Select(e => new XliffTransUnit(e)).ToList()
                    }
                };
            }
            else if (element.Name.LocalName == "trans-unit")
            {
                // A missing source or target element leaves that field null. ToXliff then writes
                // nothing for a null source and leaves out the target.
                source = element.Element("source")?.Value;
                target = element.Element("target")?.Value;
            }
            else
            {
                throw new XmlException($"<{element.Name}> is not a translation unit.");
            }
        }

        public string id { get; set; }
        public string source { get; set; }
        public string target { get; set; }
        public List<XliffContentAreaItem> ContentAreaItems { get; set; }

        public void ToXliff(XmlWriter xmlWriter)
        {
            // When a unit has no items and a null source, for example an empty trans-unit that was
            // read in, nothing at all is written.
            if (ContentAreaItems != null && ContentAreaItems.Count > 0)
            {
                foreach (var item in ContentAreaItems)
                {
                    xmlWriter.WriteStartElement("group");
                    // Every group takes the unit's own id, so a unit with two items writes two
                    // groups with the same id.
                    xmlWriter.WriteAttributeString("id", id);
                    // Only TypeName is written as resname; the item's name is not written.
                    xmlWriter.WriteAttributeString("resname", item.TypeName);
                    foreach (var unit in item.transUnits)
                    {
                        unit.ToXliff(xmlWriter);
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            else if (source != null)
            {
                xmlWriter.WriteStartElement("trans-unit");
                xmlWriter.WriteAttributeString("id", id);
                // WriteElementString escapes its text, so markup such as "<p>Hi</p>" in source is
                // written as escaped text and not as child elements.
                xmlWriter.WriteElementString("source", source);
                if (target != null)
                {
                    xmlWriter.WriteElementString("target", target);
                }
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Puts the target text into the property: a string list gets it as its one item, still joined with '|'.
        /// </summary>
        public PropertyData TargetToPropertyData(PropertyData property)
        {
            if (property.PropertyValueType == typeof(string[]))
            {
                // For example, a target of "news|home" gives the one-item array ["news|home"], not
                // two tags.
                property.Value = new[] { target };
            }
            else
            {
                // Every other property gets the target string itself, and an empty or missing
                // target clears the value to null.
                property.Value = string.IsNullOrEmpty(target) ? null : target;
            }
            return property;
        }
    }
}
