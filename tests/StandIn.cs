using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SiteStub;

namespace HouseClient.Tests
{
    // Starts the stand-in websites once, in-process, on a free loopback port, and routes every request there.
    public static class StandIn
    {
        private static readonly object sync = new object();
        private static StubServer server;

        public static void Start()
        {
            lock (sync)
            {
                if (server != null) return;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = new StubServer(port);
                server.Start();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            }
        }

        // Logs the site in; the site when it succeeded, else null with the site's message.
        public static HousePostBase Login(HousePostBase site, out string message)
        {
            bool success = false;
            string said = null;
            site.Login((ok, msg) =>
            {
                success = ok;
                said = msg;
            });
            message = said;
            return success ? site : null;
        }

        // A listing file from tests/data, its images made beside it.
        public static HouseData Listing(string name)
        {
            // CodeBase, not Location: xunit runs a shadow copy of the assembly, without data/ beside it.
            string dir = Path.Combine(Path.GetDirectoryName(new System.Uri(typeof(StandIn).Assembly.CodeBase).LocalPath), "data");
            lock (sync)
            {
                foreach (string image in new[] { "indoor.png", "layout.png", "garden.png" })
                {
                    string path = Path.Combine(dir, image);
                    if (File.Exists(path)) continue;
                    using (var bitmap = new Bitmap(8, 6))
                    {
                        bitmap.SetPixel(image.Length % 8, 1, Color.Red);
                        bitmap.Save(path, ImageFormat.Png);
                    }
                }
            }
            return HouseData.Load(Path.Combine(dir, name));
        }
    }
}
