using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;
using Openlab.Net;

namespace HouseClient
{
    public class HousePostData
    {
        public string Url { get; set; }
        public Encoding HtmEncoding { get; set; }
        public BrowseModel BrowseModel { get; set; }

        public string DownloadString(string url) { throw new NotImplementedException(); }
        public string DownloadString(string url, string referer) { throw new NotImplementedException(); }
        public void DownloadString(string url, string referer, Dictionary<string, string> headers, ref string body, ref string arg) { }
        public void DownloadString(Uri url, string referer, Dictionary<string, string> headers, ref string body, ref string arg) { }

        public void PostForm(string url, string referer, HousePostWebPage page, IDictionary<string, string> headers, ref string body) { }
        public void PostForm(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, out string html) { html = null; }
        public void PostForm(string url, HousePostWebPage page, ref string body) { }

        public Image GetImage(string url, string referer, Dictionary<string, string> headers) { throw new NotImplementedException(); }

        public Cookie FindCookie(string url, string name) { throw new NotImplementedException(); }
        public void SetCookie(Cookie cookie) { }
        public List<Cookie> GetCookiesFromReponseHead(string setCookieHeader, string host) { throw new NotImplementedException(); }
    }
}
