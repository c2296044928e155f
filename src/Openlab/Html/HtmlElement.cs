/*
 * Wraps HtmlAgilityPack nodes in a small DOM-like API used by the form model: tag searches over
 * descendants in document order, lookup by id, entity-decoded attribute and text reads, and the
 * caption that follows a field. Wrappers are cached per node, so other code can compare elements
 * with == and find fields by element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlElement
    {
        // One wrapper per node, so the same element always compares equal by reference.
        private static readonly ConditionalWeakTable<HtmlNode, HtmlElement> wrappers = new ConditionalWeakTable<HtmlNode, HtmlElement>();

        private readonly HtmlNode node;

        private HtmlElement(HtmlNode node)
        {
            this.node = node;
        }

        internal static HtmlElement Wrap(HtmlNode node)
        {
            // GetValue builds a wrapper only on the first request for a node, and the table keeps
            // it only as long as the node itself is alive.
            return node == null ? null : wrappers.GetValue(node, n => new HtmlElement(n));
        }

        internal string TagName
        {
            get { return node.Name; }
        }

        public List<HtmlElement> GetElementsByTagName(string tagName)
        {
            return GetElementsByTagNames(tagName);
        }

        internal List<HtmlElement> GetElementsByTagNames(params string[] tagNames)
        {
            List<HtmlElement> list = new List<HtmlElement>();
            // Descendants leaves out this element itself, so a form never matches its own tag.
            foreach (HtmlNode n in node.Descendants())
            {
                if (n.NodeType == HtmlNodeType.Element)
                {
                    foreach (string tagName in tagNames)
                    {
                        // Tag names compare case-insensitively, and one call can look for several
                        // tags at once.
                        if (string.Equals(n.Name, tagName, StringComparison.OrdinalIgnoreCase))
                        {
                            list.Add(Wrap(n));
                            // Stops at the first matching name, so a name repeated in tagNames
                            // never adds a node twice.
                            break;
                        }
                    }
                }
            }
            return list;
        }

        internal HtmlElement GetElementById(string id)
        {
            foreach (HtmlNode n in node.Descendants())
            {
                // First element in document order with exactly this id; null when none has it.
                if (n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("id", null) == id)
                {
                    return Wrap(n);
                }
            }
            return null;
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            HtmlAttribute attr = node.Attributes[name];
            // Values are entity-decoded, so &amp; comes back as &; a missing attribute gives
            // defaultValue untouched.
            return attr == null ? defaultValue : HtmlEntity.DeEntitize(attr.Value);
        }

        public string Text
        {
            get { return TextOf(node); }
        }

        public string HTML
        {
            get { return node.OuterHtml; }
        }

        public string CssClass
        {
            get { return GetAttributeString("class", string.Empty); }
        }

        public string Id
        {
            get { return GetAttributeString("id", string.Empty); }
        }

        public HtmlElement Parent
        {
            get { return Wrap(node.ParentNode); }
        }

        // The text right after the element (a radio's or checkbox's caption): the first non-blank sibling,
        // stopping at the next field or line break.
        internal string NextText
        {
            get
            {
                for (HtmlNode n = node.NextSibling; n != null; n = n.NextSibling)
                {
                    if (n.NodeType == HtmlNodeType.Comment)
                    {
                        continue;
                    }
                    if (n.NodeType == HtmlNodeType.Element && (n.Name == "input" || n.Name == "select" || n.Name == "textarea" || n.Name == "br"))
                    {
                        break;
                    }
                    // Text nodes and other elements alike give their decoded text; whitespace-only
                    // ones are passed over.
                    string text = TextOf(n).Trim();
                    if (text.Length > 0)
                    {
                        return text;
                    }
                }
                return string.Empty;
            }
        }

        private static string TextOf(HtmlNode n)
        {
            // Script and style bodies are kept as written.
            return n.Name == "script" || n.Name == "style" ? n.InnerText : HtmlEntity.DeEntitize(n.InnerText);
        }
    }
}
