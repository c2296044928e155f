// Stand-in for Focus (焦点房产网): the broker back office vip.esf.focus.cn (gb2312: login with captcha, broker
// data, sale and rent forms with their community lookups, pictures, results, deletes) and the picture upload
// host v2.imgup.focus.cn, as src/PostFocus.cs uses them (span.item-drop layout).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SiteStub
{
    /// <summary>
    /// Keeps all of its state in static in-memory tables (listings by number, uploaded pictures by
    /// id, the next numbers to hand out and the last captcha code) and handles each request while
    /// holding the lock on the listings table. Logging in needs the captcha code stored in the
    /// session by the image request, then a matching account from the seed data. The two community
    /// lookups also answer before login. A saved sale or rent form creates an unpublished listing
    /// owned by the session's user. Posting the picture page attaches the uploads whose broker
    /// number matches the user's account and publishes the listing. Only published listings of the
    /// user's own kind show on the manage, success and view pages. Uploads need PNG, JPEG or GIF
    /// leading bytes and a known broker number, and answer with an id and a URL built from the
    /// content's MD5 hash.
    /// </summary>
    public class FocusImage
    {
        public string Id;
        public string Ext;
        public string Url;
        public string BrokerNo;
        public string FileName;
        public int Size;
        public string Kind;
        public string Title;
    }

    public class FocusListing
    {
        public int Id;
        public string Kind;
        public string Owner;
        public bool Published;
        public string Title;
        public string Community;
        public string CommunityId;
        public string District;
        public string HotArea;
        public string Price;
        public string Area;
        public string Rooms;
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public readonly Dictionary<string, string> Flags = new Dictionary<string, string>();
        public readonly List<FocusImage> Images = new List<FocusImage>();
    }

    public class Focus : StubSite
    {
        // What the site holds, for the tests: listings by id (lock it to read), and the last captcha code drawn.
        public static readonly Dictionary<int, FocusListing> Listings = new Dictionary<int, FocusListing>();
        public static string LastCode;
        private static readonly Dictionary<string, FocusImage> uploads = new Dictionary<string, FocusImage>();
        private static readonly Random random = new Random();
        private static int nextListing = 1001;
        private static int nextImage = 70001;
        private const string Vip = "vip.esf.focus.cn";
        private const string ImgHost = "v2.imgup.focus.cn";
        private const string Head = @"<!DOCTYPE html>
<html><head><meta http-equiv=""Content-Type"" content=""text/html; charset=gb2312""><title>$title</title></head>
<body>";

        public override Encoding Encoding
        {
            get { return Encoding.GetEncoding("gb2312"); }
        }

        private JObject Data
        {
            get { return (JObject)Seed["focus"]; }
        }

        public override bool Serves(string host)
        {
            return host == Vip || host == ImgHost;
        }

        public override StubResponse Handle(StubRequest req)
        {
            lock (Listings)
            {
                return Serve(req);
            }
        }

        private StubResponse Serve(StubRequest req)
        {
            if (req.Host == ImgHost)
            {
                return req.Path == "/upload_demo.php" && req.Method == "POST" ? Upload(req) : null;
            }
            var resp = new StubResponse();
            Session s = EnsureSession(req, resp, "PHPSESSID");
            JObject account = s.User == null ? null : Account(s.User);
            bool post = req.Method == "POST";
            switch (req.Path)
            {
                case "/login.php":
                    return post ? Login(req, resp, s) : Page(resp, "经纪人登录", LoginForm);
                case "/checkcode.php":
                    return Captcha(resp, s);
                case "/ajax/get_suggest_house.php":
                    return Suggest(resp, AjaxField(req, "q_word"));
                case "/ajax/ajax_check_housename.php":
                    return CheckName(resp, AjaxField(req, "param"));
            }
            if (account == null)
            {
                return Page(resp, "请登录", @"<p>您还没有登录，请<a href=""login.php?type=1"">登录</a></p>");
            }
            string kind = req["do"] == "rent" ? "rent" : "sale";
            string action = req["action"];
            if (req.Path == "/index.php")
            {
                return Page(resp, "经纪人首页", string.Format(@"<p>欢迎您，{0}</p><a href=""entry.php?do=sale"">出售管理</a> <a href=""entry.php?do=rent"">出租管理</a>
<a href=""http://{1}/shop/{2}/index/"">我的店铺</a>", s.User, Vip, account["broker_no"]));
            }
            if (req.Path == "/manager.php" && req["do"] == "managedata")
            {
                string mobile = (string)account["mobile"];
                return Page(resp, "个人资料", string.Format(@"<form method=""post"" action=""manager.php?do=managedata&action=savedata_indie"">
<div>姓名：<input type=""text"" name=""broker_name"" value=""{0}""></div>{1}
</form>", s.User, string.IsNullOrEmpty(mobile) ? "" : @"<div>手机：<input type=""text"" id=""broker_tel"" name=""broker_tel"" value=""" + mobile + @"""></div>"));
            }
            if (req.Path == "/manager.php" && action == "del")
            {
                return Delete(req, resp, s, kind);
            }
            if (req.Path != "/entry.php")
            {
                return null;
            }
            if (post)
            {
                return action == "save" ? Save(req, resp, s, kind) : action == "saveimage" ? SaveImages(req, resp, s, kind) : null;
            }
            FocusListing listing = Find(s, kind, req[kind + "_id"]);
            switch (action)
            {
                case null:
                case "":
                    return Manage(resp, s, kind);
                case "add":
                    return AddPage(resp, kind);
                case "image":
                    if (listing == null || listing.Published)
                    {
                        return Alert(resp, "房源不存在");
                    }
                    return Page(resp, "上传房源图片", string.Format(@"<h2>上传房源图片</h2>
<form id=""imageForm"" name=""imageForm"" method=""post"" action=""entry.php?do={0}&action=saveimage"">
<input type=""hidden"" name=""{0}_id"" value=""{1}"">
<input type=""hidden"" name=""brokerNo"" value=""{2}"">
<input type=""hidden"" name=""logo"" value="""">
<input type=""hidden"" name=""dataImage"" value="""">
<input type=""hidden"" name=""strImage"" value="""">
<input type=""submit"" value=""完成发布"">
</form>", kind, listing.Id, account["broker_no"]));
                case "success":
                    if (listing == null || !listing.Published)
                    {
                        return Alert(resp, "房源不存在");
                    }
                    return Page(resp, "发布成功", string.Format(@"<p>房源发布成功！编号 {1}</p><a href=""entry.php?do={0}&action=view&{0}_id={1}"">查看房源</a> <a href=""entry.php?do={0}&action=add"">继续发布</a>", kind, listing.Id));
                case "view":
                    if (listing == null || !listing.Published)
                    {
                        return Alert(resp, "房源不存在");
                    }
                    return Page(resp, "房源详情", string.Format(@"<h2>{3}</h2><p>{4} {5}</p><a href=""http://{2}/preview.php?unit_id={1}&do={0}"" target=""_blank"">预览房源</a>",
                        kind, listing.Id, Vip, HttpUtility.HtmlEncode(listing.Title), HttpUtility.HtmlEncode(listing.Community), listing.Price));
            }
            return null;
        }

        private JObject Account(string name)
        {
            return Data["accounts"].Cast<JObject>().FirstOrDefault(a => (string)a["username"] == name);
        }

        private const string LoginForm = @"<form id=""searchForm"" action=""index.php"" method=""get""><input type=""text"" name=""kw"" value=""""></form>
<form id=""loginForm"" name=""loginForm"" action=""login.php?type=1"" method=""post"">
<div class=""form_item""><label>帐号：</label><input type=""text"" name=""ent_accname"" value=""""></div>
<div class=""form_item""><label>密码：</label><input type=""password"" name=""passwd"" value=""""></div>
<div class=""form_item""><label>验证码：</label><input type=""text"" name=""yanzheng"" value=""""><img src=""checkcode.php"" alt=""""></div>
<input type=""submit"" value=""登录"">
</form>
<div id=""notice""></div>";

        private StubResponse Login(StubRequest req, StubResponse resp, Session s)
        {
            object code;
            string typed = (req["yanzheng"] ?? string.Empty).Trim();
            if (!s.TryGetValue("code", out code) || !string.Equals((string)code, typed, StringComparison.OrdinalIgnoreCase))
            {
                return Notice(resp, "验证码错误");
            }
            JObject account = Account(req["ent_accname"]);
            if (account == null || (string)account["password"] != req["passwd"])
            {
                return Notice(resp, "帐号或密码错误");
            }
            s.User = (string)account["username"];
            s.Remove("code");
            resp.Body = @"<script type=""text/javascript"">top.location.href=""index.php"";</script>";
            return resp;
        }

        private static StubResponse Notice(StubResponse resp, string message)
        {
            resp.Body = @"<script type=""text/javascript"">parent.document.getElementById('notice').innerHTML='" + message + "';</script>";
            return resp;
        }

        // 3x5 pixel digits, drawn scaled so that the image needs no font.
        private static readonly string[] digits =
        {
            "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
            "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111"
        };

        private static StubResponse Captcha(StubResponse resp, Session s)
        {
            string code = random.Next(10000).ToString("D4");
            s["code"] = code;
            LastCode = code;
            Console.WriteLine("focus captcha " + code);
            using (var bitmap = new Bitmap(92, 34))
            using (var g = Graphics.FromImage(bitmap))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(235, 240, 250));
                for (int i = 0; i < 40; i++)
                {
                    bitmap.SetPixel(random.Next(92), random.Next(34), Color.Gray);
                }
                for (int d = 0; d < 4; d++)
                {
                    string glyph = digits[code[d] - '0'];
                    int top = 4 + random.Next(7);
                    for (int p = 0; p < 15; p++)
                    {
                        if (glyph[p] == '1')
                        {
                            g.FillRectangle(Brushes.DarkBlue, 8 + d * 20 + (p % 3) * 4, top + (p / 3) * 4, 4, 4);
                        }
                    }
                }
                bitmap.Save(ms, ImageFormat.Png);
                resp.Bytes = ms.ToArray();
            }
            resp.ContentType = "image/png";
            return resp;
        }

        // The AJAX calls come in UTF-8 from the browser, or in the page's gb2312 from older scripts.
        private static string AjaxField(StubRequest req, string name)
        {
            foreach (string part in Encoding.ASCII.GetString(req.Body).Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0 || HttpUtility.UrlDecode(part.Substring(0, eq)) != name) continue;
                byte[] bytes = HttpUtility.UrlDecodeToBytes(part.Substring(eq + 1));
                try
                {
                    return new UTF8Encoding(false, true).GetString(bytes).Trim();
                }
                catch (ArgumentException)
                {
                    return Encoding.GetEncoding("gb2312").GetString(bytes).Trim();
                }
            }
            return string.Empty;
        }

        // Communities whose name contains the word or is contained in it, or starts with the same character.
        private StubResponse Suggest(StubResponse resp, string word)
        {
            var found = new List<Dictionary<string, string>>();
            foreach (JObject c in Data["communities"])
            {
                string name = (string)c["house_name"];
                if (word.Length > 0 && (name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0
                    || word.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 || char.ToLower(name[0]) == char.ToLower(word[0])))
                {
                    found.Add(new Dictionary<string, string>
                    {
                        { "house_id", (string)c["house_id"] }, { "house_name", name },
                        { "district_id", (string)c["district_id"] }, { "hot_area_id", (string)c["hot_area_id"] }
                    });
                }
            }
            resp.ContentType = "application/json";
            resp.Body = Ascii(found.Take(10));
            return resp;
        }

        // A building the site knows outside its community dictionary gives y_<build year>.
        private StubResponse CheckName(StubResponse resp, string name)
        {
            JToken year = Data["new_houses"][name];
            resp.Body = year == null ? "n" : "y_" + (string)year;
            return resp;
        }

        private static string Ascii(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
        }

        private StubResponse AddPage(StubResponse resp, string kind)
        {
            bool sale = kind == "sale";
            string html = AddForm.Replace("$kind", kind)
                .Replace("$district", Ascii(Data["districts"])).Replace("$hot_area", Ascii(Data["hot_areas"]))
                .Replace("$saleRows", sale ? SaleRows : string.Empty)
                .Replace("$price", sale ? @"售价：</label><input type=""text"" name=""sale_price"" value="""">万元" : RentPrice)
                .Replace("$rentRows", sale ? string.Empty : RentRows)
                .Replace("$hidden", sale ? @"<input type=""hidden"" name=""property_nature"" value="""">
<input type=""hidden"" name=""input_y_str_PAYINFO0"" value="""">" : @"<input type=""hidden"" name=""rent_price_type"" value="""">");
            return Page(resp, sale ? "发布出售房源" : "发布出租房源", html);
        }

        private const string AddForm = @"<script type=""text/javascript"">
var district = $district;
var hot_area = $hot_area;
</script>
<form id=""houseForm"" name=""houseForm"" method=""post"" action=""entry.php?do=$kind&action=save"">
<div class=""houseInfo""><label>房源标题：</label><input type=""text"" name=""title"" value=""""></div>
<div class=""houseInfo""><label>小区名称：</label><input type=""text"" name=""house_name"" value=""""></div>
<div class=""houseInfo""><label>选择区域：</label><select id=""sel_district""><option value="""">请选择</option></select><select id=""sel_hot_area""><option value="""">请选择</option></select></div>
$saleRows<div class=""houseInfo""><label>物业类型：</label><span class=""item-drop""><a src=""1"">普通住宅</a><a src=""2"">公寓</a><a src=""3"">别墅</a><a src=""4"">商住楼</a></span><span class=""item-drop""><em>建筑类型</em><a src=""1"">板楼</a><a src=""2"">塔楼</a><a src=""3"">板塔结合</a><a src=""4"">平房</a></span></div>
<div class=""houseInfo""><label>户型朝向：</label><span class=""item-drop""><a src=""1"">1居室</a><a src=""2"">2居室</a><a src=""3"">3居室</a><a src=""4"">4居室</a><a src=""5"">5居室</a><a src=""6"">6居室</a></span><span class=""item-drop""><a src=""0"">无厅</a><a src=""1"">1厅</a><a src=""2"">2厅</a><a src=""3"">3厅</a><a src=""4"">4厅</a></span><span class=""item-drop""><a src=""0"">无卫</a><a src=""1"">1卫</a><a src=""2"">2卫</a><a src=""3"">3卫</a><a src=""4"">4卫</a></span><span class=""item-drop""><a src=""东"">东</a><a src=""南"">南</a><a src=""西"">西</a><a src=""北"">北</a><a src=""东南"">东南</a><a src=""东北"">东北</a><a src=""西南"">西南</a><a src=""西北"">西北</a><a src=""南北"">南北</a><a src=""东西"">东西</a></span></div>
<div class=""houseInfo""><label>建筑面积：</label><input type=""text"" name=""build_area"" value="""">平米</div>
<div class=""houseInfo""><label>$price</div>
<div class=""houseInfo""><label>楼层：</label>第<input type=""text"" name=""floor"" value="""">层，共<input type=""text"" name=""total_floor"" value="""">层</div>
<div class=""houseInfo""><label>装修程度：</label><input type=""radio"" name=""decoration"" value=""1"">毛坯 <input type=""radio"" name=""decoration"" value=""2"">简装 <input type=""radio"" name=""decoration"" value=""3"">中装 <input type=""radio"" name=""decoration"" value=""4"">精装 <input type=""radio"" name=""decoration"" value=""5"">豪装</div>
$rentRows<div class=""houseInfo""><label>内部编号：</label><input type=""text"" name=""inner_code"" value=""""></div>
<div class=""houseInfo""><label>认证编码：</label><input type=""text"" name=""cert_code"" value=""""></div>
<div class=""houseInfo""><label>房源描述：</label><textarea name=""$kind_description""></textarea></div>
<input type=""hidden"" name=""dict_house_id"" value="""">
<input type=""hidden"" name=""district_id"" value="""">
<input type=""hidden"" name=""hot_area_id"" value="""">
<input type=""hidden"" name=""property_type"" value="""">
<input type=""hidden"" name=""input_PropertySubType"" value="""">
<input type=""hidden"" name=""build_type"" value="""">
<input type=""hidden"" name=""bedroom"" value="""">
<input type=""hidden"" name=""living_room"" value="""">
<input type=""hidden"" name=""bathroom"" value="""">
<input type=""hidden"" name=""exposure"" value="""">
<input type=""hidden"" name=""isUploadImage"" value=""0"">
$hidden
<input type=""submit"" value=""下一步"">
</form>";

        private const string SaleRows = @"<div class=""houseInfo""><label>建筑年代：</label><input type=""text"" name=""build_year"" value=""""></div>
<div class=""houseInfo""><label>产权性质：</label><span class=""item-drop""><a src=""1"">个人产权</a><a src=""2"">单位产权</a><a src=""3"">使用权</a><a src=""4"">其他</a></span></div>
";

        private const string RentPrice = @"租金：</label><input type=""text"" name=""rent_price"" value=""""><span class=""item-drop""><a src=""1"">元/月</a></span><span class=""item-drop""><a src=""1"">押一付三</a><a src=""2"">押一付一</a><a src=""3"">押二付一</a><a src=""4"">押一付二</a><a src=""5"">半年付</a><a src=""6"">年付</a><a src=""7"">面议</a></span>";

        private const string RentRows = @"<div class=""houseInfo""><label>房屋配置：</label><input type=""checkbox"" id=""chk_all"">全选 <input type=""checkbox"" name=""facility[]"" value=""1"">床 <input type=""checkbox"" name=""facility[]"" value=""2"">衣柜 <input type=""checkbox"" name=""facility[]"" value=""3"">沙发 <input type=""checkbox"" name=""facility[]"" value=""4"">电视 <input type=""checkbox"" name=""facility[]"" value=""5"">冰箱 <input type=""checkbox"" name=""facility[]"" value=""6"">洗衣机 <input type=""checkbox"" name=""facility[]"" value=""7"">空调 <input type=""checkbox"" name=""facility[]"" value=""8"">热水器 <input type=""checkbox"" name=""facility[]"" value=""9"">宽带 <input type=""checkbox"" name=""facility[]"" value=""10"">暖气</div>
<div class=""houseInfo""><label>出租方式：</label><input type=""radio"" name=""rent_type"" value=""1"">整租 <input type=""radio"" name=""rent_type"" value=""2"">合租</div>
";

        private StubResponse Save(StubRequest req, StubResponse resp, Session s, string kind)
        {
            string district = req["district_id"] ?? string.Empty, hotArea = req["hot_area_id"] ?? string.Empty;
            string houseId = req["dict_house_id"];
            JToken districtName = Data["districts"][district];
            JToken hotAreaName = Data["hot_areas"][district] == null ? null : Data["hot_areas"][district][hotArea];
            float price, area;
            if (string.IsNullOrEmpty(req["title"])) return Alert(resp, "请填写房源标题");
            if (string.IsNullOrEmpty(req["house_name"])) return Alert(resp, "请填写小区名称");
            if (districtName == null || hotAreaName == null) return Alert(resp, "请选择区域和商圈");
            if (!string.IsNullOrEmpty(houseId) && !Data["communities"].Any(c => (string)c["house_id"] == houseId)) return Alert(resp, "小区不存在");
            if (!float.TryParse(req[kind + "_price"], out price) || price <= 0) return Alert(resp, "请填写正确的价格");
            if (!float.TryParse(req["build_area"], out area) || area <= 0) return Alert(resp, "请填写正确的建筑面积");
            var listing = new FocusListing
            {
                Id = nextListing++, Kind = kind, Owner = s.User, Title = req["title"], Community = req["house_name"], CommunityId = houseId,
                District = (string)districtName, HotArea = (string)hotAreaName, Price = req[kind + "_price"], Area = req["build_area"],
                Rooms = string.Format("{0}室{1}厅{2}卫", req["bedroom"], req["living_room"], req["bathroom"])
            };
            foreach (var pair in req.Form)
            {
                string value;
                listing.Fields[pair.Key] = listing.Fields.TryGetValue(pair.Key, out value) ? value + "," + pair.Value : pair.Value;
            }
            Listings[listing.Id] = listing;
            return Script(resp, string.Format("location.href=\"entry.php?do={0}&action=image&{0}_id={1}\";", kind, listing.Id));
        }

        private StubResponse SaveImages(StubRequest req, StubResponse resp, Session s, string kind)
        {
            FocusListing listing = Find(s, kind, req[kind + "_id"]);
            if (listing == null || listing.Published)
            {
                return Alert(resp, "房源不存在");
            }
            foreach (string type in new[] { "shinei", "huxing", "waiguan" })
            {
                List<string> ids = req.All(type + "[img][]"), titles = req.All(type + "[img_desc][]");
                for (int i = 0; i < ids.Count; i++)
                {
                    FocusImage image;
                    if (uploads.TryGetValue(ids[i].Split('.')[0], out image) && image.BrokerNo == (string)Account(s.User)["broker_no"])
                    {
                        image.Kind = type;
                        image.Title = i < titles.Count ? titles[i] : string.Empty;
                        listing.Images.Add(image);
                    }
                }
            }
            listing.Fields["logo"] = req["logo"];
            listing.Published = true;
            return Script(resp, string.Format("location.href=\"entry.php?do={0}&action=success&{0}_id={1}\";", kind, listing.Id));
        }

        private StubResponse Upload(StubRequest req)
        {
            StubFile file = req.File("Filedata");
            string brokerNo = req["brokerNo"];
            byte[] d = file == null ? new byte[0] : file.Data;
            string ext = d.Length > 8 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' ? "png"
                : d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 ? "jpg" : d.Length > 6 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F' ? "gif" : null;
            if (ext == null || !Data["accounts"].Any(a => (string)a["broker_no"] == brokerNo))
            {
                return new StubResponse { Body = "false" };
            }
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(d)).Replace("-", string.Empty).ToLowerInvariant();
            }
            var image = new FocusImage
            {
                Id = (nextImage++).ToString(), Ext = ext, BrokerNo = brokerNo, FileName = req["Filename"], Size = d.Length,
                Url = string.Format("http://{0}/esf/{1}/{2}.{3}", ImgHost, hash.Substring(0, 2), hash, ext)
            };
            uploads[image.Id] = image;
            return new StubResponse { Body = "{msg:" + JsonConvert.SerializeObject(new Dictionary<string, string> { { "id", image.Id }, { "ext", ext }, { "upload_url", image.Url } }) + "}" };
        }

        private StubResponse Manage(StubResponse resp, Session s, string kind)
        {
            var rows = new StringBuilder();
            foreach (FocusListing l in Listings.Values.Where(l => l.Owner == s.User && l.Kind == kind && l.Published))
            {
                rows.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>\n", l.Id, HttpUtility.HtmlEncode(l.Title), HttpUtility.HtmlEncode(l.Community), l.Price);
            }
            return Page(resp, kind == "sale" ? "出售管理" : "出租管理", string.Format("<h2>{0}</h2>\n<table>\n{1}</table>", kind == "sale" ? "出售管理" : "出租管理", rows));
        }

        // status=2 deletes; the other sorts (rec, img, xj) only mark the listing.
        private StubResponse Delete(StubRequest req, StubResponse resp, Session s, string kind)
        {
            FocusListing listing = Find(s, kind, req[kind + "_id"]);
            string sort = req["sort"] ?? string.Empty;
            if (listing == null)
            {
                return Alert(resp, "房源不存在");
            }
            if (sort == "status" && req["status"] == "2")
            {
                Listings.Remove(listing.Id);
            }
            else
            {
                listing.Flags[sort] = req[sort];
            }
            return Script(resp, "alert(\"操作成功\");location.href=\"entry.php?do=" + kind + "\";");
        }

        private static FocusListing Find(Session s, string kind, string id)
        {
            int n;
            FocusListing listing;
            return int.TryParse(id, out n) && Listings.TryGetValue(n, out listing) && listing.Owner == s.User && listing.Kind == kind ? listing : null;
        }

        private static StubResponse Alert(StubResponse resp, string message)
        {
            return Script(resp, "alert(\"" + message + "\");history.back();");
        }

        private static StubResponse Script(StubResponse resp, string script)
        {
            resp.Body = "<script type=\"text/javascript\">" + script + "</script>";
            return resp;
        }

        private static StubResponse Page(StubResponse resp, string title, string body)
        {
            resp.Body = Head.Replace("$title", title) + "\n" + body + "\n</body></html>";
            return resp;
        }
    }
}
