// Stand-in for the listing websites (Anjuke, Focus, Qfang and the hosts they use): one HttpListener on this
// machine serves every host; the program reaches it through http_proxy, so the request line carries the host.
// This file is the shared core: dispatch by host, sessions by cookie, form and multipart parsing, seed data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SiteStub
{
    public class StubServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<StubSite> sites = new List<StubSite>();
        private readonly object sync = new object();

        public StubServer(int port)
        {
            listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            JObject seed;
            using (var reader = new StreamReader(typeof(StubServer).Assembly.GetManifestResourceStream("seed.json"), Encoding.UTF8))
            {
                seed = JObject.Parse(reader.ReadToEnd());
            }
            foreach (var type in typeof(StubServer).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(StubSite)) && !type.IsAbstract)
                {
                    var site = (StubSite)Activator.CreateInstance(type);
                    site.Seed = seed;
                    sites.Add(site);
                }
            }
        }

        public void Start()
        {
            listener.Start();
            var thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Requests are served one at a time under this lock, so a slow handler holds up
                // every host behind it, unlike the real sites, which answer many clients at once.
                lock (sync)
                {
                    Serve(context);
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string host = context.Request.Url.Host.ToLowerInvariant();
            StubSite site = sites.Find(s => s.Serves(host));
            var response = new StubResponse();
            try
            {
                if (site == null)
                {
                    response.Status = 404;
                    response.Body = "no such host";
                }
                else
                {
                    response = site.Handle(new StubRequest(context.Request, site.Encoding)) ?? StubResponse.NotFound();
                }
            }
            catch (Exception ex)
            {
                response = new StubResponse { Status = 500, Body = ex.ToString() };
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url, response.Status);
            try
            {
                response.Write(context.Response, site == null ? Encoding.UTF8 : site.Encoding);
            }
            catch (Exception ex)
            {
                Console.WriteLine("write failed: " + ex.Message);
            }
        }

        public static void Main(string[] args)
        {
            int port = 0;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono SiteStub.exe PORT");
                Environment.Exit(2);
            }
            new StubServer(port).Start();
            Console.WriteLine("listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Session : Dictionary<string, object>
    {
        public string User;
    }

    public abstract class StubSite
    {
        /// <summary>
        /// Sessions stay here until the process ends and are never expired, so a cookie keeps its
        /// login indefinitely, unlike the real sites, where a login times out (todgo's own page
        /// reports a login timeout when the session is gone).
        /// </summary>
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private int lastSession;

        public JObject Seed { get; set; }

        public virtual Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public abstract bool Serves(string host);

        public abstract StubResponse Handle(StubRequest req);

        // The session named by the request's cookie, or null.
        public Session GetSession(StubRequest req, string cookieName)
        {
            Session session;
            string id = req.Cookie(cookieName);
            return id != null && sessions.TryGetValue(id, out session) ? session : null;
        }

        // A new session, its cookie set on the response.
        public Session NewSession(StubResponse resp, string cookieName)
        {
            string id = string.Format("{0:X8}{1:X24}", ++lastSession, DateTime.Now.Ticks);
            var session = new Session();
            sessions[id] = session;
            resp.SetCookie(cookieName, id);
            return session;
        }

        // The session of the request, or a new one when it has none.
        public Session EnsureSession(StubRequest req, StubResponse resp, string cookieName)
        {
            return GetSession(req, cookieName) ?? NewSession(resp, cookieName);
        }
    }

    public class StubFile
    {
        public string Name;
        public string FileName;
        public string ContentType;
        public byte[] Data;
    }

    public class StubRequest
    {
        public readonly string Method;
        public readonly string Host;
        public readonly string Path;
        public readonly Uri Url;
        public readonly byte[] Body;
        public readonly List<KeyValuePair<string, string>> Query = new List<KeyValuePair<string, string>>();
        public readonly List<KeyValuePair<string, string>> Form = new List<KeyValuePair<string, string>>();
        public readonly List<StubFile> Files = new List<StubFile>();
        public readonly Encoding Encoding;
        private readonly HttpListenerRequest raw;

        public StubRequest(HttpListenerRequest request, Encoding encoding)
        {
            raw = request;
            Encoding = encoding;
            Method = request.HttpMethod;
            Url = request.Url;
            Host = request.Url.Host.ToLowerInvariant();
            Path = request.Url.AbsolutePath;
            ParseUrlEncoded(RawQuery(request.RawUrl), Query);
            using (var ms = new MemoryStream())
            {
                if (request.HasEntityBody)
                {
                    request.InputStream.CopyTo(ms);
                }
                Body = ms.ToArray();
            }
            string type = request.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                ParseMultipart(type.Substring(type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Trim('"'));
            }
            else if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                ParseUrlEncoded(BodyText, Form);
            }
        }

        public string BodyText
        {
            get { return Encoding.GetString(Body); }
        }

        public string Header(string name)
        {
            return raw.Headers[name];
        }

        public string Cookie(string name)
        {
            Cookie cookie = raw.Cookies[name];
            return cookie == null ? null : cookie.Value;
        }

        // The first form value of that name, else the first query value, else null.
        public string this[string name]
        {
            get
            {
                List<string> values = All(name);
                return values.Count > 0 ? values[0] : null;
            }
        }

        public List<string> All(string name)
        {
            var values = new List<string>();
            foreach (var pair in Form)
            {
                if (pair.Key == name) values.Add(pair.Value);
            }
            foreach (var pair in Query)
            {
                if (pair.Key == name) values.Add(pair.Value);
            }
            return values;
        }

        public StubFile File(string name)
        {
            return Files.Find(f => f.Name == name);
        }

        private void ParseUrlEncoded(string text, List<KeyValuePair<string, string>> into)
        {
            foreach (string part in text.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                into.Add(new KeyValuePair<string, string>(System.Web.HttpUtility.UrlDecode(key, Encoding),
                    System.Web.HttpUtility.UrlDecode(value, Encoding)));
            }
        }

        private void ParseMultipart(string boundary)
        {
            byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(Body, mark, 0);
            while (pos >= 0)
            {
                int start = pos + mark.Length;
                if (start + 2 > Body.Length || (Body[start] == '-' && Body[start + 1] == '-')) break;
                int headEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(Body, mark, start);
                if (headEnd < 0 || next < 0) break;
                string head = Encoding.GetString(Body, start, headEnd - start);
                int dataStart = headEnd + 4;
                int dataLength = Math.Max(0, next - 2 - dataStart);
                string name = HeadValue(head, "name");
                string fileName = HeadValue(head, "filename");
                if (fileName != null)
                {
                    var file = new StubFile { Name = name, FileName = fileName, Data = new byte[dataLength] };
                    Array.Copy(Body, dataStart, file.Data, 0, dataLength);
                    int ct = head.IndexOf("Content-Type:", StringComparison.OrdinalIgnoreCase);
                    file.ContentType = ct < 0 ? null : head.Substring(ct + 13).Split('\r')[0].Trim();
                    Files.Add(file);
                }
                else
                {
                    Form.Add(new KeyValuePair<string, string>(name, Encoding.GetString(Body, dataStart, dataLength)));
                }
                pos = next;
            }
        }

        // The query as sent: Mono's listener keeps raw non-ASCII bytes of the request line as Latin-1 characters
        // (Request.Url re-encodes them wrongly), so they become %XX again before decoding.
        private static string RawQuery(string rawUrl)
        {
            int q = rawUrl.IndexOf('?');
            var sb = new StringBuilder();
            foreach (char c in q < 0 ? string.Empty : rawUrl.Substring(q + 1))
            {
                if (c < 0x80) sb.Append(c);
                else if (c <= 0xFF) sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append(Uri.EscapeDataString(c.ToString()));
            }
            return sb.ToString();
        }

        private static string HeadValue(string head, string key)
        {
            int i = head.IndexOf(" " + key + "=\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) i = head.IndexOf(";" + key + "=\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            i += key.Length + 3;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    public class StubResponse
    {
        public int Status = 200;
        public string ContentType = "text/html";
        public string Body = string.Empty;
        public byte[] Bytes;
        public string Location;
        public readonly List<string> Cookies = new List<string>();

        public static StubResponse NotFound()
        {
            return new StubResponse { Status = 404, Body = "not found" };
        }

        public static StubResponse Redirect(string location)
        {
            return new StubResponse { Status = 302, Location = location };
        }

        public static StubResponse Json(string json)
        {
            return new StubResponse { ContentType = "application/json", Body = json };
        }

        public void SetCookie(string name, string value)
        {
            Cookies.Add(string.Format("{0}={1}; Path=/", name, value));
        }

        public void Write(HttpListenerResponse response, Encoding encoding)
        {
            response.StatusCode = Status;
            byte[] data = Bytes ?? encoding.GetBytes(Body ?? string.Empty);
            response.ContentType = Bytes != null || ContentType.Contains("charset") ? ContentType
                : ContentType + "; charset=" + encoding.WebName;
            if (Location != null) response.RedirectLocation = Location;
            foreach (string cookie in Cookies)
            {
                response.Headers.Add("Set-Cookie", cookie);
            }
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.OutputStream.Close();
        }
    }
}
