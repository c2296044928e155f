using System;
using System.Collections.Generic;

namespace Openlab.Utils.Html
{
    public class HtmlElement
    {
        public List<HtmlElement> GetElementsByTagName(string tagName) { throw new NotImplementedException(); }
        public string GetAttributeString(string name, string defaultValue) { throw new NotImplementedException(); }
        public string Text { get; set; }
        public string HTML { get; set; }
        public string CssClass { get; set; }
        public string Id { get; set; }
        public HtmlElement Parent { get; set; }
    }
}
