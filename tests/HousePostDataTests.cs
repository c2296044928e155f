/*
 * Runs a small HttpListener on a free loopback port and checks HousePostData against it. With
 * Redirect off a 302 is not followed, but Url still reports the Location target. With Redirect on,
 * the target's body is returned. A 404 gives the error body instead of throwing.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace HouseClient.Tests
{
    // The HTTP client's rules that PostAnjuke's AutoLocation rests on, on a loopback server of the test's own
    // (the proxy that StandIn sets is bypassed for loopback addresses).
    public class HousePostDataTests
    {
        [Fact]
        public void RedirectOffGivesLocationAndErrorStatusGivesBody()
        {
            StandIn.Start();
            // Binding to port 0 lets the system choose a free port, which is released again before
            // HttpListener takes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // The thread is a background thread, and GetContext throws HttpListenerException once
            // listener.Stop runs, which ends the loop.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    if (path == "/hop") context.Response.Redirect("/target");
                    // /hop answers 302 with Location /target, /missing answers 404, and any other
                    // path answers 200. Every body is "page " followed by the path.
                    context.Response.StatusCode = path == "/missing" ? 404 : path == "/hop" ? 302 : 200;
                    byte[] body = Encoding.UTF8.GetBytes("page " + path);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                var client = new HousePostData(Encoding.UTF8);

                client.BrowseModel.Redirect = false;
                client.DownloadString(root + "hop", null);
                // The redirect was not followed, yet Url holds the Location target root +
                // "target".
                Assert.Equal(root + "target", client.Url);

                client.BrowseModel.Redirect = true;
                Assert.Equal("page /target", client.DownloadString(root + "hop", null));
                Assert.Equal(root + "target", client.Url);

                Assert.Equal("page /missing", client.DownloadString(root + "missing"));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
