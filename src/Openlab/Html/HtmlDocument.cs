using System.Collections.Generic;
using HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlDocument
    {
        private HtmlElement root;

        static HtmlDocument()
        {
            // HtmlAgilityPack lets a form overlap its content by default: make it an ordinary element so
            // the inputs are its children.
            HtmlNode.ElementsFlags.Remove("form");
        }

        public static HtmlDocument Create(string html)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html ?? string.Empty);
            HtmlDocument result = new HtmlDocument();
            result.root = HtmlElement.Wrap(doc.DocumentNode);
            return result;
        }

        public List<HtmlElement> GetElementsByTagName(string tagName)
        {
            return root.GetElementsByTagName(tagName);
        }

        public HtmlElement GetElementById(string id)
        {
            return root.GetElementById(id);
        }
    }
}
