/*
 * Browsing state: whether to follow redirects (on by default), a fresh cookie container, and the
 * last response.
 */
using System;
using System.Net;

namespace Openlab.Net
{
    public class BrowseModel
    {
        public BrowseModel()
        {
            Redirect = true;
            Cookies = new CookieContainer();
        }

        public bool Redirect { get; set; }
        public CookieContainer Cookies { get; set; }
        public HttpWebResponse Response { get; set; }
    }
}
