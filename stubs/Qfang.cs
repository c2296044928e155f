// Stand-in for Q房网 as src/QfangPost.cs uses it: the city sites {city}.qfang.com (home page, broker login and its
// script, sale and rent entry forms, estate search, selling points, insert, picture uploads, save, delete) and
// todgo on www.todgo.com, where brokers of 深圳 publish (sign-on from qfang's todgoList, menu, entry forms, the DWR
// estate lookup, saveHouse, saveFile.do, publishManager, delete). Accounts and estates: seed.json "qfang".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SiteStub
{
    // A listing as the site holds it: on the city site Status INSERTED, then ENABLED, Pictures "TYPE url"; on todgo
    // Status DRAFT, then PUBLISHED, Pictures "X|H|S fileName". Fields are the form as posted.
    public class QfangListing
    {
        public int Id;
        public string Owner;
        public string BizType;
        public string Status;
        public string Estate;
        public List<KeyValuePair<string, string>> Fields;
        public readonly List<string> SellingPoints = new List<string>();
        public readonly List<string> Pictures = new List<string>();

        public string Field(string name)
        {
            foreach (var pair in Fields)
            {
                if (pair.Key == name) return pair.Value;
            }
            return null;
        }
    }

    public class QfangSite : StubSite
    {
        private const string HomePage = @"<html><head><meta charset=""utf-8""><title>Q房网</title></head><body>
<a href=""/user/toLogin?userType=person"">登录</a>
<a href=""/user/toLogin?userType=broker"">经纪人登录</a>
</body></html>";

        private const string LoginPage = @"<html><head><meta charset=""utf-8""><title>经纪人登录</title>
<script type=""text/javascript"" src=""/static/js/login/brokerLogin.js""></script>
</head><body><form id=""loginForm"" action=""javascript:void(0)"">
<input type=""text"" name=""userName""><input type=""password"" name=""passWord""><input type=""text"" name=""code"">
</form></body></html>";

        private const string LoginScript = @"var ctx="""";
function brokerLogin(){ var url=ctx+""/user/login/submit""; $.post(url, $('#loginForm').serialize(), onLogin, 'json'); }";

        private const string EntryPage = @"<html><head><meta charset=""utf-8""><title>发布{0}房源</title></head><body>
<form id=""roomForm"" method=""post"" action=""/broker/roomcomment/insert"">
<input type=""hidden"" name=""bizType"" value=""{1}"">
<input type=""hidden"" name=""estateId"" value="""">
<input type=""hidden"" name=""estateName"" value="""">
<table>
<tr><th>小区名称：</th><td><input type=""text"" name=""gardenName"" value=""""><input type=""hidden"" name=""gardenId"" value=""""></td></tr>
<tr><th>面积：</th><td><input type=""text"" name=""area"" value="""">平方米</td></tr>
<tr><th>{2}：</th><td><input type=""text"" name=""price"" value="""">{3}</td></tr>
<tr><th>户型：</th><td><select name=""bedRoom"">{4}</select>室<select name=""livingRoom"">{4}</select>厅<select name=""bathRoom"">{4}</select>卫</td></tr>
<tr><th>房屋情况：</th><td><select name=""roomType"">{5}</select><select name=""decoration"">{6}</select><select name=""direction"">{7}</select></td></tr>
<tr><th>楼层：</th><td>第<input type=""text"" name=""floor"" value="""">层 共<input type=""text"" name=""totalFloor"" value="""">层</td></tr>
<tr><th>标题：</th><td><input type=""text"" name=""title"" value=""""></td></tr>
<tr><th>房源描述：</th><td><textarea name=""description""></textarea></td></tr>
</table></form></body></html>";

        private const string TodgoListPage = @"<html><head><meta charset=""utf-8""><title>Todgo房源系统</title></head><body><h3>Todgo房源系统</h3>
<form id=""todgoForm"" method=""post"" target=""_blank"" action=""http://www.todgo.com/sso/qfangLogin.do?token={0}"">
<input type=""hidden"" name=""token"" value=""{0}""><input type=""submit"" value=""进入Todgo""></form></body></html>";

        private const string TodgoMenu = @"<html><head><meta charset=""utf-8""><title>Todgo</title></head><body>
<a href=""/house/showHouseDetail.do?sid=1"">出售录入</a>
<a href=""/house/showHouseDetail.do?sid=2"">出租录入</a>
<a href=""/house/houseManager.do?sid=1"">出售管理</a>
<a href=""/house/houseManager.do?sid=2"">出租管理</a>
</body></html>";

        private const string TodgoForm = @"<html><head><meta charset=""utf-8""><title>房源录入</title></head><body>
<form id=""houseForm"" method=""post"" action=""/house/saveHouse.do"">
<input type=""hidden"" name=""estateId"" value=""""><input type=""hidden"" name=""gardenId"" value="""">
<input type=""hidden"" name=""districtId"" value=""""><input type=""hidden"" name=""areaId"" value="""">
<input type=""hidden"" name=""gardenName"" value=""""><input type=""hidden"" name=""needPublish"" value="""">
<input type=""hidden"" name=""tradeType"" value=""{0}""><input type=""hidden"" name=""wylx"" value=""{1}"">
<dl>
{2}</dl></form></body></html>";

        private const string PicturePage = @"<html><head><meta charset=""utf-8""><title>房源图片</title></head><body><h2>房源图片管理</h2>
<form id=""picForm"" method=""post"" action=""/house/saveHouse.do?houseid={0}"">
<input type=""hidden"" name=""houseId"" value=""{0}"">
<input type=""hidden"" name=""needPublish"" value=""N"">
</form></body></html>";

        /// <summary>
        /// Listings, houses, selling points, uploads and todgo tokens live only in these static
        /// collections, so they vanish when the stub stops and the ids start again from the same
        /// numbers on the next run, unlike the real sites, which keep what brokers have saved.
        /// </summary>
        private static readonly object Sync = new object();
        private static readonly Dictionary<int, QfangListing> listings = new Dictionary<int, QfangListing>();
        private static readonly Dictionary<int, QfangListing> houses = new Dictionary<int, QfangListing>();
        private static readonly Dictionary<int, string[]> points = new Dictionary<int, string[]>();
        private static readonly Dictionary<string, string> uploads = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private static int lastListing = 100000, lastHouse = 500000, lastPoint = 9000, lastUpload;

        // The listing the city site holds under that id (null once deleted or never made).
        public static QfangListing Listing(string id)
        {
            lock (Sync)
            {
                return Find(listings, id, null);
            }
        }

        // The house todgo holds under that houseid.
        public static QfangListing House(string id)
        {
            lock (Sync)
            {
                return Find(houses, id, null);
            }
        }

        public override bool Serves(string host)
        {
            return host.EndsWith(".qfang.com") || host == "www.todgo.com";
        }

        public override StubResponse Handle(StubRequest req)
        {
            lock (Sync)
            {
                return req.Host == "www.todgo.com" ? Todgo(req) : City(req);
            }
        }

        private StubResponse City(StubRequest req)
        {
            string p = req.Path;
            Session s = GetSession(req, "QFSESSION");
            switch (p)
            {
                case "/":
                    return Page(HomePage);
                case "/user/toLogin":
                    return Page(LoginPage);
                case "/static/js/login/brokerLogin.js":
                    return new StubResponse { ContentType = "text/javascript", Body = LoginScript };
                case "/broker/index":
                    return Page("<html><body><h2>经纪人中心</h2></body></html>");
                case "/todgo/todgoList":
                    string token = string.Empty;
                    if (s != null)
                    {
                        token = Guid.NewGuid().ToString("N");
                        tokens[token] = s.User;
                    }
                    return Page(string.Format(TodgoListPage, token));
                case "/broker/roomcomment/addRoom/sale":
                case "/broker/roomcomment/addRoom/rent":
                    if (s == null) return Page(Alert("请先登录", "location.href='/user/toLogin';"));
                    bool sale = p.EndsWith("/sale");
                    string rooms = Options("0,1,2,3,4,5,6,7,8,9,10");
                    return Page(string.Format(EntryPage, sale ? "出售" : "出租", sale ? "SALE" : "RENT", sale ? "售价" : "租价",
                        sale ? "万元" : "元/月", rooms, Options("住宅,公寓,别墅,商住楼,写字楼,商铺,其他"), Options("毛,普,精,豪"),
                        Options("东,南,西,北,东南,东北,西南,西北,南北,东西")));
            }
            if (p.StartsWith("/broker/roomcomment/uploadPicture/"))
            {
                bool mine = s != null && Find(listings, p.Substring(p.LastIndexOf('/') + 1), s.User) != null;
                return Page(mine ? "<html><body><h2>上传房源图片</h2></body></html>" : Alert("房源不存在"));
            }
            if (req.Method != "POST") return null;
            if (p == "/user/login/submit") return Login(req);
            if (s == null) return Json(new { ret = -1, msg = "请先登录", data = new string[0] });
            if (p == "/trust/getGarden")
            {
                string search = req["search"] ?? string.Empty;
                if (search.Trim().Length == 0) return Json(new { ret = 1, msg = "请输入楼盘名称" });
                var found = Estates().Where(e => (string)e["name"] == search).ToList();
                if (found.Count == 0 && search.Length > 0) found = Estates().Where(e => ((string)e["name"]).Contains(search)).ToList();
                return Json(new { ret = 0, data = found.Select(e => new { id = (string)e["id"], name = (string)e["name"] }) });
            }
            if (p == "/broker/room/sellingPoint/add")
            {
                string text = (req["description"] ?? string.Empty).Trim();
                if (text.Length == 0) return Json(new { ret = 1, msg = "请填写卖点" });
                points[++lastPoint] = new[] { s.User, text };
                return Json(new { ret = 0, data = new { id = lastPoint } });
            }
            if (p == "/broker/roomcomment/insert") return Insert(req, s.User);
            if (p.StartsWith("/broker/fileupload/"))
            {
                string kind = p.Substring(19);
                StubFile file = req.File("Filedata");
                if (file == null || file.Data.Length == 0 || (kind != "room" && kind != "layout" && kind != "garden"))
                {
                    return Json(new { ret = 1, msg = "请选择图片" });
                }
                string url = string.Format("http://{0}/upload/{1}/{2}{3}", req.Host, kind, ++lastUpload, Path.GetExtension(file.FileName));
                uploads[url] = s.User;
                return Json(new { ret = 0, size = file.Data.Length, url = url });
            }
            if (p.StartsWith("/broker/roomcomment/save/")) return Save(req, s.User, Find(listings, p.Substring(25), s.User));
            if (p == "/broker/roomcomment/delRoom") return Delete(req, listings, s.User);
            return null;
        }

        private StubResponse Login(StubRequest req)
        {
            foreach (JObject account in Seed["qfang"]["accounts"])
            {
                if ((string)account["userName"] != req["userName"] || (string)account["passWord"] != req["passWord"]) continue;
                string home = "http://" + (string)account["city"] + ".qfang.com/";
                if ((string)account["type"] != "broker")
                {
                    return Json(new { ret = 0, msg = "登录成功", redirect = home + "center/index" });
                }
                var resp = Json(new { ret = 0, msg = "登录成功", redirect = home + "broker/index?cid=" + (string)account["cid"] });
                NewSession(resp, "QFSESSION").User = (string)account["userName"];
                return resp;
            }
            return Json(new { ret = 1, message = "用户名或密码错误" });
        }

        private StubResponse Insert(StubRequest req, string user)
        {
            JObject estate = Estates().FirstOrDefault(e => (string)e["id"] == req["estateId"]);
            string biz = req["bizType"];
            int price;
            string error = estate == null ? "请选择小区" : biz != "SALE" && biz != "RENT" ? "请选择房源类型"
                : !int.TryParse(req["price"], out price) || price <= 0 ? "请填写正确的价格"
                : Number(req["area"]) <= 0 ? "请填写正确的面积" : string.IsNullOrWhiteSpace(req["title"]) ? "请填写标题" : null;
            if (error != null) return Json(new { ret = 1, msg = error });
            var listing = new QfangListing { Id = ++lastListing, Owner = user, BizType = biz, Status = "INSERTED", Estate = (string)estate["name"], Fields = req.Form };
            foreach (string id in (req["sellingPoints"] ?? string.Empty).Split(','))
            {
                string[] point;
                int n;
                if (int.TryParse(id, out n) && points.TryGetValue(n, out point) && point[0] == user) listing.SellingPoints.Add(point[1]);
            }
            listings[listing.Id] = listing;
            return Json(new { ret = 0, msg = string.Empty, data = new { labledetails = new string[0], id = listing.Id } });
        }

        // Each picture field is "url&TYPE&0&index&PRIVATE" items joined by "|||"; the urls must be this user's uploads.
        private StubResponse Save(StubRequest req, string user, QfangListing listing)
        {
            if (listing == null) return Json(new { ret = 1, msg = "房源不存在" });
            var pictures = new List<string>();
            foreach (string field in new[] { "indoorPictures", "layoutPictures", "gardenPictures" })
            {
                foreach (string item in (req[field] ?? string.Empty).Split(new[] { "|||" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = item.Split('&');
                    string owner;
                    if (parts.Length < 2 || !uploads.TryGetValue(parts[0], out owner) || owner != user) return Json(new { ret = 1, msg = "图片不存在" });
                    pictures.Add(parts[1] + " " + parts[0]);
                }
            }
            listing.Pictures.Clear();
            listing.Pictures.AddRange(pictures);
            listing.Status = req["status"] ?? listing.Status;
            return Json(new { ret = 0, msg = "保存成功" });
        }

        // ids is "id：1,id：1" (full-width or plain colon); every id must be the user's listing of that bizType.
        private static StubResponse Delete(StubRequest req, Dictionary<int, QfangListing> store, string user)
        {
            if (user == null) return Json(new { ret = -1, msg = "请先登录" });
            var found = new List<int>();
            foreach (string item in (req["ids"] ?? string.Empty).Split(','))
            {
                QfangListing listing = Find(store, item.Split('：', ':')[0], user);
                if (listing == null || !string.Equals(listing.BizType, req["bizType"], StringComparison.OrdinalIgnoreCase))
                {
                    return Json(new { ret = 1, msg = "房源不存在或已删除" });
                }
                found.Add(listing.Id);
            }
            foreach (int id in found)
            {
                store.Remove(id);
            }
            return Json(new { ret = 0, msg = "删除成功" });
        }

        private StubResponse Todgo(StubRequest req)
        {
            string p = req.Path, user;
            if (p == "/sso/qfangLogin.do")
            {
                string token = req["token"] ?? string.Empty;
                if (!tokens.TryGetValue(token, out user)) return Page("<html><body>Todgo登录失败</body></html>");
                tokens.Remove(token);
                var resp = Page(TodgoMenu);
                NewSession(resp, "JSESSIONID").User = user;
                return resp;
            }
            Session s = GetSession(req, "JSESSIONID");
            user = s == null ? null : s.User;
            if (p == "/house/showHouseDetail.do")
            {
                return Page(user == null ? Alert("登录超时，请重新登录") : EntryForm(req["sid"] != "2", req["wylx"]));
            }
            if (p == "/house/publishManager.do")
            {
                QfangListing house = user == null ? null : Find(houses, req["houseid"], user);
                if (house == null || house.Status != "PUBLISHED") return Page(Alert("房源不存在"));
                return Page(string.Format("<html><body><h2>发布管理</h2><p>{0} {1} {2}</p><a href=\"#\">一键发上架</a></body></html>",
                    house.Id, house.Estate, (house.Field("title") ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;")));
            }
            if (req.Method != "POST") return null;
            if (p == "/broker/roomcomment/delRoom") return Delete(req, houses, user);
            if (user == null) return Page(Alert("登录超时，请重新登录"));
            if (p == "/dwr/call/plaincall/GetEstateInfo.findTodgoEstate.dwr") return Dwr(req);
            if (p == "/house/saveHouse.do") return SaveHouse(req, user);
            if (p == "/house/saveFile.do")
            {
                string type = req["fileType"] ?? string.Empty;
                StubFile file = req.File("picFile_" + type);
                if (file == null || file.Data.Length == 0 || type.Length != 1 || !"XHS".Contains(type))
                {
                    return Json(new { result = "error", msg = "请选择图片" });
                }
                string name = type + "_" + ++lastUpload + Path.GetExtension(file.FileName);
                uploads[name] = user;
                return Json(new { result = "success", size = file.Data.Length, fileName = name });
            }
            return null;
        }

        // The DWR plain call: key=value lines; c0-param2 is "string:" and the estate name.
        private StubResponse Dwr(StubRequest req)
        {
            var call = new Dictionary<string, string>();
            foreach (string line in req.BodyText.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) call[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            string name, batch, reply = "null";
            call.TryGetValue("batchId", out batch);
            call.TryGetValue("c0-param2", out name);
            name = Uri.UnescapeDataString(name != null && name.StartsWith("string:") ? name.Substring(7) : string.Empty);
            JObject estate = Estates().FirstOrDefault(e => (string)e["name"] == name)
                ?? (name.Length == 0 ? null : Estates().FirstOrDefault(e => ((string)e["name"]).Contains(name)));
            if (estate != null)
            {
                string escaped = string.Concat(((string)estate["name"]).Select(c => "\\u" + ((int)c).ToString("X4")));
                reply = "\"" + string.Format("{{\"estateId\":\"{0}\",\"estateName\":\"{1}\",\"districtId\":\"{2}\",\"areaId\":\"{3}\",\"pinyin\":\"{4}\"}}",
                    estate["id"], escaped, estate["districtId"], estate["areaId"], estate["pinyin"]).Replace("\"", "\\\"") + "\"";
            }
            return new StubResponse
            {
                ContentType = "text/javascript",
                Body = "//#DWR-INSERT\r\n//#DWR-REPLY\r\ndwr.engine._remoteHandleCallback('" + batch + "','0'," + reply + ");\r\n"
            };
        }

        // needPublish N stores a draft and opens the picture page; Y attaches the uploaded files and publishes.
        private StubResponse SaveHouse(StubRequest req, string user)
        {
            if (req["needPublish"] == "Y")
            {
                QfangListing house = Find(houses, req["houseid"] ?? req["houseId"], user);
                if (house == null || house.Status != "DRAFT") return Page(Alert("房源不存在"));
                var pictures = new List<string>();
                foreach (string kind in new[] { "X", "H", "S" })
                {
                    foreach (string file in req.All(kind + "Files"))
                    {
                        string owner;
                        if (!uploads.TryGetValue(file, out owner) || owner != user || !file.StartsWith(kind + "_")) return Page(Alert("图片不存在"));
                        pictures.Add(kind + " " + file);
                    }
                }
                house.Pictures.AddRange(pictures);
                house.Status = "PUBLISHED";
                var resp = StubResponse.Redirect("http://www.todgo.com/house/publishManager.do?houseid=" + house.Id);
                resp.Body = "一键发上架";
                return resp;
            }
            JObject estate = Estates().FirstOrDefault(e => (string)e["id"] == req["estateId"]);
            string error = estate == null ? "请选择楼盘" : Number(req["price"]) <= 0 ? "请填写正确的价格"
                : string.IsNullOrWhiteSpace(req["title"]) ? "请填写标题" : null;
            if (error != null) return Page(Alert(error, "history.back();"));
            var draft = new QfangListing { Id = ++lastHouse, Owner = user, BizType = req["tradeType"], Status = "DRAFT", Estate = (string)estate["name"], Fields = req.Form };
            houses[draft.Id] = draft;
            return Page(string.Format(PicturePage, draft.Id));
        }

        // The entry form for sale (sid 1) or rent, residential or office (wylx 4) or shop (wylx 2): one label per dd.
        private static string EntryForm(bool sale, string wylx)
        {
            wylx = wylx == "2" || wylx == "4" || wylx == "6" ? wylx : "1";
            bool home = wylx == "1" || wylx == "6";
            var sb = new StringBuilder();
            sb.Append(Dd("楼盘名称:", Text("estateName")));
            if (wylx == "4")
            {
                sb.Append(Dd("写字楼类型:", Radios("xzllx", "纯写字楼,商住楼,商务中心,其他"))).Append(Dd("写字楼级别:", Radios("xzljb", "甲级,乙级,丙级")));
            }
            else if (wylx == "2")
            {
                sb.Append(Dd("商铺类型:", Radios("splx", "住宅底商,商业街商铺,购物中心,其他"))).Append(Dd("商铺用途:", Radios("spyt", "餐饮,服装,超市,美容美发,其他", "checkbox")));
            }
            else
            {
                sb.Append(Dd("住宅类别:", Radios("zzlb", "住宅,公寓,别墅,商住楼,其他")));
                if (sale) sb.Append(Dd("产权性质:", Radios("cqxz", "商品房,经济适用房,房改房,其他")));
                sb.Append(Dd("户型:", Text("shi") + "室" + Text("ting") + "厅" + Text("wei") + "卫" + Text("chu") + "厨" + Text("yt") + "阳台"));
            }
            sb.Append(sale ? Dd("售价:", Text("price") + "万元") : Dd("租金:", Text("price") + "元/月"));
            if (!sale && home) sb.Append(Dd("租赁方式:", Radios("zlfs", "整租,合租")));
            if (!sale) sb.Append(Dd("支付方式:", Radios("zffs", "押一付一,押一付二,押一付三,押二付一,押二付三,押一付半年,押一付年,无押半年付,无押季度付,无押年付")));
            if (!home) sb.Append(Dd("可分割:", Radios("kfg", "是,否")));
            sb.Append(Dd("建筑面积:", Text("jzmj") + "平方米"));
            if (sale && home) sb.Append(Dd("建筑年代:", Text("jznd")));
            sb.Append(Dd("楼层:", "第" + Text("szlc") + "层 共" + Text("zlc") + "层"));
            if (home) sb.Append(Dd("朝向:", Radios("cx", "东,南,西,北,东南,东北,西南,西北,南北,东西")));
            sb.Append(Dd("装修程度:", Radios("zxcd", "毛,简,中,精,豪")));
            if (sale && home) sb.Append(Dd("房屋结构:", Radios("fwjg", "板楼,塔楼,板塔结合,砖混,钢混,其他")));
            if (!home) sb.Append(Dd("物业费:", Text("wyf") + "元/平米·月"));
            if (sale) sb.Append(Dd("付款方式:", Radios("fkfs", "一次付清,分期付款")));
            if (!sale && home) sb.Append(Dd("配套设施:", Radios("ptss", "床,衣柜,沙发,电视,冰箱,洗衣机,空调,热水器,宽带,暖气", "checkbox")));
            sb.Append(Dd("标题:", Text("title"))).Append(Dd("房源描述:", "<textarea name=\"content\"></textarea>"));
            sb.Append(Dd("联系人:", Text("lxr"))).Append(Dd("手机:", Text("mobile")));
            if (!sale && home) sb.Append(Dd("周边配套:", "<textarea name=\"zbpt\"></textarea>"));
            return string.Format(TodgoForm, sale ? "sale" : "rent", wylx, sb);
        }

        private static string Dd(string label, string html)
        {
            return "<dd>" + label + html + "</dd>\n";
        }

        private static string Text(string name)
        {
            return "<input type=\"text\" name=\"" + name + "\" value=\"\">";
        }

        private static string Radios(string name, string texts, string type = "radio")
        {
            return string.Concat(texts.Split(',').Select(t => string.Format("<input type=\"{0}\" name=\"{1}\" value=\"{2}\">{2}", type, name, t)));
        }

        private static string Options(string texts)
        {
            return "<option value=\"\">请选择</option>" + string.Concat(texts.Split(',').Select(t => string.Format("<option value=\"{0}\">{0}</option>", t)));
        }

        private static string Alert(string message, string then = "")
        {
            return "<html><body><script>alert('" + message + "');" + then + "</script></body></html>";
        }

        private IEnumerable<JObject> Estates()
        {
            return Seed["qfang"]["estates"].Cast<JObject>();
        }

        private static QfangListing Find(Dictionary<int, QfangListing> store, string id, string user)
        {
            QfangListing listing;
            int n;
            return int.TryParse(id, out n) && store.TryGetValue(n, out listing) && (user == null || listing.Owner == user) ? listing : null;
        }

        private static float Number(string text)
        {
            float value;
            return float.TryParse((text ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static StubResponse Page(string html)
        {
            return new StubResponse { Body = html };
        }

        private static StubResponse Json(object value)
        {
            return StubResponse.Json(JsonConvert.SerializeObject(value));
        }
    }
}
