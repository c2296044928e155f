/*
 * Logs a broker account into the listing site, then posts, publishes and deletes sale and rental
 * listings through its web forms. LoginProc runs first: it builds the sell, rent and management
 * URLs from CityId and checks the account's city. When the app's city is 深圳 it sets the todgo flag
 * and reads the form URLs from the todgo menu page; otherwise it adds the cid parameter to the
 * four URLs. PostHouseData then takes one of two paths, both of which fill the downloaded form
 * from CurrentHouseData, look up an estate id, upload images and report through ItemPostStop or
 * PostNext. curPage carries form fields from each step into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Openlab;

using Openlab.Utils.Html;
using Openlab.Net;
using Openlab.Utils;

namespace HouseClient
{
    /// <summary>
    /// Each post runs in two or three requests: download the entry form, submit the filled fields,
    /// then attach images and submit again to publish. Which path runs depends on the todgo flag
    /// that LoginProc sets.
    /// </summary>
    public class QfangPost : HousePostBase
    {
        /// <summary>
        /// The four form URLs stay null until LoginProc assigns them, so CheckLogin, posting and
        /// deleting all depend on a completed login.
        /// </summary>
        private string sellUrl = null;
        private string rentUrl = null;
        private string selManUrl = null;
        private string renManUrl = null;
        /// <summary>
        /// LoginProc overwrites this value with a per-city address before it is ever requested.
        /// </summary>
        private string loginUrl = "http://www.21998.cn/UserCenter/login.php";

        /// <summary>
        /// Holds the estate fields parsed from the todgo lookup reply. A field stays null when its
        /// key is missing from the reply.
        /// </summary>
        private class AreaInfo
        {
            public string DistrictId;
            public string CommonId;
            public string PinYin;
            public string Name;
            public string Id;
        }

        /// <summary>
        /// Shared form state: login fills it, each post replaces it, and RemoteDeleteHouseData adds
        /// its fields to whatever it already holds.
        /// </summary>
        private HousePostWebPage curPage = null;
        private string Tag = "QfangPost.";
        /// <summary>
        /// Set by RemoteDeleteHouseData when the delete fails, so that DeleteHouseData can pass the
        /// reason to PostNext.
        /// </summary>
        private string mCurMsg = null;

        public QfangPost()
            : base(Encoding.UTF8)
        {

        }

        /// <summary>
        /// Set only on the 深圳 login path. While true, PostHouseData hands every post to PostTodgo.
        /// </summary>
        private bool todgo = false;

        /// <summary>
        /// Downloads the city home page and then the login page, finds the login script, posts the
        /// credentials and sorts the reply into three outcomes: broker success, personal account,
        /// or an error message.
        /// </summary>
        protected override void LoginProc()
        {
            // Every URL is a subdomain named by CityId, so with CityId "shenzhen" the sell form
            // sits under the shenzhen subdomain at /broker/roomcomment/addRoom/sale.
            this.loginUrl = string.Format("http://{0}.qfang.com/user/toLogin", this.CityId);
            this.sellUrl = string.Format("http://{0}.qfang.com/broker/roomcomment/addRoom/sale", this.CityId);
            this.rentUrl = string.Format("http://{0}.qfang.com/broker/roomcomment/addRoom/rent", this.CityId);
            this.selManUrl = string.Format("http://{0}.qfang.com/broker/roomcomment/list", this.CityId);
            this.renManUrl = string.Format("http://{0}.qfang.com/broker/roomcomment/list/rent", this.CityId);
            string refUrl = string.Format("http://{0}.qfang.com/", this.CityId);

            // The home page is searched for the link whose text contains 经纪人登录. If no link
            // matches, loginUrl keeps the per-city default built above.
            string htmlBody = this.PostHelper.DownloadString(refUrl, loginUrl);
            HtmlDocument htmlDoc = HtmlDocument.Create(htmlBody);
            foreach (var m in htmlDoc.GetElementsByTagName("a"))
            {
                if (CrawlHelper.ContainsString(m.Text, "经纪人登录"))
                {
                    loginUrl = GetContextUrl(refUrl, m.GetAttributeString("href", string.Empty));
                    break;
                }
            }

            // The submit path comes from the login page's script: the first script whose src
            // contains /login/ and ends in .js is downloaded, and the quoted text after var
            // url=ctx+" is taken as the path.
            string loginBody = this.PostHelper.DownloadString(loginUrl, loginUrl);
            htmlDoc = HtmlDocument.Create(loginBody);
            string url = null;
            foreach (var m in htmlDoc.GetElementsByTagName("script"))
            {
                string src = m.GetAttributeString("src", string.Empty);
                if (src.Contains("/login/") && src.EndsWith(".js"))
                {
                    src = GetContextUrl(loginUrl, src);
                    loginBody = this.PostHelper.DownloadString(src, src);
                    CrawlHelper.TrySubString(loginBody, "var url=ctx+\"", "\"", ref url);
                    break;
                }
            }

            // Login fields go out as plain form values. isencode is sent as "false", and redirect
            // and code are sent empty.
            curPage = new HousePostWebPage();
            curPage.SetValue("userName", this.CurrentSiteUser.UserName);
            curPage.SetValue("passWord", this.CurrentSiteUser.Password);
            curPage.SetValue("isencode", "false");            
            curPage.SetValue("redirect", "");
            curPage.SetValue("rememberPwd", "false");
            curPage.SetValue("code", "");
            // When the script could not be found or parsed, the default submit path is used,
            // resolved against loginUrl.
            if (string.IsNullOrEmpty(url))
            {
                url = "/crm/broker/login/submit";
            }
            // refer is the full submit URL. It is also the base for resolving the redirect path in
            // the reply.
            string refer = GetContextUrl(loginUrl, url);
            this.PostHelper.PostForm(refer, loginUrl, curPage, null,  ref loginBody);



            // A broker login reply mentions /broker/index. A reply with center/index means a
            // personal account, and any other reply is read for an error message.
            if (loginBody.Contains("/broker/index"))
            {
                string redirectUrl = null;
                // The redirect target's subdomain is the city the account is registered in. For
                // example, a redirect to a host starting "//shanghai." gives "shanghai", which
                // fails the login when CityId is "shenzhen".
                if (CrawlHelper.TrySubString(loginBody, "redirect\":\"", "\"", ref redirectUrl))
                {
                    redirectUrl = GetContextUrl(refer, redirectUrl);
                    loginBody = this.PostHelper.DownloadString(redirectUrl, refer);

                    string cityShortName = string.Empty;
                    if (CrawlHelper.TrySubString(redirectUrl, "//", ".", ref cityShortName)
                        && cityShortName != this.CityId)
                    {
                        // Maps site subdomains to the Chinese city names shown in the mismatch
                        // message.
                        Dictionary<string, string> cityNames = new Dictionary<string, string>();
                        cityNames["shanghai"] = "上海";
                        cityNames["hangzhou"] = "杭州";
                        cityNames["nanjing"] = "南京";
                        cityNames["suzhou"] = "苏州";
                        cityNames["shenzhen"] = "深圳";
                        cityNames["guangzhou"] = "广州";
                        cityNames["zhongshan"] = "中山";
                        cityNames["dongguan"] = "东莞";
                        cityNames["huizhou"] = "惠州";
                        cityNames["chengdu"] = "成都";
                        cityNames["chongqing"] = "重庆";
                        cityNames["wuhan"] = "武汉";
                        cityNames["zhengzhou"] = "郑州";
                        // A subdomain not listed here is shown as it is.
                        string cnName = cityNames.ContainsKey(cityShortName) ? cityNames[cityShortName] : cityShortName;
                        // The message shows the account's city beside the app user's city, so the
                        // user can see which one to change.
                        LoginCallback(false, string.Format("您的Q房网注册城市是[{0}]，单多多城市为[{1}]", cnName, HouseGlobal.CurrentUser.City));
                        return;
                    }
                }

                // Only app users whose city is 深圳 take the todgo path. Every other city keeps the
                // URLs built from CityId.
                if (HouseGlobal.CurrentUser.City == "深圳")
                {
                    loginBody = this.PostHelper.DownloadString(GetContextUrl(this.sellUrl, "/broker/index"));

                    {
                        todgo = true;
                        // The todgo list page holds a form whose action leads to the other system.
                        // Only the first form is read, and the page must contain one.
                        loginBody = this.PostHelper.DownloadString(GetContextUrl(this.sellUrl, "/todgo/todgoList"));
                        htmlDoc = HtmlDocument.Create(loginBody);
                        HtmlElement frmEle = htmlDoc.GetElementsByTagName("form")[0];
                        string turl = frmEle.GetAttributeString("action", string.Empty);
                        // All four URLs are cleared next, so only the menu links found on this
                        // page can supply them.
                        loginBody = this.PostHelper.DownloadString(turl, this.loginUrl);

                        this.sellUrl = null;
                        this.rentUrl = null;
                        this.selManUrl = null;
                        this.renManUrl = null;

                        htmlDoc = HtmlDocument.Create(loginBody);
                        // Menu links are matched by their exact text: 出售录入 (sale entry), 出租录入
                        // (rent entry), 出售管理 (sale management) and 出租管理 (rent management). Each
                        // href is resolved against turl.
                        foreach (var m in htmlDoc.GetElementsByTagName("a"))
                        {
                            if (m.Text == "出售录入")
                            {
                                this.sellUrl = GetContextUrl(turl, m.GetAttributeString("href", string.Empty));
                            }
                            else if (m.Text == "出租录入")
                            {
                                this.rentUrl = GetContextUrl(turl, m.GetAttributeString("href", string.Empty));
                            }
                            else if (m.Text == "出售管理")
                            {
                                this.selManUrl = GetContextUrl(turl, m.GetAttributeString("href", string.Empty));
                            }
                            else if (m.Text == "出租管理")
                            {
                                this.renManUrl = GetContextUrl(turl, m.GetAttributeString("href", string.Empty));
                            }
                        }

                        // Both entry form URLs must have been found. The management URLs are
                        // optional here.
                        if (string.IsNullOrEmpty(this.rentUrl) || string.IsNullOrEmpty(this.sellUrl))
                        {
                            LoginCallback(false, StringResource.FormError);
                            return;
                        }
                    }
                }
                else
                {
                    // cid is read from the URL of the last request made, and the same value is
                    // appended to all four URLs. With cid=88, the sell URL ends in
                    // addRoom/sale?cid=88.
                    string cid = HouseHelper.Instance.GetUrlParamByName(this.PostHelper.Url, "cid");
                    this.sellUrl += "?cid=" + cid;
                    this.rentUrl += "?cid=" + cid;
                    this.selManUrl += "?cid=" + cid;
                    this.renManUrl += "?cid=" + cid;
                }
                LoginCallback(true, string.Empty);
            }
            else if (loginBody.Contains("center/index"))
            {
                // The reply pointed to the personal user center: login worked, but the account is
                // not a broker account.
                LoginCallback(false, "您是个人用户，请注册经纪人账号");
            }
            else
            {                
                // Any other reply is treated as a failed login, and its text is searched for a
                // readable reason.
                string msg = this.GetErrorMsg(loginBody, "LoginProc:");
                LoginCallback(false, msg);
            }
        }

        /// <summary>
        /// Pulls a readable message out of a failed reply, trying several patterns in a fixed
        /// order. It logs the whole body under the given tag and falls back to
        /// StringResource.FormError when nothing is found.
        /// </summary>
        private string GetErrorMsg(string body, string tag)
        {
            string msg = null;
            
            // The patterns are tried in this order: single-quoted alert, double-quoted alert, the
            // "message" key, then the "msg" key. The first match wins.
            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert('", "'", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "alert(\"", "\"", ref msg);
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "message\":\"", "\"", ref msg);                
            }

            if (string.IsNullOrEmpty(msg))
            {
                CrawlHelper.TrySubString(body, "\"msg\":\"", "\"", ref msg);                
            }

            // A short reply with no known pattern is shown as it is. For example, a 12-character
            // body is trimmed and returned, while a 60-character body falls through to FormError.
            if (string.IsNullOrEmpty(msg) && body.Length < 50)
            {
                msg = body.Trim();
            }

            // The log line joins the class tag, the caller's tag and the full body, so each
            // failure point can be told apart.
            LogManager.Error(Tag + tag + body);

            if (string.IsNullOrEmpty(msg))
            {
                msg = StringResource.FormError;
            }

            return msg;
        }

        /// <summary>
        /// Reports logged in when the sell form page contains 标题 (title). sellUrl must already be
        /// set by LoginProc.
        /// </summary>
        public override bool CheckLogin()
        {
            return base.CheckLogin(this.sellUrl, "标题");
        }

        private AreaInfo areaInfo = null;

        /// <summary>
        /// Looks up the estate named in CurrentHouseData.AreaName through the todgo form's
        /// remote-call endpoint. The request uses the JSESSIONID cookie and the sid and wylx
        /// parameters of CurUrl.
        /// </summary>
        private void GetAreaInfoTodgo()
        {
            this.areaInfo = null;
            string url = GetContextUrl(base.CurUrl, "/dwr/call/plaincall/GetEstateInfo.findTodgoEstate.dwr");
            HousePostWebPage page = new HousePostWebPage();
            // This line requires a JSESSIONID cookie for CurUrl, so the entry form must have been
            // downloaded first.
            string httpSessionId = this.PostHelper.FindCookie(base.CurUrl, "JSESSIONID").Value;
            string wylx = HouseHelper.Instance.GetUrlParamByName(base.CurUrl, "wylx");
            // The body is sent as one plain-text field of newline-separated key=value lines.
            // c0-param1 carries the property type wylx, and c0-param2 carries the estate name to
            // search for.
            page.AddField(new TextField("aa",
                "callCount=1" +
                "\r\npage=/house/showHouseDetail.do?sid=" + HouseHelper.Instance.GetUrlParamByName(this.CurUrl, "sid") + "&wylx=" + wylx +
                "\r\nhttpSessionId=" + httpSessionId +
                "\r\nscriptSessionId=49478C68D77E433600E41ADE0DFCB61E54" +
                "\r\nc0-scriptName=GetEstateInfo" +
                "\r\nc0-methodName=findTodgoEstate" +
                "\r\nc0-id=0" +
                "\r\nc0-param0=number:4" +
                "\r\nc0-param1=string:" + wylx +
                "\r\nc0-param2=string:" + base.CurrentHouseData.AreaName +
                "\r\nbatchId=7" , TextFieldType.PlainText));
            string body = null;
            this.PostHelper.PostForm(url, base.CurUrl, page, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                areaInfo = new AreaInfo();
                // The reply holds backslash-escaped quotes, so each key is matched as
                // estateName\":\" and read up to the next \".
                CrawlHelper.TrySubString(body, "estateName\\\":\\\"", "\\\"", ref areaInfo.Name);

                if (!string.IsNullOrEmpty(areaInfo.Name))
                {
                    // The name found in the reply goes through CrawlHelper.ConvertUnionToGB2312
                    // before it is sent back in the form.
                    areaInfo.Name = CrawlHelper.ConvertUnionToGB2312(areaInfo.Name);
                }

                // The estate id is the field PostTodgo checks. The district, area and pinyin
                // values may stay null without stopping the post.
                CrawlHelper.TrySubString(body, "estateId\\\":\\\"", "\\\"", ref areaInfo.Id);
                CrawlHelper.TrySubString(body, "districtId\\\":\\\"", "\\\"", ref areaInfo.DistrictId);
                CrawlHelper.TrySubString(body, "areaId\\\":\\\"", "\\\"", ref areaInfo.CommonId);
                CrawlHelper.TrySubString(body, "pinyin\\\":\\\"", "\\\"", ref areaInfo.PinYin);
            }
        }

        private string mAreaId = null;

        /// <summary>
        /// GetAreaInfo keeps the id of the first estate returned by the garden search. mAreaId
        /// stays null when the reply is empty, not JSON or holds no data array.
        /// </summary>
        private void GetAreaInfo()
        {
            this.mAreaId = null;            
            string url = GetContextUrl(base.CurUrl, "/trust/getGarden");
            HousePostWebPage page = new HousePostWebPage();            
            page.SetValue("search", base.CurrentHouseData.AreaName);
            page.SetValue("type", string.Empty);

            string body = null;
            this.PostHelper.PostForm(url, base.CurUrl, page, null, ref body);
            if (!string.IsNullOrEmpty(body))
            {
                // The reply is decoded as JSON. A reply that does not decode to an object, or has
                // no data array, leaves mAreaId null.
                System.Collections.Hashtable hash = JSON.JsonDecode(body) as System.Collections.Hashtable;
                if (hash != null)
                {
                    System.Collections.ArrayList al = hash["data"] as System.Collections.ArrayList;
                    if (al != null)
                    foreach (var item in al)
                    {
                        System.Collections.Hashtable jhash = item as System.Collections.Hashtable;
                        // Only the first entry of the data array is read. Its id is converted to
                        // text, so a numeric id 0 becomes "0", which PostHouseData rejects.
                        this.mAreaId = jhash["id"].ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Posts the delete request for CurDataRefId. bizType is SALE or RENT depending on the
        /// listing's type, and the URL is resolved from sellUrl.
        /// </summary>
        protected override bool RemoteDeleteHouseData()
        {
            base.CurUrl = GetContextUrl(this.sellUrl, "/broker/roomcomment/delRoom");
            // ids joins the listing id and 1 with a full-width colon, so id 5021 is sent as
            // "5021：1".
            curPage.SetValue("ids", base.CurDataRefId + "：1");
            curPage.SetValue("bizType", base.CurrentHouseData.DataType == HouseDataType.Sell ? "SALE" : "RENT");
            

          
            string body = null;
            this.PostHelper.PostForm(base.CurUrl, base.CurUrl, curPage, null, ref body);
            // Success is ret equal to 0, given either as the string "0" or as the number 0. Any
            // other reply is turned into a message through GetErrorMsg.
            if (body.Contains("\"ret\":\"0\"")
                || body.Contains("\"ret\":0"))
            {
                return true;
            }
            else
            {
                this.mCurMsg = GetErrorMsg(body, "RemoteDeleteHouseData :");
                return false;
            }            
        }

        /// <summary>
        /// A successful delete stops the item as done with an empty URL and id. A failure moves on
        /// through PostNext with the reason saved in mCurMsg.
        /// </summary>
        protected override void DeleteHouseData()
        {
            if (RemoteDeleteHouseData())
            {
                ItemPostStop(HousePostStatus.Create(true, string.Empty, string.Empty));
            }
            else
            {
                PostNext(this.mCurMsg);
            }
        }

        //押一付二（押1付2）
        //无押半年付（押0付半年）
        //无押季度付（押0付季度）
        //无押年付（押0付年）
        //季度付（押1付季度）
        //押一付半年（押1付半年）
        //押一付年（押1付年）
        public string ToPaymentString(HousePayment payment)
        {
            // Picks the payment option text from the deposit and pay counts. Twelve or more months
            // paid counts as yearly and six to eleven as half-yearly; with no deposit, those two
            // cases give the fixed options 无押年付 and 无押半年付.
            string lastPay = null;
            int num = payment.PayNum;
            // Worked cases: PayNum 12 with DepositNum 0 returns 无押年付. PayNum 12 with DepositNum 1
            // returns 押, the text for 1, then 付年. PayNum 3 with DepositNum 1 returns 押, the text
            // for 1, 付, then the text for 3.
            if (num >= 12)
            {
                if (payment.DepositNum== 0)
                {
                    return "无押年付";
                }
                lastPay = "年";
            }
            else if (num >= 6)
            {
                if (payment.DepositNum== 0)
                {
                    return "无押半年付";
                }
                lastPay = "半年";
            }
            else
            {
                // Below six months the count itself is written out by
                // CrawlHelper.ConvertIntToUpper. A zero deposit is also written out in this case
                // rather than mapped to 无押.
                lastPay = CrawlHelper.ConvertIntToUpper(num);
            }

            return "押" + CrawlHelper.ConvertIntToUpper(payment.DepositNum) + "付" + lastPay;
        }

        private void PostTodgo()
        {            
            // Posts one listing on the todgo path. It fills the entry form for the property type,
            // submits it as a draft, uploads up to eight images, and submits again with
            // needPublish set to Y.
            base.CurUrl = base.CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;

            // wylx selects the property type: 4 for Office, 2 for Shop, 6 for Store and 1 for
            // anything else. The value is appended with &, so it relies on the URL read from the
            // menu already having a query string.
            switch (base.CurrentHouseData.SubType)
            {
                case HouseDataSubType.Office:
                    base.CurUrl += "&wylx=4";
                    break;
                case HouseDataSubType.Shop:
                    base.CurUrl += "&wylx=2";
                    break;
                case HouseDataSubType.Store:
                    base.CurUrl += "&wylx=6";
                    break;
                default:
                    base.CurUrl += "&wylx=1";
                    break;
            }

            // The entry form is recognised by the 名称: label. Any other page is logged and skipped.
            string body = this.PostHelper.DownloadString(base.CurUrl,base.CurUrl);
            if (body.Contains("名称:"))
            {
                this.GetAreaInfoTodgo();
                // Without an estate id the form cannot be tied to an estate, so the item is
                // skipped with AreaError.
                if (this.areaInfo == null || string.IsNullOrEmpty(this.areaInfo.Id))
                {
                    base.PostNext(StringResource.AreaError);
                    return;
                }
                
                

                // The estate id is written to both estateId and gardenId, and the name to both
                // estateName and gardenName.
                this.curPage = HousePostWebPage.Create(body);
                this.curPage.SetValue("estateId", this.areaInfo.Id);
                this.curPage.SetValue("gardenId", this.areaInfo.Id);
                this.curPage.SetValue("districtId", this.areaInfo.DistrictId);
                this.curPage.SetValue("areaId", this.areaInfo.CommonId);
                this.curPage.SetValue("estateName", this.areaInfo.Name);
                this.curPage.SetValue("gardenName", this.areaInfo.Name);


                // Each dd element is matched by label text in order, and the first matching label
                // wins. Each branch expects the inputs it indexes, such as five inputs for 户型:
                // (room, hall, toilet, kitchen and balcony counts).
                foreach (HtmlElement tr in this.curPage.Form.GetElementsByTagName("dd"))
                {
                    string trText = tr.Text;
                    if (trText.Contains("住宅类别:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.SubTypeName, 0);
                    }
                    else if (trText.Contains("产权性质:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], "商品房", 0);
                    }
                    else if (trText.Contains("户型:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        HouseType hType = base.CurrentHouseData.HouseType;
                        curPage.SetFieldValue(inputNodes[0], hType.RoomCount.ToString());
                        curPage.SetFieldValue(inputNodes[1], hType.OfficeCount.ToString());
                        curPage.SetFieldValue(inputNodes[2], hType.ToiletCount.ToString());
                        curPage.SetFieldValue(inputNodes[3], hType.CookroomCount.ToString());
                        curPage.SetFieldValue(inputNodes[4], hType.BalconyCount.ToString());
                    }
                    else if (trText.Contains("售价:") || trText.Contains("租金:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.Price.ToString());
                    }
                    else if (trText.Contains("租赁方式:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.RentData.RentTypeString, 0);
                    }
                    else if (trText.Contains("写字楼类型:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.OfficeData.Type, 0);
                    }
                    else if (trText.Contains("写字楼级别:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.OfficeData.PropertyGrade, 0);
                    }
                    else if (trText.Contains("支付方式:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        // The rent payment radio is chosen by the text that ToPaymentString builds
                        // from RentData.Payment.
                        this.curPage.SelectRadioByNextText(inputNodes[0], this.ToPaymentString(CurrentHouseData.RentData.Payment), 0);
                    }
                    else if (trText.Contains("房屋结构:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], CurrentHouseData.Jzjg, 0);
                    }
                    else if (trText.Contains("建筑类别:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], CurrentHouseData.Jzjg, 0);
                    }
                    else if (trText.Contains("可分割:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.IsDivisi ? "是" : "否", 0);
                    }
                    else if (trText.Contains("物业费:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.PropFee.ToString());
                    }
                    else if (trText.Contains("商铺类型:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.ShopData.Type, 1);
                    }
                    else if (trText.Contains("铺面类型:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.ShopData.ShopType, 1);
                    }
                    else if (trText.Contains("付款方式:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        // The sale payment radio is 分期付款 (instalments) when the FenQi flag is set
                        // in HouseExtType, and 一次付清 (paid in full) otherwise.
                        curPage.SelectRadioByNextText(inputNodes[0], (base.CurrentHouseData.HouseExtType & HouseExtType.FenQi) == HouseExtType.FenQi ? "分期付款" : "一次付清", 1);
                    }

                    else if (trText.Contains("商铺用途:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");

                        this.curPage.SelectedCheckboxByNextText(inputNodes[0], base.CurrentHouseData.ShopData.AimOperastion, false);
                    }
                    else if (trText.Contains("物业公司:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.PropCompany.ToString());
                    }
                    else if (trText.Contains("建筑面积:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.BuildArea.ToString());
                    }
                    else if (trText.Contains("用面积:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.UseArea.ToString());
                    }
                    else if (trText.Contains("建筑年代:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.HouseAge.ToString());
                    }
                    else if (trText.Contains("楼层:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.HouseFloor.ProFloor.ToString());
                        curPage.SetFieldValue(inputNodes[1], base.CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (trText.Contains("朝向:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.ShortHouseOri, 1);
                    }
                    else if (trText.Contains("租约:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.IsRent, 1);
                    }
                    else if (trText.Contains("装修程度:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectRadioByNextText(inputNodes[0], base.CurrentHouseData.ShortGanjiFitmentType, 1);
                    }


                    else if (trText.Contains("配套设施:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SelectedCheckboxByNextText(inputNodes[0], base.CurrentHouseData.RentData.HouseHave, false);
                    }
                    else if (trText.Contains("标题:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        // The title has full-width commas turned into ASCII commas and the 【】
                        // brackets removed. For example, 【急售】三房，近地铁 becomes 急售三房,近地铁.
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.Title.Replace("，", ",").Replace("【", "").Replace("】",""));
                    }
                    else if (trText.Contains("描述:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("textarea");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.Content);
                    }
                    else if (trText.Contains("联系人:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], base.DisplayName);
                    }
                    else if (trText.Contains("手机:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("input");
                        curPage.SetFieldValue(inputNodes[0], this.MobileNo);
                    }
                    else if (trText.Contains("周边配套:"))
                    {
                        List<HtmlElement> inputNodes = tr.GetElementsByTagName("textarea");
                        curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.RentData.HouseHaveString);
                    }
                }



                string postUrl = null;
                // needPublish N makes this first submit save a draft. The reply is expected to be
                // the image management page.
                curPage.SetValue("needPublish", "N");
                postUrl = curPage.Form.GetAttributeString("action", string.Empty);
                this.PostHelper.PostForm(GetContextUrl(base.CurUrl, postUrl), base.CurUrl, this.curPage, null, ref body);



                // The 房源图片管理 (listing image management) page means the draft was saved, and its
                // form is used for the image and publish step.
                if (body.Contains("房源图片管理"))
                {
                    curPage = HousePostWebPage.Create(body);
                    List<HouseImage> imageList = this.CurrentHouseData.AllImages;
                    // Only the first eight images are uploaded. For example, with eleven images,
                    // images 9 to 11 are dropped.
                    if (imageList.Count > 8)
                    {
                        imageList = imageList.GetRange(0, 8);
                    }
                    foreach (var image in imageList)
                    {
                        string picParamName = null;
                        // Estate images go up as type X and layout images as H. Indoor images and
                        // any other type go up as S.
                        switch (image.ImageType)
                        {
                            case HouseImageEnum.AreaImage:
                                picParamName = "X";
                                break;
                            case HouseImageEnum.LayOut:
                                picParamName = "H";                                
                                break;
                            case HouseImageEnum.Indoor:
                            default:
                                picParamName = "S";                                
                                break;
                        }
                        // The upload URL carries the sid from CurUrl and the type letter. Each
                        // upload's file name is added to the form as a field named after the type
                        // letter plus Files.
                        string fileUploadUrl = "http://www.todgo.com/house/saveFile.do?sid=" + HouseHelper.Instance.GetUrlParamByName(base.CurUrl, "sid")+"&fileType=" + picParamName;
                        string respBody =  base.UploadImage(image, new Dictionary<string, string>(), null, fileUploadUrl, this.CurUrl, "picFile_" + picParamName, "image/jpeg");
                        string fileName = null;
                        if(CrawlHelper.TrySubString(respBody,"\"fileName\":\"","\"" ,ref fileName))
                        {
                            // A repeated type adds another field with the same name, for example
                            // two SFiles fields for two indoor images.
                            curPage.AddField(new TextField(picParamName + "Files", fileName));
                        }
                    }


                    // The second submit sets needPublish to Y so the listing is published, posting
                    // to the action of the image page's form.
                    curPage.SetValue("needPublish", "Y");
                    postUrl = curPage.Form.GetAttributeString("action", string.Empty);
                    postUrl = GetContextUrl(base.CurUrl,postUrl);
                    this.PostHelper.PostForm(postUrl , this.CurUrl, this.curPage, null, ref body);


                    // Publishing counts as done when the reply offers 一键发上架 or the request ended
                    // on the publish manager page. The listing id is then read from that URL's
                    // houseid parameter.
                    if (body.Contains("一键发上架") || this.PostHelper.Url.IndexOf("http://www.todgo.com/house/publishManager.do?",StringComparison.InvariantCultureIgnoreCase) >-1)
                    {
                        string refId = HouseHelper.Instance.GetUrlParamByName(this.PostHelper.Url, "houseid");
                        this.ItemPostStop(HousePostStatus.Create(true, this.PostHelper.Url, refId));
                    }
                    else
                    {
                        string msg = GetErrorMsg(body, "PostTodgo 2;");
                        this.PostNext(msg);
                    }

                }
                else
                {
                    string msg = GetErrorMsg(body, "PostTodgo 1;");
                    this.PostNext(msg);
                }
            }
            else
            {
                string msg = GetErrorMsg(body, "PostTodgo;");
                this.PostNext(msg);
            }
        }

        /// <summary>
        /// Posts one listing on the default path. It downloads the entry form, finds the estate id,
        /// fills the fields, registers selling points, inserts the listing, then uploads images and
        /// saves it as ENABLED. The insert reply must carry the new id, because the later steps
        /// build their URLs from it.
        /// </summary>
        protected override void PostHouseData()
        {
            if (todgo)
            {
                this.PostTodgo();
                return;
            }            

            // The entry form is picked by the listing type: the sale URL for Sell, the rent URL
            // for anything else.
            base.CurUrl = base.CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
            string body = this.PostHelper.DownloadString(base.CurUrl, base.CurUrl);

            if (!string.IsNullOrEmpty(body))
            {
                // The 标题： label (full-width colon) marks a real entry form. An empty reply is
                // reported as a connection problem.
                if (body.Contains("标题："))
                {
                    // The page may arrive as a fragment with no form tag. Wrapping it gives
                    // HousePostWebPage one form to collect fields from.
                    if (body.IndexOf("<form", StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        body = "<form>" + body + "</form>";
                    }

                    curPage = HousePostWebPage.Create(body);
                    // When no area field is collected, every "form" in the text is renamed so that
                    // only the added wrapper counts as a form and all inputs fall inside it.
                    if (curPage.GetFieldByName("area") == null)
                    {
                        body = body.Replace("form", "faaaa");
                        body = "<form>" + body + "</form>";
                        curPage = HousePostWebPage.Create(body);
                    }

                    // GetAreaInfo searches by CurrentHouseData.AreaName. An id that is missing or
                    // equal to "0" means no estate matched, so the item is skipped.
                    GetAreaInfo();
                    if (string.IsNullOrEmpty(this.mAreaId) || this.mAreaId == "0")
                    {
                        base.PostNext(StringResource.AreaError);
                        return;
                    }
                    
                    
                    curPage.SetValue("estateId", this.mAreaId);
                    curPage.SetValue("gardenId", this.mAreaId);
                    curPage.SetValue("estateName", CurrentHouseData.AreaName);
                    curPage.SetValue("gardenName", CurrentHouseData.AreaName);
                    List<HtmlElement> inputNodes;


                    // A row's label is the text of its first th. Rows without th text use their
                    // whole text. Branches are first-match, so the 小区名称： check runs before the
                    // shorter labels.
                    foreach (HtmlElement tr in curPage.Form.GetElementsByTagName("tr"))
                    {
                        List<HtmlElement> thNodes = tr.GetElementsByTagName("th");
                        string trText = null;
                        if (thNodes.Count > 0)
                        {
                            trText = thNodes[0].Text;
                        }
                        if (string.IsNullOrEmpty(trText))
                        {
                            trText = tr.Text;
                        }

                        if (trText.Contains("小区名称："))
                        {
                            inputNodes = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputNodes[0], CurrentHouseData.AreaName);
                            curPage.SetFieldValue(inputNodes[1], mAreaId);
                        }
                        else if (trText.Contains("面积："))
                        {
                            inputNodes = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputNodes[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (trText.Contains("售价：")
                            || trText.Contains("租价："))
                        {
                            inputNodes = tr.GetElementsByTagName("input");
                            // The price is cast to int before it is sent, so 235.8 is sent as
                            // "235".
                            curPage.SetFieldValue(inputNodes[0], ((int)CurrentHouseData.Price).ToString());
                        }
                        else if (trText.Contains("户型：")
                            || trText.Contains("房型："))
                        {
                            inputNodes = tr.GetElementsByTagName("select");

                            HouseType hType = base.CurrentHouseData.HouseType;

                            // The room, hall and bath counts are set by field name, not through
                            // the select elements found in the row.
                            curPage.SetValue("bedRoom", hType.RoomCount.ToString());
                            curPage.SetValue("livingRoom", hType.OfficeCount.ToString());
                            curPage.SetValue("bathRoom", hType.ToiletCount.ToString());
                        }
                        else if (trText.Contains("房屋情况："))
                        {
                            inputNodes = tr.GetElementsByTagName("select");

                            curPage.SetSelectByText(inputNodes[0], CurrentHouseData.SubTypeName, 1);

                            string fitMent = base.CurrentHouseData.ShortGanjiFitmentType;
                            // The form offers no option for 简 or 中 fitment, so both map to 普.
                            // Other values are selected as they are.
                            switch (fitMent)
                            {                                                        
                                case "简":
                                case "中":
                                    fitMent = "普";
                                    break;                            
                            }

                            curPage.SetSelectByText(inputNodes[1], fitMent , 1);
                            curPage.SetSelectByText(inputNodes[2], base.CurrentHouseData.ShortHouseOri, 1);
                        }
                        else if (trText.Contains("楼层："))
                        {
                            inputNodes = tr.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(inputNodes[1], base.CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (trText.Contains("标题："))
                        {
                            inputNodes = tr.GetElementsByTagName("input");
                            // Removes the listed punctuation, brackets and plain spaces from the
                            // title. For example, 【急售】三房 近地铁！ becomes 急售三房近地铁.
                            Regex reg = new Regex(@"[\^\&\*\(\)_\+\?\>\<《〉》\:〉 、，。？！￥（）【】\{\}\[\]]");
                            curPage.SetFieldValue(inputNodes[0], reg.Replace(base.CurrentHouseData.Title, ""));
                        }
                        else if (trText.Contains("房源描述："))
                        {
                            inputNodes = tr.GetElementsByTagName("textarea");
                            curPage.SetFieldValue(inputNodes[0], base.CurrentHouseData.Content);
                        }
                    }

                    // bizType follows the listing type: SALE for Sell and RENT otherwise.
                    curPage.SetValue("bizType", base.CurrentHouseData.DataType == HouseDataType.Sell ? "SALE" : "RENT");
                    string sellingPoints = string.Empty;
                    // Each comma-separated Traffic entry is posted as a selling point, and the ids
                    // that come back are joined with commas. For example, "近地铁,学区" gives two posts
                    // and a value such as "11,12". Empty entries are skipped.
                    if (!string.IsNullOrEmpty(base.CurrentHouseData.Traffic))
                    {
                        string[] tArray = base.CurrentHouseData.Traffic.Split(new char[] { ',' });
                        string sellUrl = GetContextUrl(base.CurUrl, "/broker/room/sellingPoint/add");
                        foreach (string t in tArray)
                        {
                            HousePostWebPage page = new HousePostWebPage();
                            if (!string.IsNullOrEmpty(t))
                            {
                                string sBody = null;
                                
                                page.SetValue("description", t);                                
                                this.PostHelper.PostForm(sellUrl, base.CurUrl, page, null, ref sBody);

                                string pointId = null;

                                // The id is the text between "id": and the next }. A reply without
                                // it adds nothing to sellingPoints.
                                if (CrawlHelper.TrySubString(sBody, "\"id\":", "}", ref pointId))
                                {
                                    if (!string.IsNullOrEmpty(sellingPoints))
                                    {
                                        sellingPoints += "," + pointId;
                                    }
                                    else
                                    {
                                        sellingPoints = pointId;
                                    }
                                }
                            }
                        }
                    }

                    // These fields are sent as the literal text "undefined".
                    curPage.SetValue("number", "undefined");
                    curPage.SetValue("roomCommentId", "undefined");
                    curPage.SetValue("roomId", "undefined");
                    curPage.SetValue("RELEASE_FROM_HOUSING_LIB", "undefined");
                    curPage.SetValue("librarySource", "undefined");
                    curPage.SetValue("sellingPoints", sellingPoints);
                    
                    // The insert creates the listing without images. The id in its reply is used
                    // for the picture page and the final save.
                    string saveUrl = "/broker/roomcomment/insert";
                    saveUrl = GetContextUrl(this.CurUrl, saveUrl);
                    this.PostHelper.PostForm(saveUrl, this.CurUrl, this.curPage, null, ref body);

                    if (body.Contains("\"ret\":\"0\"")
                        || body.Contains("\"ret\":0"))
                    {
                        string refUrl = null;
                        string refId = null;
                        // The id is read first from right after an empty labledetails list.
                        // Otherwise it comes from the last "id": key: with ..."id":7731} the
                        // position moves past the five characters of "id": and reads up to },
                        // giving 7731.
                        if (!CrawlHelper.TrySubString(body, "labledetails\":[],\"id\":", "}", ref refId))
                        {
                            int webPos = body.LastIndexOf("\"id\":");                            
                            if (webPos > 0)
                            {
                                webPos += 5;
                                int endPos = body.IndexOf("}", webPos);
                                refId = body.Substring(webPos, endPos - webPos);
                            }
                        }

                        if (!string.IsNullOrEmpty(refId))
                        {
                            // The picture page is downloaded before the uploads start. After this,
                            // curPage is replaced by an empty page that holds only the picture
                            // fields and the status.
                            string url = GetContextUrl(this.CurUrl, "/broker/roomcomment/uploadPicture/" + refId);
                            body = this.PostHelper.DownloadString(url, this.CurUrl);

                            this.curPage = new HousePostWebPage();
                            List<HouseImage> imageList = this.CurrentHouseData.AllImages;

                            // uploadPath is declared outside the loop, so an image type not covered
                            // by the switch reuses the upload path of the previous image.
                            string uploadPath = null;

                            // Counts uploads per picture field so that each image of one kind gets
                            // the next index, starting at 0.
                            Dictionary<string, int> dicPicType = new Dictionary<string, int>();
                            foreach (var image in imageList)
                            {                                                                
                                string pictureField = string.Empty;
                                string typeString = string.Empty;                                
                                switch (image.ImageType)
                                {                                    
                                    case HouseImageEnum.Indoor:
                                        uploadPath = "/broker/fileupload/room?folder=/broker/roomcomment/upload&type=1&isSave=false&gardenId=&fileext=*.jpg;*.gif;&id=";
                                        pictureField = "indoorPictures";
                                        typeString = "LIVINGROOM";
                                        break;
                                    case HouseImageEnum.LayOut:
                                        uploadPath = "/broker/fileupload/layout?folder=/broker/roomcomment/upload&type=1&isSave=false&gardenId=" + mAreaId + "&fileext=*.jpg;*.gif;&id=" + mAreaId;
                                        pictureField = "layoutPictures";
                                        typeString = "LAYOUT";
                                        break;
                                    case HouseImageEnum.AreaImage:
                                        uploadPath = "/broker/fileupload/garden?folder=/broker/roomcomment/upload&type=1&isSave=false&gardenId=" + mAreaId + "&fileext=*.jpg;*.gif;&id=" + mAreaId;
                                        pictureField = "gardenPictures";
                                        typeString = "GARDEN";
                                        break;
                                }
                                // Each image is posted as multipart field Filedata with its local
                                // file name. Layout and estate uploads pass mAreaId as both
                                // gardenId and id.
                                url = GetContextUrl(base.CurUrl, uploadPath);
                                Dictionary<string, string> paramValueList = new Dictionary<string,string>();
                                paramValueList.Add("Filename" ,Path.GetFileName(image.LocalImage));
                                paramValueList.Add("Upload","Submit Query" );
                                string respBody = base.UploadImage(image, paramValueList,
                                        null,
                                        url, this.CurUrl, "Filedata", "application/octet-stream");
                                if (!string.IsNullOrEmpty(respBody))
                                {
                                    string respValue = null;
                                    if (CrawlHelper.TrySubString(respBody, "\"url\":\"", "\"", ref respValue))
                                    {
                                        int picIndex = 0;
                                        // The first image of a field gets index 0, because a
                                        // failed TryGetValue leaves picIndex at 0. The next image
                                        // of that field gets 1, and so on.
                                        if (dicPicType.TryGetValue(pictureField, out picIndex))
                                        {
                                            picIndex = picIndex + 1;
                                        }
                                        dicPicType[pictureField] = picIndex;
                                        TextField fieldNode = curPage.GetFieldByName(pictureField);
                                        // Each value is url&TYPE&0&index&PRIVATE, and values for
                                        // the same field are joined with |||. For example, two
                                        // indoor images give
                                        // u1&LIVINGROOM&0&0&PRIVATE|||u2&LIVINGROOM&0&1&PRIVATE.
                                        string pictureValue = respValue + "&" + typeString + "&" + 0 + "&" + picIndex + "&PRIVATE";
                                        if (fieldNode == null || string.IsNullOrEmpty(fieldNode.FieldValue))
                                        {
                                            curPage.SetValue(pictureField, pictureValue);
                                        }
                                        else
                                        {
                                            fieldNode.FieldValue = fieldNode.FieldValue + "|||" + pictureValue;
                                        }
                                    }
                                }
                            }

                            // status ENABLED is sent with the picture fields in the final save for
                            // this id.
                            curPage.SetValue("status", "ENABLED");

                            // The public listing URL is /sale/id or /rent/id, resolved against
                            // CurUrl, and is reported together with the id on success.
                            string urlParam = base.CurrentHouseData.DataType == HouseDataType.Sell ? "sale" : "rent";
                            saveUrl = GetContextUrl(this.CurUrl, "/broker/roomcomment/save/" + refId);
                            this.PostHelper.PostForm(saveUrl, this.CurUrl, this.curPage, null, ref body);

                            if (body.Contains("\"ret\":\"0\"")
                                || body.Contains("\"ret\":0"))
                            {
                                refUrl = GetContextUrl(this.CurUrl, "/" + urlParam + "/" + refId);
                                this.ItemPostStop(HousePostStatus.Create(true, refUrl, refId));
                            }
                            else
                            {
                                string msg = GetErrorMsg(body, "PostHouseData 4:");
                                this.PostNext(msg);
                            }
                        }
                        else
                        {
                            string msg = GetErrorMsg(body, "PostHouseData 3:");
                            this.PostNext(msg);
                        }
                    }
                    else
                    {
                        string msg = GetErrorMsg(body, "PostHouseData 2:");
                        this.PostNext(msg);
                    }
                }
                else
                {
                    string msg = GetErrorMsg(body, "PostHouseData 1:");
                    this.PostNext(msg);
                }
            }
            else
            {
                // The form download came back empty, so the item moves on with a message to check
                // the network connection and that the service is running.
                this.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }        
    }
}
