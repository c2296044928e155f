// Stand-in for Anjuke (安居客) as src/PostAnjuke.cs uses it: {city}.anjuke.com, my.anjuke.com (login, broker pages,
// residential sale publish with the community list and add-community pages, the rent publish page with its
// autocomplete and block lists, per-account publish limits with the preview of a stored listing, the jinpu
// office and shop pages, management pages and delete) and the upload hosts upd1.ajkimg.com and upd1.anjuke.com.
// State lives in memory; seed data under "anjuke" in seed.json.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SiteStub
{
    public class AnjukePlace
    {
        public string Id;
        public string Name;
        public string District;
        public string Block;
        public string Address;
        public bool Approved = true;
    }

    public class AnjukeListing
    {
        public string Id;
        public string Kind;
        public string User;
        public string Url;
        public string Status = "active";
        public string PlaceId;
        public string PlaceName;
        public string Title;
        public string Price;
        public string Area;
        public List<string> Images = new List<string>();
        public List<string> Tags = new List<string>();
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        public string this[string name]
        {
            get { return Anjuke.Get(Fields, name); }
        }
    }

    public class Anjuke : StubSite
    {
        private const string Sid = "ajk_sid";
        private const string My = "http://my.anjuke.com";
        private const string Home = My + "/user/broker/sale/homepage";

        public static readonly object Sync = new object();
        public static readonly Dictionary<string, AnjukeListing> Listings = new Dictionary<string, AnjukeListing>();
        public static readonly List<AnjukePlace> Communities = new List<AnjukePlace>();
        public static readonly List<AnjukePlace> Buildings = new List<AnjukePlace>();
        public static readonly List<AnjukePlace> Shops = new List<AnjukePlace>();

        private static readonly Dictionary<string, string[]> images = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, string[]> tags = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, KeyValuePair<string, List<KeyValuePair<string, string>>>> drafts =
            new Dictionary<string, KeyValuePair<string, List<KeyValuePair<string, string>>>>();
        private static readonly Dictionary<string, string> jinpuIds = new Dictionary<string, string>();
        private static JObject data;
        private static int nextListing = 100000000, nextImage = 5000000, nextTag = 500, nextDraft, nextPlace;

        public override bool Serves(string host)
        {
            return host.EndsWith(".anjuke.com") || host == "upd1.ajkimg.com";
        }

        public static AnjukeListing Find(string id)
        {
            lock (Sync)
            {
                AnjukeListing listing;
                return Listings.TryGetValue(id ?? string.Empty, out listing) ? listing : null;
            }
        }

        public static AnjukePlace FindPlace(List<AnjukePlace> list, string name)
        {
            lock (Sync)
            {
                return list.Find(p => p.Name == name);
            }
        }

        public override StubResponse Handle(StubRequest req)
        {
            lock (Sync)
            {
                Init();
                string path = Regex.Replace(req.Path, "/{2,}", "/");
                if (req.Host == "upd1.ajkimg.com" || req.Host == "upd1.anjuke.com")
                {
                    return req.Method == "POST" && (path == "/upload-anjuke" || path == "/upload-jinpu" || path == "/upload")
                        ? Upload(req) : null;
                }
                Session session = GetSession(req, Sid);
                if (req.Host != "my.anjuke.com")
                {
                    if (path == "/") return Page("安居客", "<h1>安居客</h1>");
                    return path == "/ajax/checklogin/" ? CheckLogin(session) : null;
                }
                StubResponse resp = Route(req, path, session);
                if (resp != null && session != null && resp.Cookies.Count == 0)
                {
                    resp.SetCookie(Sid, req.Cookie(Sid));
                }
                return resp;
            }
        }

        private void Init()
        {
            if (data != null) return;
            data = (JObject)Seed["anjuke"];
            Load("communities", Communities);
            Load("buildings", Buildings);
            Load("shops", Shops);
        }

        private static void Load(string key, List<AnjukePlace> into)
        {
            foreach (JObject p in data[key])
            {
                into.Add(new AnjukePlace { Id = (string)p["id"], Name = (string)p["name"], District = (string)p["district"],
                    Block = (string)p["block"], Address = (string)p["address"] });
                nextPlace = Math.Max(nextPlace, int.Parse((string)p["id"]));
            }
        }

        private StubResponse Route(StubRequest req, string path, Session session)
        {
            if (path == "/login/") return Login(req);
            if (path == "/ajax/checklogin/") return CheckLogin(session);
            if (Regex.IsMatch(path, @"^/user/broker/property/v\d+\.(jpg|png)$"))
            {
                return new StubResponse { ContentType = "image/gif",
                    Bytes = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7") };
            }
            if (session == null) return LoginPage(string.Empty);
            JObject account = Account(session.User);
            Match m;
            switch (path)
            {
                case "/user/broker/brokerinfo":
                    return Page("个人资料", "<p>姓名：" + account["name"] + "</p><p>手机：<span id=\"wj_usemobile\">" + account["mobile"] + "</span></p>");
                case "/user/broker/brokerhome":
                    return Page("经纪人首页", "<h2>" + account["name"] + "</h2>");
                case "/user/broker/sale/homepage":
                    return Page("我的安居客", "<div class=\"nav\"><a href=\"" + My + "/user/broker/property/sale/step1\">发布出售</a>\n"
                        + "<a href=\"" + My + "/zufang/broker/publish/\">发布出租</a>\n<a href=\"" + My + "/user/brokerpropmanage/W0QQactZrent\">管理出租</a>\n"
                        + "<a href=\"" + My + "/user/brokerpropmanage/W0QQactZsale\">管理出售</a></div>");
                case "/user/broker/property/sale/step1":
                    if (req.Method != "POST") return SalePage();
                    return string.IsNullOrEmpty(req["draft_id"]) ? SaleStep1(req, session, account) : SaleFinish(req, session);
                case "/user/brokeraddcommumity/":
                    return AddCommunity(req);
                case "/zufang/broker/publish/":
                    return RentPage(req);
                case "/zufang/broker/publish/save/":
                    return RentSave(req, session);
                case "/zufang/ajax/autocommlist/":
                    return AutoComplete(req);
                case "/zufang/ajax/get_block/":
                    return Html("<ul id=\"selectBox_ul_blockid\">" + Items(Blocks(req["areaid"]), "<li id=\"li_blockid_{0}\">{1}</li>", "<li id=\"li_blockid_0\">其他</li>") + "</ul>");
                case "/jinpu/ajax/building/get_publish_buildings":
                    return Lookup(Buildings, req["name"]);
                case "/jinpu/ajax/property/get_property":
                    return Lookup(Shops, req["name"]);
                case "/jinpu/property/add/":
                    return AddProperty(req);
                case "/jinpu/ajax/district/get_blocks":
                    return Json(new { status = "ok", data = Blocks(req["districtid"]).Select(b => new { id = (string)b["id"], name = (string)b["name"] }) });
                case "/user/brokerpropmanage/batch/":
                    return Batch(req, session);
            }
            if (path.StartsWith("/user/broker/commlist/")) return CommunityList(path);
            if (path.StartsWith("/user/broker/property/preview/")) return Preview(path.Substring(30), session);
            if (path.StartsWith("/ajax/privatetag/")) return Tag(path);
            if ((m = Regex.Match(path, @"^/jinpu/(office|shop)v3/(sale|rent)$")).Success)
            {
                return JinpuPage(session, m.Groups[1].Value, m.Groups[2].Value);
            }
            if ((m = Regex.Match(path, @"^/jinpu/(office|shop)v3/save/(\d+)$")).Success && req.Method == "POST")
            {
                return JinpuSave(req, session, m.Groups[1].Value, m.Groups[2].Value);
            }
            if (path.StartsWith("/user/brokerpropmanage/")) return Manage(path.Substring(23), session);
            return null;
        }

        // ---- login ----

        private StubResponse Login(StubRequest req)
        {
            if (req.Method != "POST") return LoginPage(string.Empty);
            JObject account = data["accounts"].Cast<JObject>().FirstOrDefault(a => (string)a["user"] == req["username"]
                && (string)a["password"] == req["password"]);
            if (account == null) return LoginPage("<p class=\"error\">用户名或密码错误</p>");
            var resp = new StubResponse { Body = "<html><head><meta http-equiv=\"refresh\" content=\"0;URL=" + Home
                + "\"><title>登录成功</title></head><body><p>登录成功，正在跳转…</p></body></html>" };
            NewSession(resp, Sid).User = (string)account["user"];
            return resp;
        }

        private static StubResponse LoginPage(string error)
        {
            return Page("登录安居客", "<h2>登录安居客</h2>" + error + "\n<form id=\"loginForm\" method=\"post\" action=\"" + My + "/login/\">\n"
                + "<input type=\"text\" name=\"username\" value=\"\"/><input type=\"password\" name=\"password\" value=\"\"/>\n"
                + "<input type=\"hidden\" name=\"frombroker\" value=\"0\"/><input type=\"submit\" value=\"登录\"/></form>");
        }

        private static StubResponse CheckLogin(Session session)
        {
            if (session == null) return Json(new { usertype = "0" });
            return Json(new { usertype = "2", brokerid = (string)Account(session.User)["brokerId"], righturl = new { myanjuke = Home } });
        }

        // ---- residential sale: step 1, community list, add community, tags, step 2 ----

        private const string SaleForm = @"<html><head><meta charset=""utf-8""><title>发布出售房源</title></head><body>
<h2>填写房源信息</h2><h3>基本信息</h3>
<form id=""frmPublish"" name=""frmPublish"" method=""post"" action=""/user/broker/property/sale/step1"">
<input type=""hidden"" name=""commid"" value=""""/><input type=""hidden"" name=""hidCommunityID"" value=""""/>
<input type=""hidden"" name=""selected_commname"" value=""""/><input type=""hidden"" name=""hidCommunityName"" value=""""/>
<input type=""hidden"" name=""commtag"" value=""""/><input type=""hidden"" name=""protag"" value=""""/>
<input type=""hidden"" name=""UploadPic"" value=""0""/><input type=""hidden"" name=""chkUploadPic"" value=""0""/>
<img src=""/user/broker/property/v43369.png"" width=""1"" height=""1""/>
<table>
<tr><th>小区名称：</th><td><input type=""text"" name=""commname"" value=""""/><iframe id=""ifrCommunityList"" title=""http://my.anjuke.com/user/broker/commlist/W0QQcityidZ{cityId}"" src=""about:blank""></iframe></td></tr>
<tr><th>楼层：</th><td>第<input type=""text"" name=""txtFloor""/>层 共<input type=""text"" name=""txtAllFloor""/>层</td></tr>
<tr><th>建筑面积：</th><td><input type=""text"" name=""txtArea""/>平米</td></tr>
<tr><th>房型：</th><td><input type=""text"" name=""txtRoomNum""/>室<input type=""text"" name=""txtHallNum""/>厅<input type=""text"" name=""txtToiletNum""/>卫</td></tr>
<tr><th>售价：</th><td><input type=""text"" name=""txtPrice""/>万元</td></tr>
<tr><th>最低首付：</th><td><input type=""text"" name=""txtMinPay""/>万元</td></tr>
<tr><th>建造年代：</th><td><input type=""hidden"" name=""buildYearKnown"" value=""1""/><input type=""text"" name=""txtBuildYear""/>年</td></tr>
<tr><th>房屋情况：</th><td>
<select name=""protype""><option value=""1"">公寓</option><option value=""2"">普通住宅</option><option value=""3"">别墅</option><option value=""4"">平房</option><option value=""5"">其他</option></select>
<select name=""fitment""><option value=""1"">毛坯</option><option value=""2"">简单装修</option><option value=""3"">中等装修</option><option value=""4"">精装修</option><option value=""5"">豪华装修</option></select>
<select name=""toward""><option value=""1"">东</option><option value=""2"">南</option><option value=""3"">西</option><option value=""4"">北</option><option value=""5"">东南</option><option value=""6"">东北</option><option value=""7"">西南</option><option value=""8"">西北</option><option value=""9"">东西</option><option value=""10"">南北</option></select>
</td></tr>
<tr><th>产证满五：</th><td><label><input type=""radio"" name=""isFullFive"" value=""1""/>是</label><label><input type=""radio"" name=""isFullFive"" value=""0"" checked=""checked""/>否</label></td></tr>
<tr><th>唯一住房：</th><td><label><input type=""radio"" name=""isOnly"" value=""1""/>是</label><label><input type=""radio"" name=""isOnly"" value=""0"" checked=""checked""/>否</label></td></tr>
<tr><th>标题：</th><td><input type=""text"" name=""txtTitle""/></td></tr>
<tr><th>描述：</th><td><textarea name=""txtExplain""></textarea></td></tr>
</table>
<input type=""submit"" value=""下一步""/>
</form></body></html>";

        private static StubResponse SalePage()
        {
            return Html(SaleForm.Replace("{cityId}", (string)data["cityId"]));
        }

        private static StubResponse SaleStep1(StubRequest req, Session session, JObject account)
        {
            string commId = string.IsNullOrEmpty(req["commid"]) ? req["hidCommunityID"] : req["commid"];
            string error = null;
            if (!Communities.Any(c => c.Approved && c.Id == commId)) error = "请选择小区";
            else if (!Positive(req["txtArea"])) error = "请填写正确的建筑面积";
            else if (!Positive(req["txtPrice"])) error = "请填写正确的售价";
            else if (string.IsNullOrEmpty(req["txtTitle"])) error = "请填写房源标题";
            if (error != null) return Page("发布房源", "<div class=\"catcheror\">" + error + "</div>");
            string draft = "D" + (++nextDraft);
            drafts[draft] = new KeyValuePair<string, List<KeyValuePair<string, string>>>(session.User, new List<KeyValuePair<string, string>>(req.Form));
            string hidden = "<input type=\"hidden\" name=\"draft_id\" value=\"" + draft + "\"/><input type=\"hidden\" name=\"defaultImgID\" value=\"\"/>";
            return Html("<html><head><meta charset=\"utf-8\"><title>上传房源图片</title>\n<script type=\"text/javascript\">\n"
                + "anjuke.global.multiupload('upd1.ajkimg.com'," + JsonConvert.SerializeObject(new { copyright = (string)account["name"],
                    name = (string)account["name"], brokerid = (string)account["brokerId"] }) + ");\n</script></head><body>\n"
                + "<h2>上传房型图</h2><p>室内图、房型图、小区图</p>\n"
                + "<form id=\"frmUpload\" method=\"post\" action=\"http://upd1.ajkimg.com/upload-anjuke\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"/></form>\n"
                + "<form id=\"frmStep2\" method=\"post\" action=\"/user/broker/property/sale/step1\">" + hidden + "<input type=\"submit\" value=\"发布\"/></form>\n</body></html>");
        }

        private static StubResponse SaleFinish(StubRequest req, Session session)
        {
            KeyValuePair<string, List<KeyValuePair<string, string>>> draft;
            if (!drafts.TryGetValue(req["draft_id"], out draft) || draft.Key != session.User)
            {
                return Page("发布房源", "<h2>草稿不存在或已过期</h2>");
            }
            drafts.Remove(req["draft_id"]);
            var step1 = draft.Value;
            AnjukeListing listing = NewListing(session.User, "sale", "view");
            bool stored = KeepAsDraft(listing);
            listing.Fields.AddRange(step1);
            listing.Fields.AddRange(req.Form);
            string commId = string.IsNullOrEmpty(Get(step1, "commid")) ? Get(step1, "hidCommunityID") : Get(step1, "commid");
            listing.PlaceId = commId;
            listing.PlaceName = Communities.Find(c => c.Id == commId).Name;
            listing.Title = Get(step1, "txtTitle");
            listing.Price = Get(step1, "txtPrice");
            listing.Area = Get(step1, "txtArea");
            foreach (string kind in new[] { "room", "model", "comm" })
            {
                foreach (string value in req.All("newupd" + kind + "[]"))
                {
                    string id = value.Split('|')[0];
                    if (images.ContainsKey(id)) listing.Images.Add(kind + ":" + id);
                }
            }
            foreach (string tag in ((Get(step1, "commtag") ?? string.Empty) + "," + (Get(step1, "protag") ?? string.Empty)).Split(','))
            {
                if (tags.ContainsKey(tag)) listing.Tags.Add(tags[tag][1]);
            }
            if (stored)
            {
                return Page("保存成功", "<h2>保存成功</h2><p>发布次数不足，房源已存入房源库，可通过<a href=\"/user/broker/property/preview/"
                    + listing.Id + "\">此链接</a>预览</p>");
            }
            return Page("发布成功", "<h2>发布成功</h2><a href=\"" + listing.Url + "\">查看房源</a>");
        }

        // A listing kept from publishing shows as a plain page, with no links to it.
        private static StubResponse Preview(string id, Session session)
        {
            AnjukeListing listing = Find(id);
            if (listing == null || listing.User != session.User) return Page("房源预览", "<p>房源不存在</p>");
            return Page("房源预览", "<h2>" + HttpUtility.HtmlEncode(listing.Title) + "</h2><p>" + listing.Price + "万元 " + listing.Area + "平米</p>");
        }

        private static StubResponse CommunityList(string path)
        {
            int at = path.LastIndexOf("QQkwZ");
            string kw = at < 0 ? string.Empty : HttpUtility.UrlDecode(path.Substring(at + 5), Encoding.UTF8);
            List<AnjukePlace> found = Match(Communities, kw);
            if (found.Count == 0) return Page("选择小区", "<p>没有找到相关小区</p>");
            var sb = new StringBuilder("<ul>");
            foreach (AnjukePlace c in found)
            {
                sb.AppendFormat("<li><span onclick=\"selectCommunity('{0}','{1}','{2}','{3}')\">{0}</span></li>\n", c.Name, c.Id,
                    District(c.District)["name"], Blocks(c.District).First(b => (string)b["id"] == c.Block)["name"]);
            }
            return Page("选择小区", sb.Append("</ul>").ToString());
        }

        private static StubResponse AddCommunity(StubRequest req)
        {
            if (req.Method == "POST")
            {
                string name = req["CommName"], district = req["BlockId"], block = req["AreaCode"];
                if (string.IsNullOrEmpty(name) || District(district) == null || !Blocks(district).Any(b => (string)b["id"] == block)
                    || Communities.Any(c => c.Name == name))
                {
                    return Page("添加小区", "<p>添加失败</p>");
                }
                Communities.Add(new AnjukePlace { Id = (++nextPlace).ToString(), Name = name, District = district, Block = block,
                    Address = req["CommLocal"], Approved = false });
                return Page("添加小区", "<p>添加成功，请等待审核</p>");
            }
            if (req["operate"] == "arealist")
            {
                return Html("<select id=\"AreaCode\" name=\"AreaCode\"><option value=\"\">请选择</option>"
                    + Items(Blocks(req["BlockId"]), "<option value=\"{0}\">{1}</option>", string.Empty) + "</select>");
            }
            return Page("添加小区", "<form id=\"frmAddComm\" method=\"post\" action=\"/user/brokeraddcommumity/\">\n<select name=\"BlockId\">"
                + Items(data["districts"], "<option value=\"{0}\">{1}</option>", string.Empty) + "</select>\n"
                + "<input type=\"text\" name=\"CommName\" value=\"\"/><input type=\"text\" name=\"CommLocal\" value=\"\"/>\n"
                + "<input type=\"submit\" value=\"添加\"/></form>");
        }

        private static StubResponse Tag(string path)
        {
            var args = new Dictionary<string, string>();
            string spec = path.Substring(17);
            foreach (string part in Regex.Split(spec.StartsWith("W0") ? spec.Substring(2) : spec, "QQ"))
            {
                int z = part.IndexOf('Z');
                if (z > 0) args[part.Substring(0, z)] = HttpUtility.UrlDecode(part.Substring(z + 1), Encoding.UTF8);
            }
            string act, name, type, commid;
            args.TryGetValue("act", out act);
            args.TryGetValue("tagname", out name);
            args.TryGetValue("tagtype", out type);
            args.TryGetValue("commid", out commid);
            if (act != "add" || string.IsNullOrEmpty(name) || (type != "1" && type != "2")) return Json(new { status = "error" });
            string id = tags.Where(t => t.Value[0] == type && t.Value[1] == name && t.Value[2] == commid).Select(t => t.Key).FirstOrDefault();
            if (id == null)
            {
                id = (++nextTag).ToString();
                tags[id] = new[] { type, name, commid };
            }
            return Json(new { status = "ok", TagId = id, TagName = name });
        }

        // ---- residential rent: publish page, autocomplete, save ----

        private const string RentForm = @"<html><head><meta charset=""utf-8""><title>发布出租房源</title>
<script type=""text/javascript"">
var commSuggest = {serviceUrl:""http://my.anjuke.com/zufang/ajax/autocommlist/"", cityid:'{cityId}'};
</script></head><body>
<h2>填写房源信息</h2><h3>基本信息</h3>
<input type=""hidden"" id=""jsid"" value=""{sid}""/>
<form id=""rentForm"" name=""rentForm"" method=""post"" action=""/zufang/broker/publish/save/"">
<input type=""hidden"" name=""commname"" value=""""/><input type=""hidden"" name=""selected_commname"" value=""""/>
<input type=""hidden"" name=""commid"" value=""""/><input type=""hidden"" name=""commdebug"" value=""""/>
<input type=""hidden"" name=""areaid"" value=""""/><input type=""hidden"" name=""blockid"" value=""""/><input type=""hidden"" name=""address"" value=""""/>
<input type=""hidden"" name=""protype"" value=""""/><input type=""hidden"" name=""fitment"" value=""""/><input type=""hidden"" name=""toward"" value=""""/>
<input type=""hidden"" name=""sharetype"" value=""""/><input type=""hidden"" name=""hezutoward"" value=""""/>
<input type=""hidden"" name=""title"" value=""""/><input type=""hidden"" name=""descript"" value=""""/>
<input type=""hidden"" name=""imgcount"" value=""0""/><input type=""hidden"" name=""defaultimg"" value=""""/>
<input type=""hidden"" name=""nopost"" value=""""/><input type=""hidden"" name=""btn_type"" value=""""/>
<div class=""area-select""><ul id=""selectBox_ul_areaid"">{areas}</ul></div>
<table>
<tr><th>出租方式：</th><td><label><input type=""radio"" name=""renttype"" value=""1""/>整租</label><label><input type=""radio"" name=""renttype"" value=""2""/>合租</label></td></tr>
<tr><th>整套户型：</th><td><input type=""text"" name=""room""/>室<input type=""text"" name=""hall""/>厅<input type=""text"" name=""toilet""/>卫</td></tr>
<tr><th>楼层：</th><td>第<input type=""text"" name=""floor""/>层 共<input type=""text"" name=""allfloor""/>层</td></tr>
<tr><th>房屋情况：</th><td>
<ul id=""selectBox_ul_protype""><li id=""li_protype_1"">公寓</li><li id=""li_protype_2"">普通住宅</li><li id=""li_protype_3"">别墅</li><li id=""li_protype_4"">平房</li><li id=""li_protype_5"">其他</li></ul>
<ul id=""selectBox_ul_fitment""><li id=""li_fitment_1"">毛坯</li><li id=""li_fitment_2"">简单装修</li><li id=""li_fitment_3"">中等装修</li><li id=""li_fitment_4"">精装修</li><li id=""li_fitment_5"">豪华装修</li></ul>
<ul id=""selectBox_ul_toward"">{toward}</ul>
</td></tr>
<tr><th>出租间：</th><td>
<ul id=""selectBox_ul_sharetype""><li id=""li_sharetype_1"">单间</li><li id=""li_sharetype_2"">主卧</li><li id=""li_sharetype_3"">次卧</li></ul>
<ul id=""selectBox_ul_hezutoward"">{toward2}</ul>
</td></tr>
<tr><th>面积：</th><td><input type=""text"" name=""area""/>平米</td></tr>
<tr><th>租金：</th><td><input type=""text"" name=""price""/>元/月<input type=""hidden"" name=""paymoneynum"" value=""""/>
<ul id=""selectBox_ul_paymoneynum""><li id=""li_paymoneynum_1"">付3押1</li><li id=""li_paymoneynum_2"">付1押1</li><li id=""li_paymoneynum_3"">面议</li></ul></td></tr>
<tr><th>配置：</th><td>{configs}</td></tr>
</table>
<input type=""submit"" value=""发布""/>
</form></body></html>";

        private static readonly string[] Towards = { "东", "南", "西", "北", "东南", "东北", "西南", "西北", "东西", "南北" };

        private static StubResponse RentPage(StubRequest req)
        {
            var configs = new StringBuilder();
            var toward = new StringBuilder();
            string[] have = { "床", "热水器", "洗衣机", "空调", "冰箱", "电视机", "宽带", "家具", "燃气", "暖气" };
            for (int i = 0; i < have.Length; i++)
            {
                configs.AppendFormat("<label><input type=\"checkbox\" name=\"configs[]\" value=\"{0}\"/>{1}</label>", i + 1, have[i]);
                toward.AppendFormat("<li id=\"li_toward_{0}\">{1}</li>", i + 1, Towards[i]);
            }
            return Html(RentForm.Replace("{cityId}", (string)data["cityId"]).Replace("{sid}", req.Cookie(Sid))
                .Replace("{areas}", Items(data["districts"], "<li id=\"li_areaid_{0}\">{1}</li>", string.Empty))
                .Replace("{toward}", toward.ToString()).Replace("{toward2}", toward.ToString().Replace("li_toward_", "li_hezutoward_"))
                .Replace("{configs}", configs.ToString()));
        }

        private static StubResponse AutoComplete(StubRequest req)
        {
            int limit;
            List<AnjukePlace> found = Match(Communities, req["q"]).Take(int.TryParse(req["limit"], out limit) ? limit : 10).ToList();
            return Json(new { suggestions = found.Select(c => c.Name + "<span>" + c.Address + "</span>"), commids = found.Select(c => c.Id),
                areaids = found.Select(c => c.District), blockids = found.Select(c => c.Block) });
        }

        private static StubResponse RentSave(StubRequest req, Session session)
        {
            string error = null;
            AnjukePlace comm = Communities.Find(c => c.Approved && c.Id == req["commid"]);
            if (string.IsNullOrEmpty(req["commname"])) error = "请填写小区名称";
            else if (string.IsNullOrEmpty(req["commid"]) ? !Blocks(req["areaid"]).Any(b => (string)b["id"] == req["blockid"]) : comm == null)
                error = "请选择小区或区域板块";
            else if (!Positive(req["area"])) error = "请填写正确的面积";
            else if (!Positive(req["price"])) error = "请填写正确的租金";
            else if (string.IsNullOrEmpty(req["title"])) error = "请填写房源标题";
            if (error != null) return Page("发布出租", "<h2>房源信息有误</h2><p>" + error + "</p>");
            AnjukeListing listing = NewListing(session.User, "rent", "rent");
            bool stored = KeepAsDraft(listing);
            listing.Fields.AddRange(req.Form);
            listing.PlaceId = comm == null ? string.Empty : comm.Id;
            listing.PlaceName = req["commname"];
            listing.Title = req["title"];
            listing.Price = req["price"];
            listing.Area = req["area"];
            string[] kinds = { "", "room", "model", "comm" };
            foreach (string value in req.All("upload_imgs[]"))
            {
                string[] parts = value.Split('*');
                string id = parts.Length < 4 ? null : images.Where(i => i.Value[0] == parts[3]).Select(i => i.Key).FirstOrDefault();
                int type;
                if (id != null && int.TryParse(parts[1], out type) && type > 0 && type < 4) listing.Images.Add(kinds[type] + ":" + id);
            }
            if (stored) return Page("发布出租", "<h2>您的房源没有发布成功</h2><p>发布次数不足，您的房源已经被保存至草稿箱中</p>");
            return Page("发布成功", "<h2>发布成功</h2><a href=\"" + listing.Url + "\">查看房源</a>");
        }

        // ---- jinpu: office and shop pages, building and property lookup and add ----

        private const string OfficeForm = @"<html><head><meta charset=""utf-8""><title>发布写字楼</title></head><body>
<form id=""publishForm"" method=""post"" action=""/jinpu/officev3/save/{id}"">
<input type=""hidden"" name=""memberCityID"" value=""{cityId}""/><input type=""hidden"" name=""goto_next_step"" value=""""/>
<table>
<tr><th>写字楼名称</th><td><input type=""text"" name=""building_name"" value=""""/><input type=""hidden"" name=""building_id"" value=""""/></td></tr>
<tr><th>建筑面积</th><td><input type=""text"" name=""office_area""/>平米</td></tr>
<tr><th>得房率</th><td><input type=""text"" name=""office_efficiency""/>%</td></tr>
<tr><th>所在楼层</th><td><span><label><input type=""radio"" name=""office_floor_zone"" value=""1""/>低区</label></span><span><label><input type=""radio"" name=""office_floor_zone"" value=""2""/>中区</label></span><span><label><input type=""radio"" name=""office_floor_zone"" value=""3""/>高区</label></span></td></tr>
<tr><th>物业费</th><td><input type=""text"" name=""office_prop_fee""/>元/平米·月</td></tr>
{price}
<tr><th>房源标题</th><td><input type=""text"" name=""office_title""/></td></tr>
<tr><th>房源描述</th><td><textarea name=""office_desc""></textarea></td></tr>
</table></form></body></html>";

        private const string ShopForm = @"<html><head><meta charset=""utf-8""><title>发布商铺</title></head><body>
<form id=""publishForm"" method=""post"" action=""/jinpu/shopv3/save/{id}"">
<input type=""hidden"" name=""memberCityID"" value=""{cityId}""/><input type=""hidden"" name=""goto_next_step"" value=""""/>
<input type=""hidden"" name=""multifloor"" value=""1""/>
<input type=""hidden"" name=""industry"" value=""""/><input type=""hidden"" name=""matching"" value=""""/><input type=""hidden"" name=""current_industry"" value=""""/>
<ul>
<li><label>商铺位置</label><input type=""text"" name=""property_name"" value=""""/><input type=""hidden"" name=""property_id"" value=""""/></li>
<li><label>面积</label><input type=""text"" name=""shop_area""/>平米<input type=""checkbox"" name=""shop_divisible"" value=""1""/>可分割</li>
<li><label>所在楼层</label>第<input type=""text"" name=""unfloor""/>层 共<input type=""text"" name=""upfloor""/>层</li>
{price}
<li><label>物业费</label><input type=""text"" name=""shop_prop_fee""/></li>
<li><label>当前状态</label><span><label><input type=""radio"" name=""shop_status"" value=""1""/>营业中</label></span><span><label><input type=""radio"" name=""shop_status"" value=""2""/>空置中</label></span>
<div class=""choice_industry""><a href=""javascript:;"" dateIndustry=""1"">餐饮美食</a><a href=""javascript:;"" dateIndustry=""2"">服饰鞋包</a><a href=""javascript:;"" dateIndustry=""3"">百货超市</a><a href=""javascript:;"" dateIndustry=""4"">其他</a></div></li>
<li><label>推荐行业</label><div class=""industry_cont""><span industry_value=""1"">餐饮美食</span><span industry_value=""2"">服饰鞋包</span><span industry_value=""3"">百货超市</span><span industry_value=""4"">休闲娱乐</span></div></li>
<li><label>物业配套</label><div class=""industry_cont""><span matching_value=""1"">停车位</span><span matching_value=""2"">空调</span><span matching_value=""3"">宽带</span><span matching_value=""4"">电梯</span></div></li>
<li><label>房源标题</label><input type=""text"" name=""shop_title""/></li>
<li><label>房源描述</label><textarea name=""shop_desc""></textarea></li>
</ul></form></body></html>";

        private static StubResponse JinpuPage(Session session, string type, string side)
        {
            string id = (++nextListing).ToString();
            jinpuIds[id] = session.User + "|" + type + "_" + side;
            string price;
            if (type == "office")
            {
                price = side == "sale" ? "<tr><th>单价</th><td><input type=\"text\" name=\"office_unit_price\"/>元/平米</td></tr>\n"
                    + "<tr><th>总价</th><td><input type=\"text\" name=\"office_total_price\"/>万元</td></tr>"
                    : "<tr><th>日租金</th><td><input type=\"text\" name=\"office_daily_rent\"/>元/平米·天<input type=\"text\" name=\"office_monthly_rent\"/>元/月</td></tr>";
            }
            else
            {
                price = side == "sale" ? "<li><label>总价</label><input type=\"text\" name=\"shop_total_price\"/>万元</li>"
                    : "<li><label>月租金</label><input type=\"text\" name=\"shop_monthly_rent\"/>元/月</li>";
            }
            return Html((type == "office" ? OfficeForm : ShopForm).Replace("{id}", id).Replace("{cityId}", (string)data["cityId"]).Replace("{price}", price));
        }

        private static StubResponse JinpuSave(StubRequest req, Session session, string type, string id)
        {
            string owner, side;
            if (!jinpuIds.TryGetValue(id, out owner) || !owner.StartsWith(session.User + "|" + type + "_")) return JinpuError("错误的操作");
            side = owner.Substring(owner.LastIndexOf('_') + 1);
            bool office = type == "office";
            AnjukePlace place = (office ? Buildings : Shops).Find(p => p.Id == req[office ? "building_id" : "property_id"]);
            string price = req[office ? (side == "sale" ? "office_total_price" : "office_monthly_rent") : (side == "sale" ? "shop_total_price" : "shop_monthly_rent")];
            if (place == null) return JinpuError(office ? "请选择写字楼" : "请选择商铺位置");
            if (!Positive(req[type + "_area"])) return JinpuError("请填写正确的面积");
            if (!Positive(price)) return JinpuError("请填写正确的价格");
            if (string.IsNullOrEmpty(req[type + "_title"])) return JinpuError("请填写房源标题");
            jinpuIds.Remove(id);
            var listing = new AnjukeListing { Id = id, Kind = type + "_" + side, User = session.User, PlaceId = place.Id, PlaceName = place.Name,
                Url = "http://" + data["city"] + ".anjuke.com/prop/" + type + "/" + id, Title = req[type + "_title"], Price = price, Area = req[type + "_area"] };
            listing.Fields.AddRange(req.Form);
            List<string> keys = req.All("pic_key[]"), categories = req.All("pic_category[]");
            string[] kinds = { "", "room", "comm", "model" };
            for (int i = 0; i < keys.Count; i++)
            {
                int c;
                if (!images.ContainsKey(keys[i])) continue;
                listing.Images.Add((i < categories.Count && int.TryParse(categories[i], out c) && c > 0 && c < 4 ? kinds[c] : "other") + ":" + keys[i]);
            }
            Listings[id] = listing;
            return Page("发布成功", "<a href=\"" + listing.Url + "\">查看</a><h3>发布成功</h3>");
        }

        private static StubResponse JinpuError(string message)
        {
            return Page("发布失败", "<div class=\"error_text\">" + message + "</div>");
        }

        // Buildings and properties come in the order they were added.
        private static StubResponse Lookup(List<AnjukePlace> list, string name)
        {
            return Json(new { status = "ok", data = Match(list, name).OrderBy(p => int.Parse(p.Id)).Select(p => new { id = p.Id, name = p.Name }) });
        }

        private static StubResponse AddProperty(StubRequest req)
        {
            if (req.Method == "POST")
            {
                string name = req["property_name"], district = req["district"], type = req["property_type"], block = req["block"];
                List<AnjukePlace> list = type == "1" ? Shops : type == "3" ? Buildings : null;
                if (string.IsNullOrEmpty(name) || District(district) == null || list == null
                    || !Blocks(district).Any(b => (string)b["id"] == block) || list.Any(p => p.Name == name))
                {
                    return Page("发布物业", "<p>提交失败，请检查区域</p>");
                }
                list.Add(new AnjukePlace { Id = (++nextPlace).ToString(), Name = name, District = district, Block = block, Address = req["address"] });
                return Page("发布物业成功", "<p>发布物业成功</p>");
            }
            string yesNo = "<label><input type=\"radio\" name=\"{0}\" value=\"1\"/>是</label><label><input type=\"radio\" name=\"{0}\" value=\"0\"/>否</label>\n";
            return Page("发布物业", "<form id=\"addPropertyForm\" method=\"post\" action=\"/jinpu/property/add/\">\n"
                + "<input type=\"text\" name=\"property_name\" value=\"\"/>\n<select name=\"district\"><option value=\"\">请选择</option>"
                + Items(data["districts"], "<option value=\"{0}\">{1}</option>", string.Empty) + "</select>\n"
                + "<input type=\"hidden\" name=\"block\" value=\"\"/><input type=\"text\" name=\"address\" value=\"\"/>\n"
                + "<label><input type=\"radio\" name=\"property_type\" value=\"1\"/>商铺</label><label><input type=\"radio\" name=\"property_type\" value=\"3\"/>写字楼</label>\n"
                + "<label><input type=\"radio\" name=\"building_level\" value=\"1\"/>甲级</label><label><input type=\"radio\" name=\"building_level\" value=\"2\"/>乙级</label>"
                + "<label><input type=\"radio\" name=\"building_level\" value=\"3\"/>丙级</label>\n<input type=\"text\" name=\"floor\" value=\"\"/>\n"
                + string.Format(yesNo, "is_lift_partition") + string.Format(yesNo, "is_foreign") + string.Format(yesNo, "is_register")
                + "<input type=\"submit\" value=\"提交\"/></form>");
        }

        // ---- management pages and delete ----

        private static StubResponse Manage(string key, Session session)
        {
            var args = new Dictionary<string, string>();
            foreach (string part in Regex.Split(key.StartsWith("W0") ? key.Substring(2) : key, "QQ"))
            {
                int z = part.IndexOf('Z');
                if (z > 0) args[part.Substring(0, z)] = part.Substring(z + 1);
            }
            string act, t;
            args.TryGetValue("act", out act);
            args.TryGetValue("t", out t);
            bool hidden = act == "wh";
            string side = hidden ? (t == "2" ? "rent" : "sale") : act;
            var rows = new StringBuilder();
            foreach (AnjukeListing l in Listings.Values.Where(l => l.User == session.User && l.Kind.EndsWith(side ?? "-")
                && (l.Status == "hidden") == hidden))
            {
                rows.AppendFormat("<input type=\"checkbox\" name=\"rproid[]\" value=\"{0}\"/><a href=\"{1}\">{2}</a>\n", l.Id, l.Url, l.Title);
            }
            return Page("房源管理", "<form id=\"searchForm\" method=\"get\" action=\"/user/brokerpropmanage/search\"><input type=\"text\" name=\"kw\"/></form>\n"
                + "<form id=\"filterForm\" method=\"get\" action=\"/user/brokerpropmanage/" + key + "\"><select name=\"c\"><option value=\"\">全部</option>"
                + "<option value=\"1\">推广中</option><option value=\"2\">未推广</option></select></form>\n"
                + "<form id=\"listForm\" method=\"post\" action=\"" + My + "/user/brokerpropmanage/batch/\">\n<input type=\"hidden\" name=\"action\" value=\"\"/>"
                + "<input type=\"hidden\" name=\"page\" value=\"" + key + "\"/>\n<input type=\"checkbox\" name=\"rproid[]\" value=\"\"/>全选\n" + rows + "</form>");
        }

        private static StubResponse Batch(StubRequest req, Session session)
        {
            string action = req["action"];
            if (action != "hide" && action != "delete") return Page("操作失败", "<p>操作失败</p>");
            foreach (string id in req.All("rproid[]"))
            {
                AnjukeListing listing;
                if (!Listings.TryGetValue(id, out listing) || listing.User != session.User) continue;
                if (action == "hide") listing.Status = "hidden";
                else Listings.Remove(id);
            }
            return Page("操作成功", "<p>操作成功</p>");
        }

        // ---- uploads ----

        private static StubResponse Upload(StubRequest req)
        {
            StubFile file = req.File("file");
            int width, height;
            try
            {
                using (var ms = new MemoryStream(file.Data))
                using (Image image = Image.FromStream(ms))
                {
                    width = image.Width;
                    height = image.Height;
                }
            }
            catch (Exception)
            {
                return Json(new { status = "error", msg = "invalid image" });
            }
            string hash;
            using (var md5 = MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(file.Data)).Replace("-", string.Empty).ToLowerInvariant();
            }
            string exists = images.Values.Any(i => i[0] == hash) ? "1" : "0";
            string id = (++nextImage).ToString();
            images[id] = new[] { hash, req.Path };
            return Json(new { status = "ok", image = new { id = id, hash = hash, host = "1", exif = string.Empty, exists = exists,
                width = width.ToString(), height = height.ToString(), size = file.Data.Length.ToString() } });
        }

        // ---- helpers ----

        private static AnjukeListing NewListing(string user, string kind, string urlKind)
        {
            string id = (++nextListing).ToString();
            var listing = new AnjukeListing { Id = id, Kind = kind, User = user, Url = "http://" + data["city"] + ".anjuke.com/prop/" + urlKind + "/" + id };
            Listings[id] = listing;
            return listing;
        }

        // An account with a publishLimit holds at most that many listings out of draft: a new listing past it
        // (already counted among them) is kept as a draft, and true is returned.
        private static bool KeepAsDraft(AnjukeListing listing)
        {
            JToken limit = Account(listing.User)["publishLimit"];
            if (limit == null || Listings.Values.Count(l => l.User == listing.User && l.Status != "draft") <= (int)limit) return false;
            listing.Status = "draft";
            return true;
        }

        private static JObject Account(string user)
        {
            return data["accounts"].Cast<JObject>().First(a => (string)a["user"] == user);
        }

        private static JObject District(string id)
        {
            return data["districts"].Cast<JObject>().FirstOrDefault(d => (string)d["id"] == id);
        }

        private static IEnumerable<JToken> Blocks(string district)
        {
            JObject d = District(district);
            return d == null ? Enumerable.Empty<JToken>() : d["blocks"];
        }

        private static string Items(IEnumerable<JToken> items, string format, string none)
        {
            var sb = new StringBuilder();
            foreach (JToken i in items)
            {
                sb.AppendFormat(format, i["id"], i["name"]);
            }
            return sb.Length == 0 ? none : sb.ToString();
        }

        private static List<AnjukePlace> Match(List<AnjukePlace> list, string name)
        {
            if (string.IsNullOrEmpty(name)) return new List<AnjukePlace>();
            return list.Where(p => p.Approved && p.Name.Contains(name)).OrderBy(p => p.Name == name ? 0 : 1).ToList();
        }

        private static bool Positive(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0 && !double.IsInfinity(value);
        }

        public static string Get(List<KeyValuePair<string, string>> fields, string name)
        {
            foreach (var pair in fields)
            {
                if (pair.Key == name) return pair.Value;
            }
            return null;
        }

        private static StubResponse Json(object value)
        {
            return StubResponse.Json(JsonConvert.SerializeObject(value));
        }

        private static StubResponse Html(string body)
        {
            return new StubResponse { Body = body };
        }

        private static StubResponse Page(string title, string body)
        {
            return Html("<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body>\n" + body + "\n</body></html>");
        }
    }
}
