/*
 * Drives a broker account on a real-estate listing website: it logs in, fills the site's sale or
 * rent entry form from the current house data, uploads up to eight images, submits, and reports
 * the listing's page and unit id, and it can also delete a posted listing. Login runs LoginProc,
 * then optionally a captcha typed by the user that returns through InputImageCodeCallback, then
 * SubmitLogin, which ends in LoginCallback. Posting runs PostHouseData, GetAreaName, WriteForm,
 * then alternating UploadFile calls until the image queue is empty, ending in ItemPostStop or
 * PostNext. All of these share curPage, the form being filled, so they must run in this order on
 * one instance. The district and hot-area tables are read once from the first entry page and
 * reused for later listings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Openlab.Utils;
using Openlab.Utils.Html;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.IO;
using System.Net;

namespace HouseClient
{
    /// <summary>
    /// 焦点
    /// </summary>
    public class PostFocus : HousePostBase
    {
        /// <summary>
        /// Root of the broker backend; only DeleteHouseData builds request URLs from it.
        /// </summary>
        const string baseUrl="http://vip.esf.focus.cn/";
        /// <summary>
        /// 删除房源
        /// </summary>
        protected override void DeleteHouseData()
        {
            // Sends four GET requests, one for each sort value, against the current listing's
            // reference id. The responses are not inspected, and success is reported once all four
            // have returned.
            string refId = base.CurDataRefId;
            // act serves both as the do= value and as the prefix of the id parameter. For a rent
            // listing the query carries do=rent and rent_id=<refId>.
            string act = base.CurrentHouseData.DataType == HouseDataType.Rent ? "rent" : "sale";

            // Each pass appends the sort name and the same name set to 2. For "img" the query ends
            // with &sort=img&img=2.
            foreach (string item in new string[] { "status", "rec", "img", "xj" })
            {
                base.PostHelper.DownloadString(baseUrl + "manager.php?do=" + act + "&action=del&" + act + "_id=" + refId + "&sort=" + item + "&" + item + "=2");
            }
            base.ItemPostStop(new HousePostStatus(true, string.Empty));
        }

        private string loginUrl = "http://vip.esf.focus.cn/login.php?type=1";
        private string postSellUrl = "http://vip.esf.focus.cn/entry.php?do=sale&action=add";
        private string postRentUrl = "http://vip.esf.focus.cn/entry.php?do=rent&action=add";
        /// <summary>
        /// Shop page URLs for sale and rent listings. SubmitLogin sets both from the shop link
        /// found after a successful login.
        /// </summary>
        private string dianpuSellUrl = null;
        private string dianpuRentUrl = null;
        /// <summary>
        /// The form currently being filled. LoginProc replaces it with the login form,
        /// PostHouseData with the entry form, and WriteForm with the image page, so each step works
        /// on the page loaded by the step before it.
        /// </summary>
        private HousePostWebPage curPage = null;
        private string Tag = "PostFocus";
        /// <summary>
        /// Raw HTML of the entry page, kept so the district scripts can be parsed out of it.
        /// </summary>
        private string curHtml = null;
        /// <summary>
        /// District id to district name, decoded from the entry page script. It is filled only
        /// while empty, so it is built once per instance.
        /// </summary>
        private Dictionary<string, string> dictDistrict = new Dictionary<string, string>();
        /// <summary>
        /// District id to a table of hot-area id to hot-area name. GetAreaName looks it up by the
        /// district id found in dictDistrict.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> dictArea = new Dictionary<string, Dictionary<string, string>>();
        private Regex _postedUrl = new Regex(@"/\w{1,}/\d{1,}\.html");
        /// <summary>
        /// Images still waiting to be uploaded for the current listing. UploadFile dequeues one per
        /// call and submits the form once the queue is empty.
        /// </summary>
        private Queue<HouseImage> _imageList = null;

        /// <summary>
        /// Community name searched for by GetAreaName, copied from CurrentHouseData.AreaName on
        /// each post.
        /// </summary>
        private string areaName = null;
        /// <summary>
        /// Id of the community picked from the suggestion list. GetAreaName clears it at the start
        /// of every lookup.
        /// </summary>
        private string houseId = null;
        /// <summary>
        /// 初始化
        /// </summary>
        public PostFocus()
            : base(Encoding.GetEncoding("gb2312"))
        {

        }

        /// <summary>
        /// Loads the sale or rent entry form and checks that it really came back. It builds the
        /// district tables if needed and then hands off to GetAreaName, which goes on to fill and
        /// submit the form.
        /// </summary>
        protected override void PostHouseData()
        {
            // Blocks the calling thread for eight seconds before every listing.
            Thread.Sleep(8000);
            string url = CurrentHouseData.DataType == HouseDataType.Rent ? postRentUrl : postSellUrl;
            // The entry URL is used both as the target and as the referer.
            string html = base.PostHelper.DownloadString(url, url);
            // CurUrl is read later by WriteForm as the referer when it loads the image page.
            base.CurUrl = url;
            if (!string.IsNullOrEmpty(html))
            {
                // The title label only appears on the real add form, so an error page or an
                // unverified-account page falls to the else branch.
                if (html.Contains("房源标题："))
                {
                    curPage= HousePostWebPage.Create(html);
                    areaName = this.CurrentHouseData.AreaName;
                    curHtml = html;
                    // Later posts skip this block and reuse the tables built by the first
                    // successful entry page.
                    if (dictDistrict.Count == 0)
                    {
                        string district = null;
                        string area = null;

                        // Takes the text between the script assignment and the next semicolon,
                        // which is a JSON object literal. The hot-area variable is read the same
                        // way.
                        CrawlHelper.TrySubString(curHtml, "var district =", ";", ref district);
                        CrawlHelper.TrySubString(curHtml, "var hot_area =", ";", ref area);

                        var districts = base.JSON.JsonDecode(district) as Hashtable;
                        var hotAreas = base.JSON.JsonDecode(area) as Hashtable;

                        foreach (var k in districts.Keys)
                        {
                            string key=k.ToString();
                            dictDistrict[key] = districts[key].ToString();
                        }
                        // Each hot-area entry maps a district key to a nested table of area id to
                        // name. That table is copied into its own dictionary under dictArea[key].
                        foreach (System.Collections.DictionaryEntry k in hotAreas)
                        {
                            string key = k.Key.ToString();
                            dictArea[key] = new Dictionary<string, string>();

                            Hashtable h = k.Value as Hashtable;
                            foreach (DictionaryEntry d in h)
                            {
                                dictArea[key][d.Key.ToString()] = d.Value.ToString();
                            }
                        }
                    }

                    // true makes the first lookup send its request as UTF-8. GetAreaName retries
                    // with false, using the page's default encoding, when the first lookup finds
                    // nothing.
                    GetAreaName(true);
                }
                else
                {
                    LogManager.Error(Tag + ".PostHouseData:" + html);
                    string msg=null;
                    // The unverified marker gets a message asking the user to log in and verify
                    // their details. Any other unexpected page gets the generic form error.
                    if (html.Contains("未认证"))
                    {
                        msg = "请登录焦点房产网认证用户信息";
                    }
                    else
                    {
                        msg = StringResource.FormError;
                    }
                    // PostNext ends this listing with the message.
                    base.PostNext(msg);
                }
            }
            else
            {
                // An empty response is treated as a network or service failure.
                PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// 输入验证码
        /// </summary>
        /// <param name="imageCode">验证码</param>
        /// <param name="callback">成功回调,false是失败</param>
        public override void InputImageCodeCallback(string imageCode, Action<bool,string> callback)
        {
            // Stores the UI callback before submitting. SubmitLogin calls it with false when the
            // site's notice mentions the captcha, so the user can retry. It calls it with true on
            // the other outcomes it reports, and clears it after either call.
            InputImageCodeCallbackHandler = callback;
            this.SubmitLogin(imageCode);
        }

        public override Image ReGetImageCode()
        {
            // The captcha page is requested once before the image is fetched. A random number is
            // appended so each image request has a distinct URL. _ran comes from the base class.
            var url = "http://vip.esf.focus.cn/checkcode.php";

            base.PostHelper.DownloadString(url, url);
            return base.PostHelper.GetImage(url + "?code=" + _ran.Next(), url, null);
        }

        /// <summary>
        /// 异步获取验证码
        /// </summary>
        public override void ReGetImageCode(Action<Image> callback)
        {
            // Runs synchronously: the callback is invoked on the caller's thread before this
            // method returns.
            callback(this.ReGetImageCode());
        }

        /// <summary>
        /// Loads the login page and takes the form at index 1. It fills in the account name and
        /// password, then either asks the user for a captcha or submits at once.
        /// </summary>
        protected override void LoginProc()
        {
            var html = base.PostHelper.DownloadString(loginUrl, loginUrl);
            if (!string.IsNullOrEmpty(html))
            {
                if (html.Contains("帐号"))
                {
                    string frm = HousePostWebPage.GetFormHtmlByIndex(html, 1);
                    curPage = HousePostWebPage.Create(frm);
                    // Fields are found by their visible labels. A div with class form_item has its
                    // spaces and non-breaking spaces removed, then its label picks which
                    // credential goes into its first input.
                    foreach (HtmlElement div in curPage.Form.GetElementsByTagName("div"))
                    {
                        if (CrawlHelper.ContainsString(div.CssClass, "form_item"))
                        {
                            string txt = div.Text.Replace(" ", "").Replace("\u00A0", "");
                            if (txt.Contains("帐号"))
                            {
                                var inputs = div.GetElementsByTagName("input");
                                curPage.SetFieldValue(inputs[0], this.CurrentSiteUser.UserName);
                            }
                            else if (txt.Contains("密码"))
                            {
                                var inputs = div.GetElementsByTagName("input");
                                curPage.SetFieldValue(inputs[0], CurrentSiteUser.Password);
                            }
                        }
                    }
                    // Sets the credentials again by field name, so they are present even when no
                    // labelled div matched.
                    curPage.SetValue("ent_accname", CurrentSiteUser.UserName);
                    curPage.SetValue("passwd", CurrentSiteUser.Password);

                    var field = curPage.GetFieldByName("yanzheng");

                    if (field != null)
                    {
                        // Login continues asynchronously: the user's answer comes back through
                        // InputImageCodeCallback, which calls SubmitLogin with the code.
                        UserInputImageCode(new InputImageCodeArgs(this, this.ReGetImageCode(), "请输入登录验证码"));
                    }
                    else
                    {
                        SubmitLogin(string.Empty);
                    }
                }
                else
                {
                    LogManager.Error(Tag + ".LoginProc:" + html);
                    // A page without the account label is reported the same way as an empty
                    // response.
                    this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开" );
                }
            }
            else
            {
                LogManager.Error(Tag + ".LoginProc:" + html);
                this.LoginCallback(false, "请确认网络连接是否正确，并且检查服务是否打开");
            }
        }
        

        /// <summary>
        /// 提交登陆
        /// </summary>
        private void SubmitLogin(string imgCode)
        {
            // An empty code means the form had no captcha field, so that field is left untouched.
            if (!string.IsNullOrEmpty(imgCode))
            {
                curPage.SetValue("yanzheng", imgCode);
            }

            string html = null;
            // The form action is resolved against the login URL. With no action, the form posts
            // back to the login URL itself.
            string url = curPage.Form.GetAttributeString("action", string.Empty);
            if (string.IsNullOrEmpty(url))
            {
                url = loginUrl;
            }
            else
            {
                url = GetContextUrl(loginUrl, url);
            }
            base.PostHelper.PostForm(url, loginUrl, curPage, null, out html);
            if (!string.IsNullOrEmpty(html))
            {
                string msg = null;
                // Login errors come back as a script that sets the notice element's innerHTML. The
                // quoted text becomes msg.
                CrawlHelper.TrySubString(html, "notice').innerHTML='", "'", ref msg);
                if (string.IsNullOrEmpty(msg))
                {
                    // With no notice, a script redirect (.href="...") means the login was
                    // accepted. Its target is the page loaded next.
                    CrawlHelper.TrySubString(html, ".href=\"", "\"", ref msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        // The captcha was accepted, so the UI is released before the redirect is
                        // followed.
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        // The redirect target is resolved relative to the URL that was posted to,
                        // and it is fetched with the login URL as referer.
                        string tempUrl = GetContextUrl(url, msg);
                        html = base.PostHelper.DownloadString(tempUrl, loginUrl);
                        if (!string.IsNullOrEmpty(html))
                        {
                            var doc = HtmlDocument.Create(html);
                            // The first anchor whose text contains the shop label supplies the
                            // shop URL.
                            foreach (HtmlElement a in doc.GetElementsByTagName("a"))
                            {
                                string text = a.Text;
                                if (!string.IsNullOrEmpty(text))
                                {
                                    if (text.Contains("我的店铺"))
                                    {
                                        dianpuSellUrl = a.GetAttributeString("href", string.Empty);

                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(dianpuSellUrl))
                            {
                                // Builds the rent and sale shop URLs by replacing the
                                // second-to-last path segment. For ".../a/seg/7", end is the slash
                                // before "7" and start is the slash before "seg". That gives
                                // ".../a/zufang/7" and ".../a/ershou/7".
                                int end = dianpuSellUrl.LastIndexOf('/', dianpuSellUrl.Length - 1);
                                if (end > -1)
                                {
                                    int start = dianpuSellUrl.LastIndexOf('/', end - 1);
                                    if (start > -1)
                                    {
                                        dianpuRentUrl = dianpuSellUrl.Substring(0, start + 1) + "zufang" + dianpuSellUrl.Substring(end);

                                        dianpuSellUrl = dianpuSellUrl.Substring(0, start + 1) + "ershou" + dianpuSellUrl.Substring(end);
                                    }
                                }
                            }

                            // When IsCheckMobileNo is on, login fails unless the phone number in
                            // the account profile passes CheckMobileNo.
                            if (IsCheckMobileNo)
                            {
                                if (this.CheckMobile() == false)
                                {
                                    this.LoginCallback(false, string.Format(StringResource.CheckMobileInfo, WebSite.SiteName));
                                    return;
                                }
                            }
                            // Sets a fixed city cookie for the site's domain and every path before
                            // reporting success.
                            base.PostHelper.SetCookie(new System.Net.Cookie("esf_city_name", "bj.esf.focus.cn", "/", ".esf.focus.cn"));
                            this.LoginCallback(true, null);
                        }
                        else
                        {
                            // An empty redirect page reports no login result here; control passes
                            // to DoNext.
                            base.DoNext();
                        }
                    }
                    else
                    {
                        // A response with neither a notice nor a redirect is logged and passed to
                        // DoNext.
                        LogManager.Error(Tag + ".LoginProc:" + html);
                        this.DoNext();
                    }
                }
                else
                {
                    // A captcha complaint only goes back to the pending handler. LoginCallback is
                    // not called, so the user can enter a new code and SubmitLogin runs again on
                    // the same curPage.
                    if (msg.Contains("验证码") && InputImageCodeCallbackHandler != null)
                    {
                        InputImageCodeCallbackHandler(false, msg);
                        InputImageCodeCallbackHandler = null;
                    }
                    else
                    {
                        // Any other notice releases the handler and fails the login with the
                        // site's own message.
                        if (InputImageCodeCallbackHandler != null)
                        {
                            InputImageCodeCallbackHandler(true, string.Empty);
                            InputImageCodeCallbackHandler = null;
                        }
                        this.LoginCallback(false, msg);
                    }
                }
            }
            else
            {
                if (InputImageCodeCallbackHandler != null)
                {
                    InputImageCodeCallbackHandler(true, string.Empty);
                    InputImageCodeCallbackHandler = null;
                }

                // An empty response to the login post is reported as a wrong account or password.
                this.LoginCallback(false, "账号或者密码不正确");
            }
            
        }

        /// <summary>
        /// 写入表单
        /// </summary>
        private void WriteForm()
        {
            // Only divs whose class is exactly houseInfo are read. Each div's label text picks one
            // branch of the else-if chain, so the first label that matches wins. After the loop
            // the method sets the description, submits the form, and decides from the response
            // whether to start the image upload.
            foreach (HtmlElement div in curPage.Form.GetElementsByTagName("div"))
            {
                if (CrawlHelper.EqualsString(div.CssClass, "houseInfo"))
                {
                    // Removes ordinary, non-breaking and ideographic spaces, so a label padded
                    // with wide spaces still matches the label literals below.
                    string text=div.Text.Replace(" ","").Replace("\u00A0", "").Replace("\u3000","");
                    if (!string.IsNullOrEmpty(text))
                    {
                        // A div holding both the title and the area labels is skipped. The inline
                        // note marks it as carrying no data.
                        if (text.Contains("房源标题：")&&text.Contains("选择区域："))
                        {
                            continue;//没有数据
                        }
                        else if (text.Contains("房源标题："))
                        {
                            // The title is filtered and cut to 30 characters by
                            // HouseHelper.SubString.
                            curPage.SetValue("title", HouseHelper.SubString(CrawlHelper.Filter1(CurrentHouseData.Title) , 30));
                        }
                        else if (text.Contains("产权性质："))
                        {
                            // Custom dropdowns are spans with class item-drop rather than select
                            // elements. The one whose HTML contains the personal-property option
                            // is the property-nature list. Its chosen value is also copied into
                            // input_y_str_PAYINFO0.
                            foreach (var item in div.GetElementsByTagName("span"))
                            {
                                if (CrawlHelper.ContainsString(item.CssClass, "item-drop"))
                                {
                                    if (item.HTML.Contains("个人产权"))
                                    {
                                        string ret = SelectDropDown(item, CurrentHouseData.Privilege, "property_nature", 0);
                                        curPage.SetValue("input_y_str_PAYINFO0", ret);
                                    }
                                }
                            }
                        }
                        else if (text.Contains("物业类型："))
                        {
                            // The page may use real selects or custom dropdowns. With selects, the
                            // first takes SubTypeName and the second takes JZWX. The count checks
                            // stop it from indexing selects that are absent.
                            var selects = div.GetElementsByTagName("select");
                            if (selects.Count > 0)
                            {
                                curPage.SetSelectByText(selects[0], CurrentHouseData.SubTypeName, 1);
                                if (selects.Count > 1)
                                {
                                    curPage.SetSelectByText(selects[1], CurrentHouseData.JZWX, 1);
                                }
                            }
                            else
                            {
                                foreach (var item in div.GetElementsByTagName("span"))
                                {
                                    if (CrawlHelper.ContainsString(item.CssClass, "item-drop"))
                                    {
                                        // Each custom dropdown is recognised by an option text it
                                        // contains, not by its position.
                                        if (item.HTML.Contains("普通住宅"))
                                        {
                                            string ret = SelectDropDown(item, CurrentHouseData.SubTypeName, "property_type", 0);
                                            curPage.SetValue("input_PropertySubType", ret);
                                        }
                                        else if (item.HTML.Contains("建筑类型"))
                                        {
                                            SelectDropDown(item, CurrentHouseData.JZWX, "build_type", 0);
                                        }
                                    }
                                }
                            }
                        }
                        else if (text.Contains("户型朝向："))
                        {
                            var selects = div.GetElementsByTagName("select");
                            if (selects.Count > 0)
                            {
                                // Room, hall and toilet counts are matched against option values,
                                // and HouseOri goes into a fourth select when one exists.
                                curPage.SetSelectByValue(selects[0], CurrentHouseData.HouseType.RoomCount.ToString(), 1);
                                if (selects.Count > 1)
                                {
                                    curPage.SetSelectByValue(selects[1], CurrentHouseData.HouseType.OfficeCount.ToString(), 1);
                                    if (selects.Count > 2)
                                    {
                                        curPage.SetSelectByValue(selects[2], CurrentHouseData.HouseType.ToiletCount.ToString(), 1);
                                        if (selects.Count > 3)
                                        {
                                            curPage.SetSelectByValue(selects[3],  CurrentHouseData.HouseOri, 1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                HouseType ht = this.CurrentHouseData.HouseType;
                                foreach (var item in div.GetElementsByTagName("span"))
                                {
                                    if (CrawlHelper.ContainsString(item.CssClass, "item-drop"))
                                    {
                                        // Counts are passed as text, so RoomCount 2 is looked up
                                        // as "2" among the anchor texts: first as an exact match,
                                        // then as a substring.
                                        if (item.HTML.Contains("居室"))
                                        {
                                             SelectDropDown(item, ht.RoomCount.ToString(), "bedroom", 0);
                                        }
                                        else if (item.HTML.Contains("无厅"))
                                        {
                                            SelectDropDown(item,ht.OfficeCount.ToString(), "living_room", 0);
                                        }
                                        else if (item.HTML.Contains("无卫"))
                                        {
                                            SelectDropDown(item, ht.ToiletCount.ToString(), "bathroom", 0);
                                        }
                                        else if (item.HTML.Contains("东西"))
                                        {
                                            SelectDropDown(item, CurrentHouseData.HouseOri, "exposure", 0);
                                        }
                                    }
                                }
                            }
                        }
                        else if (text.Contains("建筑面积："))
                        {
                            // Requires the div to contain at least one input; BuildArea goes into
                            // the first.
                            var inputs = div.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.BuildArea.ToString());
                        }
                        else if (text.Contains("租金：") || text.Contains("售价："))
                        {
                            // Price goes into the first input. When there is more than one select,
                            // the second takes the payment terms, matched by the upper-case
                            // payment string.
                            var inputs = div.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.Price.ToString());
                            var selects = div.GetElementsByTagName("select");
                            if (selects.Count > 1)
                            {
                                curPage.SetSelectByText(selects[1], CurrentHouseData.RentData.Payment.ToUpperString(), 0);
                            }
                            else
                            {
                                foreach (var item in div.GetElementsByTagName("span"))
                                {
                                    if (CrawlHelper.ContainsString(item.CssClass, "item-drop"))
                                    {
                                        // The price-unit dropdown is left with the value the page
                                        // served.
                                        if (item.HTML.Contains("元/月"))
                                        {
                                        }
                                        else if (item.HTML.Contains("押一付三"))
                                        {
                                            SelectDropDown(item, CurrentHouseData.RentData.Payment.ToUpperString(), "rent_price_type", 0);
                                        }
                                    }
                                }
                            }
                        }
                        else if (text.Contains("楼层："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            // ProFloor goes into the first input and FloorNum into the second, so
                            // this div must contain at least two inputs.
                            curPage.SetFieldValue(inputs[0], this.CurrentHouseData.HouseFloor.ProFloor.ToString());
                            curPage.SetFieldValue(inputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                        }
                        else if (text.Contains("装修：") || text.Contains("装修程度："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            // SelectRadioByNextText picks the radio whose following text matches
                            // ShortFitmentType, starting from the div's first input.
                            curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.ShortFitmentType, 1);
                        }
                        else if (text.Contains("房屋配置：") || text.Contains("基本设施：") || text.Contains("配套设施："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            // Checkbox matching starts from the div's second input.
                            curPage.SelectedCheckboxByNextText(inputs[1], CurrentHouseData.RentData.HouseHave);
                        }
                        else if (text.Contains("出租方式："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            curPage.SelectRadioByNextText(inputs[0], CurrentHouseData.RentData.RentTypeString, 0);
                        }
                        else if (text.Contains("内部编号："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            curPage.SetFieldValue(inputs[0], CurrentHouseData.UserDefineCode);
                        }
                        else if (text.Contains("认证编码："))
                        {
                            var inputs = div.GetElementsByTagName("input");
                            // The code is written only when it is longer than three characters. A
                            // shorter or empty code leaves the field as served.
                            if (!string.IsNullOrEmpty(CurrentHouseData.HouseCode) && CurrentHouseData.HouseCode.Length > 3)
                            {
                                curPage.SetFieldValue(inputs[0], CurrentHouseData.HouseCode);
                            }
                        }
                    }
                }
            }

            // The description field's name depends on the listing type, and the form must contain
            // that field.
            string cname = CurrentHouseData.DataType == HouseDataType.Sale ? "sale_description" : "rent_description";
            var textarea = curPage.GetFieldByName(cname);
            textarea.FieldValue = CurrentHouseData.Content;
            curPage.SetValue("isUploadImage", "1");

            string url = CurrentHouseData.DataType == HouseDataType.Rent ? postRentUrl : postSellUrl;
            string html = null;
            // The form action is resolved against the sale or rent entry URL that matches the
            // listing type.
            string action = curPage.Form.GetAttributeString("action", string.Empty);
            if (!string.IsNullOrEmpty(action))
            {
                url = GetContextUrl(url, action);
            }
            // A second eight-second pause before the form is submitted.
            Thread.Sleep(8000);
            base.PostHelper.PostForm(url, url, curPage, null, out html);
            if (!string.IsNullOrEmpty(html))
            {
                string msg = null;
                // A script alert in the response means the site rejected the form, and its text
                // ends the listing through PostNext.
                CrawlHelper.TrySubString(html, "alert(\"", "\"", ref msg);
                if (string.IsNullOrEmpty(msg))
                {
                    string retUrl = null;
                    // Otherwise, the first href in the response is the next step. A target
                    // containing "image" leads to the image page; any other target is treated as a
                    // failure.
                    CrawlHelper.TrySubString(html, "href=\"", "\"", ref retUrl);
                    if (!string.IsNullOrEmpty(retUrl))
                    {
                        if (retUrl.Contains("image"))
                        {
                            // Waits ten seconds, then loads the image page with the entry URL
                            // recorded in CurUrl as referer.
                            Thread.Sleep(1000 * 10);
                            url = GetContextUrl(url, retUrl);
                            html = base.PostHelper.DownloadString(url, this.CurUrl);
                            // Any alert text overwrites retUrl, so the duplicate branch below can
                            // add it to its message.
                            CrawlHelper.TrySubString(html, "alert(\"", "\"", ref retUrl);
                            if (html == null)
                            {
                                this.DoNext();
                            }
                            else if (!html.StartsWith("<script"))//有可能重复了
                            {
                                curPage= HousePostWebPage.Create(html);
                                var images = CurrentHouseData.AllImages;
                                // Only the first eight images are uploaded; for example, twelve
                                // images become the first eight.
                                if (images.Count > 8)
                                {
                                    images = images.GetRange(0, 8);
                                }
                                // The image queue must be in place before UploadFile starts
                                // draining it.
                                _imageList = HouseHelper.Instance.ListToQueue(images);
                                UploadFile();
                            }
                            else
                            {
                                base.PostNext("房源重复发布或" + retUrl);
                            }
                        }
                        else
                        {
                            // The failure reason is read from the failureMessage parameter of the
                            // last URL the helper loaded. If there is none, a default duplicate
                            // message is used.
                            string failureMessage = HouseHelper.Instance.GetUrlParamByName(base.PostHelper.Url, "failureMessage");
                            if (string.IsNullOrEmpty(failureMessage))
                            {
                                failureMessage = "2:不是很给力，房源重复~~~";
                            }
                            base.PostNext(failureMessage);
                            
                        }
                    }
                    else
                    {
                        // A response with neither an alert nor a link is logged and handed to
                        // DoNext.
                        LogManager.Error(Tag + ".SubmitForm." + html);
                        this.DoNext();
                    }
                }
                else
                {
                    PostNext(msg);
                }
            }
            else
            {
                this.DoNext();
            }
        }

        /// <summary>
        /// 检查手机是一致
        /// </summary>
        /// <returns></returns>
        private bool CheckMobile()
        {
            // Reads the profile page and checks the value of the broker_tel input with
            // CheckMobileNo. If that element is missing, the check passes.
            string html = base.PostHelper.DownloadString("http://vip.esf.focus.cn/manager.php?do=managedata&action=changedata_indie");
            var doc = HtmlDocument.Create(html);
            var ele = doc.GetElementById("broker_tel");
            if (ele!=null)
            {
                string mobile = ele.GetAttributeString("value", string.Empty);
                return CheckMobileNo(mobile);
            }

            return true;
        }

        /// <summary>
        /// Picks an option in a custom dropdown: first an anchor whose text equals text, then one
        /// whose text contains it, then the anchor at defIndex. The anchor's src attribute is
        /// written into field name and returned. With options "1","2","3", text "2" matches
        /// exactly, while text "5" matches nothing, so defIndex 0 gives the first option's src.
        /// </summary>
        private string SelectDropDown(HtmlElement div, string text, string name, int defIndex)
        {
            var lst = div.GetElementsByTagName("a");
            string src = null;
            foreach (var item in lst)
            {
                if (item.Text == text)
                {
                    src = item.GetAttributeString("src", string.Empty);
                    break;
                }
            }
            if (string.IsNullOrEmpty(src))
            {
                foreach (var item in lst)
                {
                    if (CrawlHelper.ContainsString(item.Text, text))
                    {
                        src = item.GetAttributeString("src", string.Empty);
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(src))
            {
                if (defIndex == -1)
                {
                    // defIndex -1 stands for the last anchor in the list.
                    defIndex = lst.Count - 1;
                }
                src = lst[defIndex].GetAttributeString("src", string.Empty);
            }
            curPage.SetValue(name, src);
            return src;
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        private void UploadFile()
        {
            // Works together with UploadFile(img): each image upload calls back here, so the queue
            // drains one image per call. The final form is submitted only after the last image.
            if (_imageList.Count > 0)
            {
                UploadFile(_imageList.Dequeue());
            }
            else
            {
                // Runs when no images are left. It clears strImage and submits the image form to
                // the form's action, resolved against the entry URL for the listing type.
                curPage.SetValue("strImage", string.Empty);
                string url = CurrentHouseData.DataType == HouseDataType.Rent ? postRentUrl : postSellUrl;
                string html = null;
                string action = curPage.Form.GetAttributeString("action", string.Empty);
                if (!string.IsNullOrEmpty(action))
                {
                    url = GetContextUrl(url, action);
                }
                base.PostHelper.PostForm(url, url, curPage, null, out html);
                string unitUrl = null;
                if (!string.IsNullOrEmpty(html))
                {
                    string retUrl = null;
                    // The response's first href leads to the result page, which is downloaded
                    // next.
                    CrawlHelper.TrySubString(html, "href=\"", "\"", ref retUrl);
                    retUrl = GetContextUrl(url, retUrl);
                    html = base.PostHelper.DownloadString(retUrl);
                    string msg = null;
                    CrawlHelper.TrySubString(html, "alert(\"", "\"", ref msg);
                    // Only a short page (under 200 characters) carrying an alert counts as a
                    // rejection.
                    if (!string.IsNullOrEmpty(msg) && html.Length < 200)
                    {
                        base.PostNext(msg);
                        return;
                    }
                    // A failureMessage parameter on the final URL is URL-decoded and reported as
                    // the failure.
                    msg = HouseHelper.Instance.GetUrlParamByName(base.PostHelper.Url, "failureMessage");
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg = HttpUtility.UrlDecode(msg);
                        base.PostNext(msg);
                        return;
                    }
                    if (!string.IsNullOrEmpty(msg) && html.Length < 200)
                    {
                        base.PostNext(msg);
                        return;
                    }

                    var doc = HtmlDocument.Create(html);
                    foreach (var ele in doc.GetElementsByTagName("a"))
                    {
                        if (!string.IsNullOrEmpty(ele.Text))
                        {
                            // The first link whose text contains the view label is the listing. If
                            // it points to an entry.php page, that page is loaded and its first
                            // preview.php link is used instead.
                            if (ele.Text.Contains("查看"))
                            {
                                unitUrl = ele.GetAttributeString("href",string.Empty);
                                // The link is resolved against the sale entry URL for both sale
                                // and rent listings.
                                unitUrl = GetContextUrl(postSellUrl, unitUrl);
                                if (unitUrl.Contains("entry.php"))
                                {
                                    html = base.PostHelper.DownloadString(unitUrl, postSellUrl);
                                    if (!string.IsNullOrEmpty(html))
                                    {
                                         doc = HtmlDocument.Create(html);
                                         foreach (var prw in doc.GetElementsByTagName("a"))
                                         {
                                             if (prw.GetAttributeString("href", string.Empty).Contains("preview.php"))
                                             {
                                                 unitUrl = prw.GetAttributeString("href", string.Empty);
                                                 break;
                                             }
                                         }
                                    }
                                }
                                
                                break;
                            }
                            
                        }
                    }
                }
                // Reports success with the listing URL and its unit_id parameter. It is also
                // reached when the submit response was empty, in which case unitUrl is still null.
                base.ItemPostStop(HousePostStatus.Create(true, unitUrl, HouseHelper.Instance.GetUrlParamByName(unitUrl,"unit_id")));
            }
        }

        private void UploadFile(HouseImage img)
        {
            // Pauses five seconds before each image.
            Thread.Sleep(1000 * 5);
            string imageType=null;
            string imagePostName = null;
            // The image type picks the field prefix: HouseDoor uses shinei, HouseType uses huxing,
            // and every other type uses waiguan.
            if (img.ImageType == HouseImageEnum.HouseDoor)
            {
                imagePostName = "shinei[img][]";
                imageType = "shinei";
            }
            else if (img.ImageType == HouseImageEnum.HouseType)
            {
                imagePostName = "huxing[img][]";
                imageType = "huxing";
            }
            else
            {
                imagePostName = "waiguan[img][]";
                imageType="waiguan";
            }

            // brokerNo is read from the image page's form, so that page must have been loaded into
            // curPage first.
            string brokerNo = this.curPage.GetFieldByName("brokerNo").FieldValue;
            string url = "http://v2.imgup.focus.cn/upload_demo.php";
            var ht = new Dictionary<string, string>();
            ht["Filename"] = Path.GetFileName(img.LocalImage);
            ht["product"] = "esf";
            ht["p_login_name"] = base.CurrentSiteUser.UserName;
            ht["watertype"] = "1";
            ht["city"] = this.CityId;
            ht["Upload"] = "Submit Query";
            ht["ct"] = "text/html";
            ht["brokerNo"] = brokerNo;
            var headers = new Dictionary<string, string>();

            // Posts the file as the Filedata part, along with the fields above, to the image host,
            // using the sale entry URL as referer.
            string ret = this.UploadImage(img, ht, headers, url, postSellUrl, "Filedata", "application/octet-stream");
            if (!string.IsNullOrEmpty(ret))
            {
                string s = null;
                // Some responses wrap the JSON inside a msg object. For
                // {msg:{"id":5,"ext":"jpg"}}, the text between "{msg:" and "}}" is
                // {"id":5,"ext":"jpg". Adding "}" restores the inner object.
                if (ret.Contains("{msg:"))
                {
                    if (CrawlHelper.TrySubString(ret, "{msg:", "}}", ref s))
                    {
                        s += "}";
                    }
                }
                else
                {
                    s = ret;
                }
                var jsonHt=JSON.JsonDecode(s) as Hashtable;
                if (jsonHt != null)
                {
                    // The first image that uploads becomes the logo as "id.ext". dataImage
                    // collects "id," entries, so ids 5 then 9 give "5,9,".
                    TextField field = curPage.GetFieldByName("logo");
                    if (field == null || string.IsNullOrEmpty(field.FieldValue))
                    {
                        curPage.SetValue("logo", jsonHt["id"].ToString()+"."+jsonHt["ext"].ToString());
                    }
                    field = curPage.GetFieldByName("dataImage");
                    if (field == null || string.IsNullOrEmpty(field.FieldValue))
                    {
                        curPage.SetValue("dataImage", jsonHt["id"].ToString() + ",");
                    }
                    else
                    {
                        field.FieldValue = field.FieldValue + jsonHt["id"].ToString()+",";
                    }

                    // Each image adds its own array fields under its type prefix: the stored name,
                    // the upload URL and the image title.
                    curPage.AddField(new TextField(imagePostName, jsonHt["id"].ToString() + "." + jsonHt["ext"].ToString()));
                    curPage.AddField(new TextField(imageType+"[img_url][]", jsonHt["upload_url"].ToString()));
                    curPage.AddField(new TextField(imageType + "[img_desc][]", img.Title));
                }
                else
                {
                    // An undecodable reply is logged, and that image is skipped without stopping
                    // the queue.
                    LogManager.Error(Tag + ".UploadError:" + ret);
                }
            }
            // Goes on to the next image, or to the final submit when the queue is empty.
            UploadFile();
        }

        public override bool CheckLogin()
        {
            var html = base.PostHelper.DownloadString("http://vip.esf.focus.cn/entry.php?do=sale");
            if (!string.IsNullOrEmpty(html))
            {
                if (html.Contains("出售管理"))
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the community for the listing and fills the location fields, then calls WriteForm.
        /// It first uses the site's suggestion service and then falls back to the name-check
        /// service. When both fail and isEncode is true, it runs once more with isEncode false.
        /// When both fail on that second run, the listing ends with StringResource.AreaError.
        /// </summary>
        private void GetAreaName(bool isEncode)
        {
            this.houseId = null;
            string url = "http://vip.esf.focus.cn/ajax/get_suggest_house.php";

            HousePostWebPage queryPage = new HousePostWebPage();
            
            queryPage.SetValue("q_word", this.areaName);
            
            string html = null;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["x-requested-with"] = "XMLHttpRequest";
            // The helper's encoding is switched to UTF-8 only for this request and restored right
            // after it.
            var savedEncoding = base.PostHelper.HtmEncoding;
            if (isEncode)
            {
                base.PostHelper.HtmEncoding = Encoding.UTF8;
            }
            base.PostHelper.PostForm(url, postSellUrl, queryPage, headers, out html);
            if (isEncode)
            {
                base.PostHelper.HtmEncoding = savedEncoding;
            }
            // The length check also rules out an empty JSON array "[]".
            if (!string.IsNullOrEmpty(html) && html.Length > 2)
            {
                var ret = base.JSON.JsonDecode(html);
                string nameKey = "house_name";
                string idKey = "house_id" ;


                string houseName = null;
                string hotId=null;
                string districtId=null;
                if (ret is ArrayList)
                {
                    var ary=ret as ArrayList;
                    foreach (var item in ary)
                    {
                        //返回的值是key/value
                        var ht = (Hashtable)item;
                        var itemName = ht[nameKey] != null ? ht[nameKey].ToString().ToLower() : null;
                        // An exact match wins. A suggestion ending in StringResource.AreaName also
                        // matches when the name minus its last two characters equals areaName.
                        if (itemName!=null&&(itemName == areaName || (itemName.EndsWith(StringResource.AreaName) && itemName.Substring(0, itemName.Length - 2) == areaName)))
                        {
                            this.houseId = ht[idKey].ToString();


                            houseName = ht[nameKey].ToString();
                            hotId = ht["hot_area_id"].ToString();
                            districtId = ht["district_id"].ToString();
                            break;
                            
                        }
                    }
                    // If nothing matched exactly, the first suggestion whose name contains
                    // areaName, or is contained in it, is taken. This comparison ignores case.
                    if (string.IsNullOrEmpty(this.houseId))
                    {
                        foreach (var item in ary)
                        {
                            //返回的值是key/value
                            var ht = (Hashtable)item;
                            if (ht[nameKey].ToString().IndexOf(areaName, StringComparison.InvariantCultureIgnoreCase) > -1 || areaName.IndexOf(ht[nameKey].ToString(), StringComparison.InvariantCultureIgnoreCase) > -1)
                            {
                                this.houseId = ht[idKey].ToString();

                                houseName = ht[nameKey].ToString();
                                hotId = ht["hot_area_id"].ToString();
                                districtId = ht["district_id"].ToString();
                                break;
                            }
                        }
                    }
                }
                // A match fills the community id, name, district and hot area. build_year is
                // filled only for sale listings.
                if (!string.IsNullOrEmpty(houseName))
                {
                    curPage.SetValue("dict_house_id", this.houseId);
                    curPage.SetValue("house_name", houseName);
                    if (this.CurrentHouseData.DataType == HouseDataType.Sale)
                    {
                        curPage.SetValue("build_year", CurrentHouseData.HouseAge.ToString());
                    }

                    curPage.SetValue("district_id", districtId);
                    curPage.SetValue("hot_area_id", hotId);
                    WriteForm();
                }
                else
                {
                    url = "http://vip.esf.focus.cn/ajax/ajax_check_housename.php";
                    queryPage = new HousePostWebPage();
                    queryPage.SetValue("name", "house_name");
                    queryPage.SetValue("param", CurrentHouseData.AreaName);

                    savedEncoding = base.PostHelper.HtmEncoding;
                    if (isEncode)
                    {
                        base.PostHelper.HtmEncoding = Encoding.UTF8;
                    }
                    base.PostHelper.PostForm(url, postSellUrl, queryPage, headers, out html);
                    if (isEncode)
                    {
                        base.PostHelper.HtmEncoding = savedEncoding;
                    }
                    // A response containing "y_" counts as success. Substring(2) drops its first
                    // two characters, so "y_123" gives "123", which is used as build_year for sale
                    // listings.
                    if (html != null && html.Contains("y_"))//成功
                    {
                        var areaId = html.Substring(2).Trim();
                        districtId = null;
                        hotId = null;
                        // The district is the first whose name contains Wymc. The hot area within
                        // it is the first whose name contains CommName.
                        foreach (var item in dictDistrict)
                        {
                            if (CrawlHelper.ContainsString(item.Value, CurrentHouseData.Wymc))
                            {
                                districtId = item.Key;

                                // The district id must exist as a key in dictArea.
                                foreach (var item2 in dictArea[districtId])
                                {
                                    if (CrawlHelper.ContainsString(item2.Value, CurrentHouseData.CommName))
                                    {
                                        hotId = item2.Key;
                                        break;
                                    }
                                }
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(districtId) && !string.IsNullOrEmpty(hotId))
                        {
                            curPage.SetValue("district_id", districtId);
                            curPage.SetValue("hot_area_id", hotId);
                            if (this.CurrentHouseData.DataType == HouseDataType.Sale)
                            {
                                curPage.SetValue("build_year", areaId);
                            }
                            curPage.SetValue("house_name", CurrentHouseData.AreaName);
                            WriteForm();
                        }
                        else
                        {
                            // The message names whichever of the two could not be found: the
                            // district first, otherwise the hot area.
                            if (string.IsNullOrEmpty(districtId))
                            {
                                base.PostNext("区域[" + CurrentHouseData.Wymc + "]" + "不存在");
                            }
                            else
                            {
                                base.PostNext("地段[" + CurrentHouseData.CommName + "]" + "不存在");
                            }
                        }
                    }
                    else
                    {
                        // The first attempt, sent as UTF-8, found nothing, so the whole lookup is
                        // repeated with the page's default encoding.
                        if (isEncode)
                        {
                            GetAreaName(false);
                        }
                        else
                        {
                            PostNext(StringResource.AreaError);
                        }
                    }
                }
            }
            else
            {
                if (isEncode)
                {
                    GetAreaName(false);
                }
                else
                {
                    PostNext(StringResource.AreaError);
                }
            }
        }
    }
}
