using System;
using System.Collections.Generic;

namespace Openlab.Utils.Html
{
    public class HtmlDocument
    {
        public static HtmlDocument Create(string html) { throw new NotImplementedException(); }
        public List<HtmlElement> GetElementsByTagName(string tagName) { throw new NotImplementedException(); }
        public HtmlElement GetElementById(string id) { throw new NotImplementedException(); }
    }
}
