/*
 * Acts as a small browser for one poster: every request passes through Send. Send attaches the
 * shared cookie container, fixed browser headers and any caller headers, then records the final
 * URL and the response. The DownloadString, PostForm, GetImage and PostMultipart overloads only
 * shape the body and content type before reaching Send through Request, which decodes the answer
 * with HtmEncoding. Cookies set by any answer stay in BrowseModel.Cookies and go out with later
 * requests, so calls on one instance share a session. Url and BrowseModel.Response describe only
 * the latest request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Openlab.Net;
using Openlab.Utils;
using Openlab.Utils.Html;

namespace HouseClient
{
    public class HousePostData
    {
        public const string DefaultUserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/30.0.1599.101 Safari/537.36";

        /// <summary>
        /// Splits a comma-joined Set-Cookie header only at a comma that is followed by name=, so
        /// the comma after a weekday name inside an expires value is left alone.
        /// </summary>
        private static readonly Regex _cookieSeparator = new Regex(@",(?=\s*[^;,=\s]+=)");

        public HousePostData(Encoding encoding)
        {
            HtmEncoding = encoding;
            BrowseModel = new BrowseModel();
        }

        public string Url { get; set; }
        public Encoding HtmEncoding { get; set; }
        public BrowseModel BrowseModel { get; set; }

        public string DownloadString(string url)
        {
            return DownloadString(url, null);
        }

        public string DownloadString(string url, string referer)
        {
            // A GET with no extra headers; null when no answer came.
            return Request(new Uri(url), referer, null, null, null);
        }

        // arg, when given, is sent as the urlencoded body of a POST; body receives the page.
        public void DownloadString(string url, string referer, Dictionary<string, string> headers, ref string body, ref string arg)
        {
            // Only converts url to a Uri for the overload below.
            DownloadString(new Uri(url), referer, headers, ref body, ref arg);
        }

        public void DownloadString(Uri url, string referer, Dictionary<string, string> headers, ref string body, ref string arg)
        {
            // A null or empty arg sends a GET. Otherwise arg is only encoded with HtmEncoding,
            // with no escaping here, so it must already be in name=value&name=value form.
            if (string.IsNullOrEmpty(arg))
            {
                body = Request(url, referer, headers, null, null);
            }
            else
            {
                body = Request(url, referer, headers, "application/x-www-form-urlencoded", HtmEncoding.GetBytes(arg));
            }
        }

        public void PostForm(string url, string referer, HousePostWebPage page, IDictionary<string, string> headers, ref string body)
        {
            body = Post(url, referer, page, headers);
        }

        public void PostForm(string url, string referer, HousePostWebPage page, Dictionary<string, string> headers, out string html)
        {
            html = Post(url, referer, page, headers);
        }

        /// <summary>
        /// Sends with no referer and no extra headers.
        /// </summary>
        public void PostForm(string url, HousePostWebPage page, ref string body)
        {
            body = Post(url, null, page, null);
        }

        public Image GetImage(string url, string referer, Dictionary<string, string> headers)
        {
            // Null when no answer came; bytes that do not form an image make Image.FromStream
            // throw. The stream is left open because the returned image may still read from it.
            byte[] data = Send(new Uri(url), referer, headers, null, null);
            if (data == null)
            {
                return null;
            }
            return Image.FromStream(new MemoryStream(data));
        }

        public string PostMultipart(string url, string referer, IDictionary<string, string> headers, IDictionary<string, string> values,
            string fileFieldName, string fileName, string contentType, byte[] fileData)
        {
            // The boundary is the current tick count in hex, so it differs from one call to the
            // next.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            StringBuilder head = new StringBuilder();
            if (values != null)
            {
                foreach (KeyValuePair<string, string> kv in values)
                {
                    // Each entry of values becomes its own text part, written in HtmEncoding.
                    head.Append("--").Append(boundary).Append("\r\n");
                    head.Append("Content-Disposition: form-data; name=\"").Append(kv.Key).Append("\"\r\n\r\n");
                    head.Append(kv.Value).Append("\r\n");
                }
            }
            // The file part comes after all text parts; its raw bytes follow this header
            // unchanged.
            head.Append("--").Append(boundary).Append("\r\n");
            head.Append("Content-Disposition: form-data; name=\"").Append(fileFieldName).Append("\"; filename=\"").Append(fileName).Append("\"\r\n");
            head.Append("Content-Type: ").Append(contentType).Append("\r\n\r\n");

            MemoryStream stream = new MemoryStream();
            byte[] bytes = HtmEncoding.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(fileData, 0, fileData.Length);
            // The final delimiter carries the trailing -- that ends the multipart body.
            bytes = HtmEncoding.GetBytes("\r\n--" + boundary + "--\r\n");
            stream.Write(bytes, 0, bytes.Length);
            return Request(new Uri(url), referer, headers, "multipart/form-data; boundary=" + boundary, stream.ToArray());
        }

        public Cookie FindCookie(string url, string name)
        {
            // GetCookies returns only cookies whose domain and path match url. The first one whose
            // name matches exactly, case included, is returned, and null when none does.
            foreach (Cookie cookie in BrowseModel.Cookies.GetCookies(new Uri(url)))
            {
                if (cookie.Name == name)
                {
                    return cookie;
                }
            }
            return null;
        }

        public void SetCookie(Cookie cookie)
        {
            // Once the cookie is in the container, every later request to a matching domain and
            // path sends it.
            BrowseModel.Cookies.Add(cookie);
        }

        // setCookieHeader is the comma-joined Set-Cookie header; a cookie without a Domain gets host.
        public List<Cookie> GetCookiesFromResponseHead(string setCookieHeader, string host)
        {
            List<Cookie> cookies = new List<Cookie>();
            if (string.IsNullOrEmpty(setCookieHeader))
            {
                return cookies;
            }
            foreach (string item in _cookieSeparator.Split(setCookieHeader))
            {
                // The first part is name=value; a piece whose first part lacks = or starts with
                // it, such as =x, is skipped.
                string[] parts = item.Split(';');
                int index = parts[0].IndexOf('=');
                if (index < 1)
                {
                    continue;
                }
                Cookie cookie = new Cookie();
                // The Cookie setters throw CookieException for a name or value they reject, and
                // such a cookie is skipped.
                try
                {
                    cookie.Name = parts[0].Substring(0, index).Trim();
                    cookie.Value = parts[0].Substring(index + 1).Trim();
                }
                catch (CookieException)
                {
                    continue;
                }
                // Defaults are host and the root path, replaced when Domain or Path attributes are
                // present.
                cookie.Domain = host;
                cookie.Path = "/";
                // Attribute names are compared ignoring case, and any attribute not listed is
                // ignored. An expires value that does not parse leaves the cookie without an
                // expiry.
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] attr = parts[i].Split(new char[] { '=' }, 2);
                    string value = attr.Length > 1 ? attr[1].Trim() : string.Empty;
                    switch (attr[0].Trim().ToLowerInvariant())
                    {
                        case "domain":
                            cookie.Domain = value;
                            break;
                        case "path":
                            cookie.Path = value;
                            break;
                        case "expires":
                            DateTime expires;
                            if (DateTime.TryParse(value, out expires))
                            {
                                cookie.Expires = expires;
                            }
                            break;
                        case "httponly":
                            cookie.HttpOnly = true;
                            break;
                        case "secure":
                            cookie.Secure = true;
                            break;
                    }
                }
                cookies.Add(cookie);
            }
            return cookies;
        }

        private string Post(string url, string referer, HousePostWebPage page, IDictionary<string, string> headers)
        {
            TextField plain = page.PlainTextField;
            // A page with a plain text field sends that field's value alone as text/plain;
            // otherwise GetPostData supplies a form-encoded body. A null body is sent as empty
            // bytes, so the method is still POST.
            string data = plain != null ? plain.FieldValue : page.GetPostData(HtmEncoding);
            string contentType = plain != null ? "text/plain" : "application/x-www-form-urlencoded";
            return Request(new Uri(url), referer, headers, contentType, HtmEncoding.GetBytes(data ?? string.Empty));
        }

        private string Request(Uri uri, string referer, IDictionary<string, string> headers, string contentType, byte[] data)
        {
            byte[] bytes = Send(uri, referer, headers, contentType, data);
            // Decoded with HtmEncoding whatever charset the response declares; null when no answer
            // came.
            return bytes == null ? null : HtmEncoding.GetString(bytes);
        }

        // GET when data is null, else POST; the body of the answer (also of an error status), or null
        // when no answer came.
        private byte[] Send(Uri uri, string referer, IDictionary<string, string> headers, string contentType, byte[] data)
        {
            // Url starts as the requested address and the old Response is cleared, so after a
            // failure neither describes an earlier request.
            Url = uri.OriginalString;
            BrowseModel.Response = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // The shared container both sends stored cookies and takes in the ones this answer
            // sets.
            request.CookieContainer = BrowseModel.Cookies;
            request.AllowAutoRedirect = BrowseModel.Redirect;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.UserAgent = DefaultUserAgent;
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Headers["Accept-Language"] = "zh-CN,zh;q=0.8";
            // With Expect: 100-continue off, a POST body is sent at once instead of waiting for
            // the server's go-ahead.
            request.ServicePoint.Expect100Continue = false;
            if (!string.IsNullOrEmpty(referer))
            {
                request.Referer = referer;
            }
            request.Method = data == null ? "GET" : "POST";
            if (contentType != null)
            {
                request.ContentType = contentType;
            }
            // Caller headers are applied last, so they override the referer, content type, accept
            // and user agent set above.
            ApplyHeaders(request, headers);

            HttpWebResponse response;
            try
            {
                if (data != null)
                {
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // An HTTP error status still carries a response, which is read like a success so
                // the caller sees the error page. Only a failure with no response, such as a
                // timeout or a refused connection, is logged and returns null.
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    LogManager.Error("HousePostData " + request.Method + " " + uri.AbsoluteUri + ": " + ex.Message);
                    return null;
                }
            }

            // Kept so callers can read its status and headers after this returns; its stream is
            // closed below.
            BrowseModel.Response = response;
            int status = (int)response.StatusCode;
            string location = response.Headers["Location"];
            if (!request.AllowAutoRedirect && status >= 300 && status < 400 && !string.IsNullOrEmpty(location))
            {
                Url = HousePostBase.GetContextUrl(uri.AbsoluteUri, location);
            }
            else if (response.ResponseUri != null && response.ResponseUri != uri)
            {
                Url = response.ResponseUri.AbsoluteUri;
            }

            try
            {
                // The whole body is copied into memory before the response is closed.
                using (Stream stream = response.GetResponseStream())
                {
                    MemoryStream memory = new MemoryStream();
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            finally
            {
                response.Close();
            }
        }

        private static void ApplyHeaders(HttpWebRequest request, IDictionary<string, string> headers)
        {
            if (headers == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Restricted headers cannot be set through the Headers collection of an
                // HttpWebRequest, so each of these goes to its own property. content-length is
                // dropped because Send sets it from the data.
                switch (header.Key.ToLowerInvariant())
                {
                    case "referer":
                        request.Referer = header.Value;
                        break;
                    case "content-type":
                        request.ContentType = header.Value;
                        break;
                    case "accept":
                        request.Accept = header.Value;
                        break;
                    case "user-agent":
                        request.UserAgent = header.Value;
                        break;
                    case "connection":
                        // Any Connection value other than close keeps the connection alive.
                        request.KeepAlive = !string.Equals(header.Value, "close", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "host":
                        request.Host = header.Value;
                        break;
                    case "content-length":
                        break;
                    default:
                        // Other names go into the collection and replace a value already there;
                        // another restricted name not handled above, such as Range, makes this
                        // throw.
                        request.Headers[header.Key] = header.Value;
                        break;
                }
            }
        }
    }
}
