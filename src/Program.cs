/*
 * Command-line entry point that builds a site poster from the arguments and the config file's
 * appSettings, logs in, and then checks the login, posts listing files, or deletes one listing.
 * Results go to standard output, captcha prompts to standard error, and captcha answers are read
 * from standard input through the InputImageCode event. The exit code is 0 when every step
 * succeeded, 1 when login, loading or any operation failed, and 2 for bad arguments. Site calls
 * report through callbacks whose results are read right after each call returns.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Openlab.Utils;

namespace HouseClient
{
    public static class Program
    {
        private const string UsageText =
            "usage: mono HousePost.exe SITE CITYID USER PASSWORD COMMAND [ARGS]\n" +
            "  SITE     anjuke | focus | qfang\n" +
            "  CITYID   the site's city code (anjuke: sh, qfang: shanghai, ...)\n" +
            "  COMMAND  login | check | post FILE... | delete FILE REFID\n" +
            "The broker's City, MobileNo, DisplayName and IsCheckMobileNo are read from HousePost.exe.config.";

        private static NameValueCollection _settings;

        // The broker's settings: HousePost.exe.config's appSettings unless a test sets others.
        public static NameValueCollection Settings
        {
            get { return _settings ?? ConfigurationManager.AppSettings; }
            set { _settings = value; }
        }

        public static int Main(string[] args)
        {
            // UTF-8 without a byte order mark, so non-ASCII text such as the site names prints
            // without a leading BOM.
            Console.OutputEncoding = new UTF8Encoding(false);

            HousePostBase site = null;
            // Arguments after the fifth are counted: login and check take none, post takes at
            // least one file, delete exactly a file and a reference id, so "anjuke sh u p delete
            // house1 123" gives 2.
            string command = args.Length >= 5 ? args[4] : null;
            int count = args.Length - 5;
            if (((command == "login" || command == "check") && count == 0) || (command == "post" && count > 0) || (command == "delete" && count == 2))
            {
                try
                {
                    site = CreateSite(args[0], args[1], args[2], args[3]);
                }
                catch (ArgumentException)
                {
                }
            }
            if (site == null)
            {
                Console.WriteLine(UsageText);
                return 2;
            }
            // Subscribed before any site call, so a captcha request from any later call is
            // answered on the console.
            site.InputImageCode += (sender, e) => AnswerImageCode(e);

            HouseData deleteData = null;
            // The delete file is loaded before logging in, so a bad file fails without any login.
            if (command == "delete")
            {
                deleteData = Load(args[5]);
                if (deleteData == null)
                {
                    return 1;
                }
            }

            bool loggedIn = false;
            // loggedIn is read as soon as Login returns, so the callback must have run by then; if
            // it has not, the command ends with exit code 1.
            site.Login((ok, message) =>
            {
                loggedIn = ok;
                Console.WriteLine(ok ? "LOGIN OK" : "LOGIN FAILED: " + message);
            });
            if (!loggedIn)
            {
                return 1;
            }

            bool all = true;
            if (command == "check")
            {
                bool checkedIn = false;
                // An exception from CheckLogin is logged and counts as not logged in.
                try
                {
                    checkedIn = site.CheckLogin();
                }
                catch (Exception ex)
                {
                    LogManager.Error("CheckLogin", ex);
                }
                Console.WriteLine("CHECK " + (checkedIn ? "true" : "false"));
                all = checkedIn;
            }
            else if (command == "post")
            {
                for (int i = 5; i < args.Length; i++)
                {
                    string file = args[i];
                    HouseData data = Load(file);
                    if (data == null)
                    {
                        all = false;
                        continue;
                    }
                    // all is and-ed with each result, so one failure sticks while the remaining
                    // files still post; success prints "OK file url refid", with "-" for a missing
                    // url or id.
                    site.Post(data, status => all &= Report(file, status, Field(status.Url) + " " + Field(status.RefId)));
                }
            }
            else if (command == "delete")
            {
                site.Delete(deleteData, args[6], status => all &= Report(args[5], status, args[6]));
            }
            return all ? 0 : 1;
        }

        /// <summary>
        /// Unknown site names throw ArgumentException; the broker's city goes to the global current
        /// user and the rest onto the poster, with missing settings read as empty strings.
        /// </summary>
        public static HousePostBase CreateSite(string site, string cityId, string userName, string password)
        {
            HousePostBase post;
            WebSiteInfo info = new WebSiteInfo();
            info.SiteKeyName = site;
            switch (site)
            {
                case "anjuke":
                    post = new PostAnjuke();
                    info.SiteName = "安居客";
                    break;
                case "focus":
                    post = new PostFocus();
                    info.SiteName = "搜狐焦点";
                    break;
                case "qfang":
                    post = new QfangPost();
                    info.SiteName = "Q房网";
                    break;
                default:
                    throw new ArgumentException("unknown site: " + site);
            }
            post.WebSite = info;
            post.CityId = cityId;
            post.CurrentSiteUser = new SiteUser();
            post.CurrentSiteUser.UserName = userName;
            post.CurrentSiteUser.Password = password;

            NameValueCollection settings = Settings;
            HouseGlobal.CurrentUser = new HouseUser();
            HouseGlobal.CurrentUser.City = settings["City"] ?? string.Empty;
            post.MobileNo = settings["MobileNo"] ?? string.Empty;
            post.DisplayName = settings["DisplayName"] ?? string.Empty;
            bool check;
            // Anything but a value parsable as true, including a missing key, leaves mobile
            // checking off.
            post.IsCheckMobileNo = bool.TryParse(settings["IsCheckMobileNo"], out check) && check;
            return post;
        }

        private static HouseData Load(string file)
        {
            try
            {
                return HouseData.Load(file);
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message when the load wrapped one.
                Console.WriteLine("FAILED " + file + ": " + (ex.InnerException ?? ex).Message);
                return null;
            }
        }

        private static bool Report(string file, HousePostStatus status, string details)
        {
            Console.WriteLine(status.Success ? "OK " + file + " " + details : "FAILED " + file + ": " + status.Message);
            return status.Success;
        }

        private static string Field(string value)
        {
            return string.IsNullOrEmpty(value) ? "-" : value;
        }

        // Saves the image as captcha.png and reads the code from standard input; an empty line asks
        // for a new image, a wrong code for another try.
        private static void AnswerImageCode(InputImageCodeArgs e)
        {
            HousePostBase site = e.Sender;
            Image image = e.Image;
            string message = e.Message;
            while (true)
            {
                if (image != null)
                {
                    image.Save("captcha.png", ImageFormat.Png);
                }
                Console.Error.Write(message + " (captcha.png; empty line: new image): ");
                string code = Console.ReadLine();
                // End of input abandons the prompt without sending any code.
                if (code == null)
                {
                    return;
                }
                code = code.Trim();
                if (code.Length > 0)
                {
                    bool again = false;
                    // A rejection keeps the loop going and shows the site's message as the next
                    // prompt.
                    site.InputImageCodeCallback(code, (ok, msg) =>
                    {
                        again = !ok;
                        message = msg;
                    });
                    if (!again)
                    {
                        return;
                    }
                }
                // image changes only if the callback runs; otherwise the previous image is saved
                // again.
                site.ReGetImageCode(img => image = img);
            }
        }
    }
}
