/*
 * Automates a broker account on the listing site: login, publishing residential, shop and office
 * listings for sale or rent with their images, and deletion. It works by requesting pages, filling
 * their forms and searching the replies for known phrases. Login stores the publish and manage
 * URLs it discovers in fields that later steps read. Residential listings run PostHouseData, then
 * PostSellNavedCallback to resolve a community id, then either WriteForm with a queued image loop
 * (sale-style form) or WriteRentForm with a one-pass upload (rent form). Shop and office listings
 * go through PostShopAndOfficeHouseData instead, and fields such as housePage, houseDoc and
 * curAreaName carry state between steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Openlab.Utils.Html;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using Openlab.Utils;
using System.Threading;
using System.Web;
using System.Net;

namespace HouseClient
{
    /// <summary>
    /// Results leave this class through base members rather than return values: LoginCallback for
    /// login, and PostNext, ItemPostStop or DoNext for posting and deleting. A caller continues
    /// from whichever of those the chosen path invokes.
    /// </summary>
    public class PostAnjuke : HousePostBase
    {
        // 上传图片网站
        string uploadUrl = null;

        // 每种图片类型上传的数量
        Dictionary<string, int> dictImageCount = new Dictionary<string, int>();

        // 商写的添加小区地址
        string addAreaUrl = "http://my.anjuke.com/jinpu/property/add/";

        /// <summary>
        /// The four entry pages below are chosen in PostShopAndOfficeHouseData. The sub-type
        /// (office or shop) and the deal type (sale or rent) pick one of them, and the page doubles
        /// as the referer and the base for resolving the form action. Their query value is sent
        /// exactly as written.
        /// </summary>
        string officeSell = "http://my.anjuke.com/jinpu/officev3/sale?t=1378016031";

        string officeRent = "http://my.anjuke.com/jinpu/officev3/rent?t=1378016031";

        string shopRent = "http://my.anjuke.com/jinpu/shopv3/rent?t=1378016031";

        string shopSell = "http://my.anjuke.com/jinpu/shopv3/sale?t=1378016031";

        /// <summary>
        /// Extra request headers for the shop and office JSON endpoints. PostShopAndOfficeHouseData
        /// fills in the XMLHttpRequest and JSON Accept entries before GetArea and AddArea send this
        /// dictionary, and the entries then stay set on the field for later calls.
        /// </summary>
        Dictionary<string, string> heads = new Dictionary<string, string>();

        /// <summary>
        /// areaId and areaName hold the building or property that GetArea matched. In the shop and
        /// office form they are written into the inputs whose names end in _id and _name. areaName
        /// may differ from the listing's own AreaName when only a partial match was found.
        /// </summary>
        string areaId = null;

        string areaName = null;

        string district_id = null;

        string block_id = null;

        public PostAnjuke()
            : base(Encoding.UTF8)
        {
        }

        /// <summary>
        /// The login work sits in InnerLogin so that PostHouseData can run it again directly after
        /// swapping LoginCallback when a session expires mid-posting.
        /// </summary>
        protected override void LoginProc()
        {
            InnerLogin();
        }

        /// <summary>
        /// The login page also serves as the referer for every login request, and as the base that
        /// UploadImageCallback uses to resolve relative openUrl targets from the no-promotion
        /// block.
        /// </summary>
        string loginUrl = "http://my.anjuke.com/login/";

        // 出售发布地址
        string postSellUrl1 = "http://my.anjuke.com/user/broker/property/sale/step{0}";

        // 出租发布地址
        string postRentUrl1 = "http://my.anjuke.com/user/broker/property/rent/step{0}";

        string nickname = null;

        string copyright = null;

        string brokerid = null;

        /// <summary>
        /// Matches a listing page link: a subdomain, the /prop/ path, a word segment and a numeric
        /// id. UploadImageCallback takes the first anchor href that matches it as the published
        /// listing URL.
        /// </summary>
        private Regex _regSellPostUrl = new Regex(@"http://\w*\.anjuke\.com/prop/\w{1,}/\d{1,}");
        private Regex _regErrUrl = new Regex(@"^http://\w{1,}\.anjuke\.com/$");

        /// <summary>
        /// manageRent and manageSell are the manage pages found at login. manageSell also serves as
        /// the base for resolving links in LoginGetPostUrl(string), so it must hold an absolute URL
        /// before that call.
        /// </summary>
        string manageRent = null;
        string manageSell = null;

        string mainPage = null;
        /// <summary>
        /// sellUrl and rentUrl are the first-step publish pages. InnerLogin discovers them from
        /// links or falls back to fixed pages, and CheckLogin and PostHouseData request them
        /// directly.
        /// </summary>
        string sellUrl = null;
        string rentUrl = null;
        /// <summary>
        /// Counts re-logins triggered from PostHouseData, and nothing in this class resets it.
        /// After 14 re-logins, the next login prompt ends the listing with a contact-support
        /// message instead of logging in again.
        /// </summary>
        int loginCount = 0;
        string cityId = null;

        /// <summary>
        /// Performs the whole login in one synchronous pass. It primes the city home page, submits
        /// the login form, gathers cookies from the verification links, rejects non-broker
        /// accounts, optionally checks the mobile number, and then discovers the sale and rent
        /// publish and manage URLs. Each branch ends in LoginCallback or DoNext; success reports
        /// LoginCallback(true, empty).
        /// </summary>
        private void InnerLogin()
        {
            // CityId from the base becomes the city subdomain. The reply is not read, so only side
            // effects of the request, such as cookies from the response, remain.
            mainPage = "http://" + base.CityId + ".anjuke.com/";
            base.PostHelper.DownloadString(mainPage);

            string body = base.PostHelper.DownloadString(loginUrl, loginUrl);
            HtmlDocument doc = HtmlDocument.Create(body);
            List<HtmlElement> elements = doc.GetElementsByTagName("form");
            // Only the first form on the login page is used. A login page with no form goes to the
            // error branch at the end of this method.
            if (elements.Count > 0)
            {
                HousePostWebPage loginPage = new HousePostWebPage(elements[0]);
                // The form must contain both a username and a password input, because indexing [0]
                // has no fallback. frombroker is also set to 1 in the same form before posting.
                TextField tfUserName = loginPage.GetFieldsByName("username")[0];
                TextField tfPassword = loginPage.GetFieldsByName("password")[0];
                loginPage.SetValue("frombroker", "1");
                tfUserName.FieldValue = base.CurrentSiteUser.UserName;
                tfPassword.FieldValue = base.CurrentSiteUser.Password;
                // An empty action attribute means the form posts to its own page, so the login URL
                // is used in its place.
                string posturl = loginPage.Form.GetAttributeString("action", string.Empty);
                if (string.IsNullOrEmpty(posturl))
                {
                    posturl = loginUrl;
                }

                string postbody = null;
                // PostForm returns the reply through the ref argument. An empty reply goes to
                // DoNext. A reply without the login-success phrase is reported as a wrong username
                // or password.
                base.PostHelper.PostForm(posturl, loginUrl, loginPage, null, ref postbody);

                if (!string.IsNullOrEmpty(postbody))
                {
                    if (postbody.Contains("登录成功"))
                    {
                        string domain = ".anjuke.com";
                        // VerifyAnjuke requests the absolute image sources and meta-refresh
                        // targets on the success page, copying their cookies to the site-wide
                        // domain. It must run before the checklogin request, which depends on that
                        // session.
                        VerifyAnjuke(postbody, loginUrl, base.PostHelper, domain);

                        // The checklogin address is resolved against the current URL, with a
                        // random number from _ran appended. Its JSON reply is reused below for
                        // both the usertype test and the righturl table.
                        body = base.PostHelper.DownloadString(GetContextUrl(base.PostHelper.Url, "/ajax/checklogin/?r=" + _ran.Next()), base.PostHelper.Url);
                        if (!string.IsNullOrEmpty(body))
                        {
                            // The raw text is searched for usertype "1"; such an account is
                            // treated as a non-broker, and login fails with a registration hint.
                            if (body.Contains("\"usertype\":\"1\""))
                            {
                                LoginCallback(false, "您当前不是经纪人，请到 http://member.anjuke.com/broker/reg/ 注册");
                                return;
                            }
                        }
                        // IsCheckMobileNo comes from the base. When it is set, CheckMobile reads
                        // the number shown on the broker info page and passes it to the base
                        // check; false fails the login with a formatted message.
                        if (IsCheckMobileNo)
                        {
                            if (!this.CheckMobile())
                            {
                                LoginCallback(false, string.Format(StringResource.CheckMobileInfo, base.WebSite.SiteName));
                                return;
                            }
                        }

                        // When the checklogin JSON has a righturl table with a myanjuke entry,
                        // that entry becomes the first choice for the sale manage page.
                        Hashtable jsonTable = JSON.JsonDecode(body) as Hashtable;
                        if (jsonTable != null)
                        {
                            jsonTable = jsonTable["righturl"] as Hashtable;
                            if (jsonTable != null && jsonTable.ContainsKey("myanjuke"))
                            {
                                manageSell = jsonTable["myanjuke"].ToString();
                            }
                        }

                        // The broker home page is requested, and GetLoginCookie then reads the
                        // Set-Cookie header of this latest response. The two calls must stay
                        // adjacent, because GetLoginCookie only sees the most recent response.
                        body = base.PostHelper.DownloadString("http://my.anjuke.com/user/broker/brokerhome", loginUrl);

                        GetLoginCookie(domain, base.PostHelper);

                        // Fallback chain for manageSell: the JSON value, then the target after
                        // 0;URL= in the login reply (up to the next double quote), then a fixed
                        // sale homepage.
                        if (string.IsNullOrEmpty(manageSell))
                        {
                            if (!CrawlHelper.TrySubString(postbody, "0;URL=", "\"", ref manageSell))
                            {
                                manageSell = "http://my.anjuke.com/user/broker/sale/homepage";
                            }
                        }

                        body = base.PostHelper.DownloadString(manageSell);
                        // This phrase marks an identity-verification page. Login fails until the
                        // broker completes that verification on the site.
                        if (body.Contains("请验证您的身份"))
                        {
                            LoginCallback(false, "请登录安居客，验证您的身份并通过审核");
                        }
                        else
                        {
                            // Scans the manage page links and sets sellUrl, rentUrl, manageRent
                            // and manageSell by their link text, resolving each href against
                            // manageSell.
                            LoginGetPostUrl(body);

                            // When no sale publish link was found, fixed sale and rent manage
                            // pages are loaded and their publish-listing link is taken. CurUrl is
                            // set before each lookup because that overload resolves hrefs against
                            // CurUrl.
                            if (string.IsNullOrEmpty(sellUrl))
                            {
                                manageSell = "http://my.anjuke.com/user/broker/sale/homepage";
                                body = base.PostHelper.DownloadString(manageSell);
                                base.CurUrl = manageSell;
                                LoginGetPostUrl(body, "发布房源", ref sellUrl);

                                manageRent = "http://my.anjuke.com/zufang/broker/propmanage/";
                                body = base.PostHelper.DownloadString(manageRent);
                                base.CurUrl = manageRent;
                                LoginGetPostUrl(body, "发布房源", ref rentUrl);
                            }

                            // Older manage URL pattern; {0} takes rent or sale. It is used only
                            // when no rent manage page is known after the steps above, and then
                            // the sale manage URL is replaced too.
                            string url1 = "http://my.anjuke.com/member/brokerpropmanage/W0QQactZ{0}";

                            if (string.IsNullOrEmpty(manageRent))
                            {
                                if (string.IsNullOrEmpty(manageRent))
                                {
                                    manageRent = string.Format(url1, "rent");
                                }

                                manageSell = string.Format(url1, "sale");
                            }

                            // These fixed fallbacks leave sellUrl and rentUrl non-empty from here
                            // on, which CheckLogin and PostHouseData rely on.
                            if (string.IsNullOrEmpty(sellUrl))
                            {
                                sellUrl = "http://my.anjuke.com/user/broker/ppc/sale/step1";
                            }

                            if (string.IsNullOrEmpty(rentUrl))
                            {
                                rentUrl = "http://my.anjuke.com/zufang/broker/publish/";
                            }

                            // The sale publish page is opened once to detect a page asking the
                            // broker to switch products. In that case login fails with a hint to
                            // switch on the site.
                            body = base.PostHelper.DownloadString(sellUrl, sellUrl);
                            if (body.Contains("立即切换"))
                            {
                                LoginCallback(false, "需要您登录安居客切换到好盘直通车");
                                return;
                            }

                            if (string.IsNullOrEmpty(sellUrl))
                            {
                                body = base.PostHelper.DownloadString("http://my.anjuke.com/user/broker/checked/");
                                doc = HtmlDocument.Create(body);

                                foreach (HtmlElement a in doc.GetElementsByTagName("a"))
                                {
                                    if (a.Text == "发布出售")
                                    {
                                        postSellUrl1 = GetContextUrl(url1, a.GetAttributeString("href", string.Empty));
                                        sellUrl = postSellUrl1;
                                        continue;
                                    }
                                    else if (a.Text == "管理出售")
                                    {
                                        manageSell = GetContextUrl(url1, a.GetAttributeString("href", string.Empty));
                                        continue;
                                    }
                                    else if (a.Text == "发布出租")
                                    {
                                        postRentUrl1 = GetContextUrl(url1, a.GetAttributeString("href", string.Empty));
                                        rentUrl = postRentUrl1;
                                        continue;
                                    }
                                    else if (a.Text == "管理出租")
                                    {
                                        manageRent = GetContextUrl(url1, a.GetAttributeString("href", string.Empty));
                                        continue;
                                    }
                                }

                            }

                            // Reached once every check above has passed and the URL fields hold
                            // either discovered or fixed values.
                            LoginCallback(true, string.Empty);
                        }
                    }
                    else
                    {
                        LoginCallback(false, "用户名或密码不正确");
                        return;
                    }
                }
                else
                {
                    base.DoNext();
                }
            }
            else
            {
                // The form-less login page is logged. If it contains an <h1>, that heading text
                // becomes the login error; otherwise control passes to DoNext.
                LogManager.Error(Tag + ".LoginProc:" + body);
                string err = null;
                //<h1>安居客ajax频率限制异常，请稍后重试。</h1>
                if (CrawlHelper.TrySubString(body, "<h1>", "</h1>", ref err))
                {
                    LoginCallback(false, err);
                }
                else
                {
                    base.DoNext();
                }
            }
        }

        /// <summary>
        /// Sets url from the first anchor whose text equals text exactly, resolved against
        /// base.CurUrl. When no anchor matches, url keeps the value it had, so later fixed
        /// fallbacks in InnerLogin can still apply.
        /// </summary>
        private void LoginGetPostUrl(string body, string text, ref string url)
        {
            HtmlDocument doc = HtmlDocument.Create(body);
            foreach (HtmlElement a in doc.GetElementsByTagName("a"))
            {
                if (a.Text == text)
                {
                    url = GetContextUrl(base.CurUrl, a.GetAttributeString("href", string.Empty));
                    break;
                }
            }
        }
        /// <summary>
        /// Unlike the overload above, this one scans every anchor without stopping, so the last
        /// matching link for each role wins. Hrefs are resolved against manageSell, and because a
        /// sale-manage link reassigns manageSell mid-scan, links after it resolve against the new
        /// value.
        /// </summary>
        private void LoginGetPostUrl(string body)
        {
            HtmlDocument doc = HtmlDocument.Create(body);

            string text;
            foreach (HtmlElement a in doc.GetElementsByTagName("a"))
            {
                // Trimmed text is compared exactly for the short labels and by substring for the
                // longer publish and manage labels.
                text = a.Text.Trim();
                if (text == "发布新房源" || text.Contains("发布出售"))
                {
                    sellUrl = GetContextUrl(manageSell, a.GetAttributeString("href", string.Empty));
                }
                else if (text == "发布租房" || text.Contains("发布出租"))
                {
                    rentUrl = GetContextUrl(manageSell, a.GetAttributeString("href", string.Empty));
                }
                else if (text == "房源库" || text.Contains("管理出租"))
                {
                    manageRent = GetContextUrl(manageSell, a.GetAttributeString("href", string.Empty));
                }
                else if (text.Contains("管理出售"))
                {
                    manageSell = GetContextUrl(manageSell, a.GetAttributeString("href", string.Empty));
                }
            }
        }

        /// <summary>
        /// Copies cookies from the latest response onto the given domain. Cookies with no domain,
        /// or one containing the domain, are rewritten to it. A cookie new to the www host is added
        /// with path /, while an existing one of the same name only has its value updated. Because
        /// only BrowseModel.Response is read, the call must directly follow the request that set
        /// the cookies.
        /// </summary>
        protected static void GetLoginCookie(string domain, HousePostData PostHelper)
        {
            Cookie ckFind;
            foreach (Cookie c in PostHelper.GetCookiesFromResponseHead(PostHelper.BrowseModel.Response.Headers["Set-Cookie"], PostHelper.BrowseModel.Response.ResponseUri.Host))
            {
                if (string.IsNullOrEmpty(c.Domain) || c.Domain.Contains(domain))
                {
                    c.Domain = domain;
                    ckFind = PostHelper.FindCookie("http://www" + domain, c.Name);

                    if (ckFind == null)
                    {
                        PostHelper.SetCookie(new Cookie(c.Name, c.Value, "/", domain));
                    }
                    else
                    {
                        ckFind.Value = c.Value;
                    }
                }
            }
        }

        public static string VerifyAnjuke(string postBody, string loginUrl, HousePostData PostHelper, string domain)
        {
            HtmlDocument doc = HtmlDocument.Create(postBody);

            string src;
            foreach (HtmlElement img in doc.GetElementsByTagName("img"))
            {
                src = img.GetAttributeString("src", string.Empty);
                if (!string.IsNullOrEmpty(src))
                {
                    if (src.IndexOf("http://") > -1)
                    {
                        try
                        {
                            AutoLocation(src, loginUrl, PostHelper);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            List<HtmlElement> metas = doc.GetElementsByTagName("meta");

            if (metas.Count > 0)
            {
                foreach (HtmlElement meta in metas)
                {
                    if (meta.GetAttributeString("http-equiv", string.Empty) == "refresh")
                    {
                        string content = meta.GetAttributeString("content", string.Empty);
                        // The target starts just after the four characters of URL=; for example,
                        // content 0;URL=/home yields /home. The match is case-sensitive, so a
                        // lowercase url= is not followed.
                        int index = content.IndexOf("URL=");
                        if (index > -1)
                        {
                            content = content.Substring(index + 4);
                            AutoLocation(content, loginUrl, PostHelper);
                        }
                    }
                }
            }
            return postBody;
        }

        /// <summary>
        /// Follows up to two redirects by hand. With automatic redirects off, src is requested and
        /// its cookies copied. If PostHelper.Url then differs from src, that target is requested
        /// the same way, and if the URL changes again, the newest one is requested with redirects
        /// on. Redirect is set back to true before each comparison, so later requests follow
        /// redirects automatically.
        /// </summary>
        private static void AutoLocation(string src, string loginUrl, HousePostData PostHelper)
        {
            PostHelper.BrowseModel.Redirect = false;
            PostHelper.DownloadString(src, loginUrl);
            GetLoginCookie(".anjuke.com", PostHelper);

            PostHelper.BrowseModel.Redirect = true;
            if (PostHelper.Url != src)
            {
                GetLoginCookie(".anjuke.com", PostHelper);
                PostHelper.BrowseModel.Redirect = false;

                string url = PostHelper.Url;
                PostHelper.DownloadString(PostHelper.Url, loginUrl);

                GetLoginCookie(".anjuke.com", PostHelper);
                PostHelper.BrowseModel.Redirect = true;
                if (PostHelper.Url != url)
                {
                    PostHelper.DownloadString(PostHelper.Url, loginUrl);
                }
            }
        }

        /// <summary>
        /// Treats the session as logged in only when the sale publish page contains the
        /// fill-in-listing phrase. An empty reply or any other page returns false. It needs sellUrl
        /// from a completed login.
        /// </summary>
        public override bool CheckLogin()
        {
            string body = base.PostHelper.DownloadString(sellUrl);
            if (!string.IsNullOrEmpty(body) && body.Contains("填写房源信息"))
            {
                return true;
            }
            return false;
        }

        private string firstPostUrl
        {
            get
            {
                if (string.IsNullOrEmpty(sellUrl) || string.IsNullOrEmpty(rentUrl))
                {
                    return GetPostUrl("1");
                }
                else
                {
                    return CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;
                }
            }
        }

        private string GetPostUrl(string step)
        {
            return string.Format((CurrentHouseData.DataType == HouseDataType.Sell ? postSellUrl1 : postRentUrl1), step);
        }

        /// <summary>
        /// Quota phrases checked in PostHouseData; the matching phrase itself is passed to PostNext
        /// as the error text.
        /// </summary>
        string errMsg1 = "您本期发布的新房源已达上限";
        string errMsg2 = "房源库已满";

        /// <summary>
        /// secondUrl is the image-step page reached after WriteForm posts the details, and
        /// UploadImageCallback posts the final form back to it.
        /// </summary>
        string secondUrl = null;
        /// <summary>
        /// firstUrl is the final URL of the first-step page after redirects; WriteForm posts the
        /// filled details form to it.
        /// </summary>
        string firstUrl = null;
        /// <summary>
        /// curBody holds the raw first-step page. The rent branch of PostSellNavedCallback scrapes
        /// the autocomplete settings from it, and WriteRentForm hands it to UploadImage(string) for
        /// the upload URL.
        /// </summary>
        string curBody = null;
        /// <summary>
        /// houseDoc is the parsed form fragment of the current step; GetDropdownList searches it
        /// after rentDoc.
        /// </summary>
        HtmlDocument houseDoc = null;
        /// <summary>
        /// curDoc is the whole rent first-step page. UploadImage(string) reads the session id from
        /// it, and GetDropdownList falls back to it last.
        /// </summary>
        HtmlDocument curDoc = null;
        /// <summary>
        /// housePage is the one form instance that the Write and Upload steps fill, add fields to
        /// and finally post. Each listing replaces it.
        /// </summary>
        HousePostWebPage housePage = null;
        string Tag = "PostAnjuke";
        /// <summary>
        /// strCommunityId is the community id found for the sale-style form. An empty value or "0"
        /// counts as not found, and AddAreaTag and AddTag send it with each tag request.
        /// </summary>
        string strCommunityId = string.Empty;
        /// <summary>
        /// fullDoc is the whole image-step page kept by WriteForm, so the parameterless UploadImage
        /// can find the upload script outside the form.
        /// </summary>
        HtmlDocument fullDoc = null;
        /// <summary>
        /// rentDoc is the block list fetched for the rent form. GetDropdownList searches it first,
        /// and PostHouseData clears it for every listing.
        /// </summary>
        HtmlDocument rentDoc = null;
        /// <summary>
        /// curAreaName is the community name being searched. It may be shortened or replaced with
        /// the site's own spelling, and that adjusted name is what gets written into the form.
        /// </summary>
        string curAreaName = null;

        /// <summary>
        /// Handles one listing. It waits, resets the per-listing state, and sends shop and office
        /// sub-types to their own path. Otherwise it opens the sale or rent first-step page and
        /// sorts the reply into a full listing quota, a usable form, a login prompt (handled by
        /// re-login) or an error page, reporting through PostNext, DoNext or the next step.
        /// </summary>
        protected override void PostHouseData()
        {
            // A fixed 10-second pause before every listing, blocking the calling thread.
            Thread.Sleep(10000);
            rentDoc = null;

            // Every sub-type whose enum value is above Tradeland takes the shop and office path,
            // so the enum's numeric order decides the routing.
            if (CurrentHouseData.SubType > HouseDataSubType.Tradeland)
            {
                PostShopAndOfficeHouseData();
                return;
            }

            // The community id and per-type image counters are cleared so that values from the
            // previous listing cannot reach this form.
            strCommunityId = null;
            dictImageCount = new Dictionary<string, int>();

            string url = CurrentHouseData.DataType == HouseDataType.Sell ? sellUrl : rentUrl;

            // CurUrl is set to the page itself, so the request sends its own URL as referer.
            base.CurUrl = url;
            string body = base.PostHelper.DownloadString(url, base.CurUrl);
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("房源库已满"))
                {
                    base.PostNext("您的房源已满，请删除部分再发布");
                }
                else
                {
                    // Any of these phrases shows that a broker publishing page was served.
                    // Anything else is treated below as a login prompt or an error page.
                    if (body.Contains("管理出售") || body.Contains("发布出售") || body.Contains("基本信息"))
                    {
                        if (!string.IsNullOrEmpty(body))
                        {
                            // Quota checks in order: errMsg1, errMsg2, then generic limit phrases.
                            // The exceeded-limit wording counts only when the community-name label
                            // is absent, so a form page that happens to show that word is not
                            // taken as a quota notice.
                            if (body.IndexOf(errMsg1) > -1)
                            {
                                base.PostNext(errMsg1);
                            }
                            else if (body.IndexOf(errMsg2) > -1)
                            {
                                base.PostNext(errMsg2);
                            }
                            else if (body.IndexOf("已达到上限") > -1
                        || body.Contains("房源数已满")
                        || body.Contains("请删除部分")
                        || body.Contains("已达上限")
                        || (body.Contains("超过限制") && !body.Contains("小区名称：")))
                            {
                                base.PostNext("房源发布量已达到上限，请删除部分旧房源，以便发布新房源。"); // 发布失败
                            }
                            else
                            {
                                if (body.Contains("填写房源信息") || body.Contains("基本信息"))
                                {
                                    // The final URL after redirects becomes firstUrl, where
                                    // WriteForm will post.
                                    firstUrl = base.PostHelper.Url;
                                    // Cuts out the first form by searching for lowercase <form
                                    // (which must occur past index 0), then for uppercase <FORM.
                                    // Adding 7, the length of </form>, keeps the closing tag: a
                                    // form opening at 100 and closing at 900 gives Substring(100,
                                    // 807).
                                    int index = body.IndexOf("<form");
                                    int endIndex = 0;
                                    if (index > 0)
                                    {
                                        endIndex = body.IndexOf("</form>", index);
                                    }
                                    else
                                    {
                                        index = body.IndexOf("<FORM");
                                        endIndex = body.IndexOf("</FORM>", index);
                                    }

                                    endIndex += 7;
                                    houseDoc = HtmlDocument.Create(body.Substring(index, endIndex - index));

                                    // A form with id frmPublish is the sale-style page and is
                                    // handled with isCheckType true. Without it, only rent
                                    // listings continue, using the first form in the fragment and
                                    // keeping the whole page in curDoc.
                                    HtmlElement frmPublish = houseDoc.GetElementById("frmPublish");
                                    if (frmPublish != null)
                                    {
                                        housePage = new HousePostWebPage(frmPublish);
                                        curAreaName = CurrentHouseData.AreaName;
                                        curBody = body;
                                        // Passing true makes PostSellNavedCallback use the
                                        // community-search branch even for a rent listing.
                                        this.PostSellNavedCallback(true);
                                    }
                                    else
                                    {
                                        if (CurrentHouseData.DataType == HouseDataType.Rent)
                                        {
                                            curDoc = HtmlDocument.Create(body);
                                            housePage = new HousePostWebPage(houseDoc.GetElementsByTagName("form")[0]);
                                            curAreaName = CurrentHouseData.AreaName;
                                            curBody = body;
                                            this.PostSellNavedCallback(false);
                                        }
                                        else
                                        {
                                            LogManager.Error(Tag + ".PostHouseData 2:" + body);
                                            base.DoNext();
                                        }
                                    }
                                }
                                else
                                {
                                    LogManager.Error(Tag + ".PostHouseData 1:" + body);

                                    string err = null;
                                    HtmlDocument doc = HtmlDocument.Create(body);
                                    // The error text is the first <p> whose class includes pTitle;
                                    // otherwise the generic form error is used.
                                    foreach (HtmlElement p in doc.GetElementsByTagName("p"))
                                    {
                                        if (p.CssClass.ContainsString("pTitle"))
                                        {
                                            err = p.Text.Trim();
                                            break;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(err))
                                    {
                                        err = StringResource.FormError;
                                    }
                                    base.PostNext(err);
                                }
                            }
                        }
                        else
                        {
                            base.DoNext();
                        }
                    }
                    else
                    {
                        LogManager.Error(Tag + ".PostHouseData:" + body);

                        // A login prompt means the session ended. Cookies are replaced by an empty
                        // container, and InnerLogin runs again with a callback that retries this
                        // listing on success or reports a failed re-login.
                        if (body.Contains("登录安居客"))
                        {
                            loginCount++;
                            if (loginCount < 15)
                            {
                                // 进入队列后，需要休息30秒
                                Thread.Sleep(30 * 1000);

                                base.PostHelper.BrowseModel.Cookies = new CookieContainer();
                                this.LoginCallback = new Action<bool, string>((_login, msg) =>
                                    {
                                        if (_login)
                                        {
                                            this.PostHouseData();
                                        }
                                        else
                                        {

                                            base.PostNext("重新登录失败。");
                                        }
                                    });
                                // InnerLogin calls LoginCallback itself, so the retried
                                // PostHouseData runs inside this call, nested on the same stack,
                                // including its own 10-second wait.
                                InnerLogin();
                            }
                            else
                            {
                                base.PostNext("重新登录次数太多，请联系客服。");
                            }
                        }
                        else
                        {
                            string err = null;
                            HtmlDocument doc = HtmlDocument.Create(body);
                            // The error text is the first <em class="sorry">. Failing that, a page
                            // mentioning approval gets an identity-upload hint, and anything else
                            // gets the generic form error.
                            foreach (HtmlElement em in doc.GetElementsByTagName("em"))
                            {
                                if (em.CssClass == "sorry")
                                {
                                    err = em.Text.Trim();
                                    break;
                                }
                            }
                            if (string.IsNullOrEmpty(err))
                            {
                                if (body.Contains("审核通过"))
                                {
                                    err = "请先上传头像、身份证，审核通过后才能在安居客推广房源哦！";
                                }
                            }
                            if (string.IsNullOrEmpty(err))
                            {
                                err = StringResource.FormError;
                            }
                            base.PostNext(err);
                        }
                    }
                }
            }
            else
            {
                base.DoNext();
            }
        }

        /// <summary>
        /// Publishes a shop or office listing with a single post. It opens the entry page for the
        /// sub-type and deal, resolves the building or property through GetArea (adding it when
        /// missing), fills fields row by row from each row's label, appends uploaded image fields
        /// to the same form, then submits with goto_next_step set and classifies the reply.
        /// </summary>
        protected void PostShopAndOfficeHouseData()
        {
            // These headers are stored on the shared field and stay set, so every later GetArea
            // and AddArea lookup sends them.
            heads["x-requested-with"] = "XMLHttpRequest";
            heads["Accept"] = "application/json, text/javascript, */*; q=0.01";

            bool isOffice = CurrentHouseData.SubType == HouseDataSubType.Office;
            bool isSell = CurrentHouseData.DataType == HouseDataType.Sell;

            // 写字楼按表格行，商铺按列表项查找表单字段
            string rowTag = null;
            string labelTag = null;
            if (isOffice)
            {
                base.CurUrl = isSell ? officeSell : officeRent;
                rowTag = "tr";
                labelTag = "th";
            }
            else
            {
                base.CurUrl = isSell ? shopSell : shopRent;
                rowTag = "li";
                labelTag = "label";
            }

            string body = base.PostHelper.DownloadString(base.CurUrl, base.CurUrl);
            if (string.IsNullOrEmpty(body))
            {
                base.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
                return;
            }
            // An entry page without the floor label is treated as an error or permission page, and
            // GetErrorMessage extracts its text.
            if (!body.Contains("所在楼层"))
            {
                base.PostNext(GetErrorMessage(body));
                return;
            }

            string message = null;
            // housePage is built from the whole entry page, unlike the residential path, which
            // parses only a form fragment. GetArea reads memberCityID from it, so the form must be
            // in place before that call.
            housePage = HousePostWebPage.Create(body);
            if (!GetArea(true, out message))
            {
                base.PostNext(string.IsNullOrEmpty(message) ? "获取楼盘名称失败" : message);
                return;
            }

            // Each row's label is its first th (offices) or label (shops), or else the row's full
            // text. The branch order matters: 建筑面积 is tested before the broader 面积, so a
            // build-area row never reaches the divisible-area branch, and the first matching label
            // handles the row.
            foreach (HtmlElement row in housePage.Form.GetElementsByTagName(rowTag))
            {
                string label = null;
                List<HtmlElement> labels = row.GetElementsByTagName(labelTag);
                if (labels.Count > 0)
                {
                    label = labels[0].Text;
                }
                if (string.IsNullOrEmpty(label))
                {
                    label = row.Text;
                }

                List<HtmlElement> lstInputs;
                // Only rows with more than one input are filled. Inputs ending in _id get areaId,
                // those ending in _name get areaName, and any others keep their page values.
                if (label.Contains("写字楼名称") || label.Contains("商铺位置"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    if (lstInputs.Count > 1)
                    {
                        foreach (HtmlElement input in lstInputs)
                        {
                            TextField field = housePage.GetFieldByHtmlElement(input);
                            if (field != null)
                            {
                                if (field.FieldName.EndsWith("_id"))
                                {
                                    field.FieldValue = areaId;
                                }
                                else if (field.FieldName.EndsWith("_name"))
                                {
                                    field.FieldValue = areaName;
                                }
                            }
                        }
                    }
                }
                else if (label.Contains("建筑面积"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.BuildArea.ToString());
                }
                else if (label.Contains("物业费"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.PropFee.ToString());
                }
                else if (label.Contains("面积"))
                {
                    // A plain area row takes the build area in its first input and, when a second
                    // input exists, ticks or clears it from IsDivisi.
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.BuildArea.ToString());
                    if (lstInputs.Count > 1)
                    {
                        housePage.GetFieldByHtmlElement(lstInputs[1]).Checked = CurrentHouseData.IsDivisi;
                    }
                }
                else if (label.Contains("单价"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    // Unit price derived from the total: Price 300 and BuildArea 150 give 300 ×
                    // 10000 / 150 = 20000. The float arithmetic means a zero build area produces a
                    // non-finite value rather than an exception.
                    housePage.SetFieldValue(lstInputs[0], (CurrentHouseData.Price * 10000f / CurrentHouseData.BuildArea).ToString());
                }
                else if (label.Contains("总价"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.Price.ToString());
                }
                else if (label.Contains("月租金"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.Price.ToString());
                }
                else if (label.Contains("日租金"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    // Daily rent per unit area over a 30-day month, with two decimals: Price 9000
                    // and BuildArea 100 give 9000 / 100 / 30 = "3.00". A second input, when
                    // present, takes the monthly price.
                    housePage.SetFieldValue(lstInputs[0], (CurrentHouseData.Price / CurrentHouseData.BuildArea / 30f).ToString("F2"));
                    if (lstInputs.Count > 1)
                    {
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.Price.ToString());
                    }
                }
                else if (label.Contains("推荐行业"))
                {
                    // Up to five industry values, taken from spans whose text contains one of the
                    // shop's aimed operations, are joined into the industry field.
                    SelectMultiList(row, "industry_cont", "industry_value", CurrentHouseData.ShopData.AimOperastion, "industry", 5);
                }
                else if (label.Contains("物业配套"))
                {
                    // Amenity names from the rent, office and shop data are pooled, so whichever
                    // list the page's labels use can match. All three lists must be non-null,
                    // because the List constructor and AddRange reject null.
                    List<string> services = new List<string>(CurrentHouseData.RentData.HouseHave);
                    services.AddRange(CurrentHouseData.OfficeData.BaseService);
                    services.AddRange(CurrentHouseData.ShopData.BaseService);
                    SelectMultiList(row, "industry_cont", "matching_value", services, "matching", 100);
                }
                else if (label.Contains("当前状态"))
                {
                    // The status radios look for the open-for-business label and fall back to
                    // index 0. The current industry comes from the choice_industry dropdown by the
                    // shop's type, defaulting to that list's first link.
                    lstInputs = row.GetElementsByTagName("input");
                    SelectedRadio(lstInputs[0], "营业中", 0);
                    SelectDropdownList("choice_industry", "dateIndustry", CurrentHouseData.ShopData.Type, "current_industry");
                }
                else if (label.Contains("得房率"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    // Use-area ratio as a whole percentage: UseArea over BuildArea, scaled by 100,
                    // with the fraction dropped by the int cast.
                    housePage.SetFieldValue(lstInputs[0], ((int)(CurrentHouseData.UseArea / CurrentHouseData.BuildArea * 100f)).ToString());
                }
                else if (label.Contains("交租方式"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    // The row must hold two inputs: the first takes PayNum and the second
                    // DepositNum.
                    housePage.SetFieldValue(lstInputs[0], CurrentHouseData.RentData.Payment.PayNum.ToString());
                    housePage.SetFieldValue(lstInputs[1], CurrentHouseData.RentData.Payment.DepositNum.ToString());
                }
                else if (label.Contains("所在楼层"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    if (isOffice)
                    {
                        // 按所在楼层占总楼层的比例选择高、中、低区
                        float ratio = (float)CurrentHouseData.HouseFloor.ProFloor / CurrentHouseData.HouseFloor.FloorNum;
                        string zone = null;
                        // The ratio is the listing floor over the building's total. Floor 12 of 30
                        // gives 0.4, the middle zone; floor 20 of 30 gives about 0.667, the high
                        // zone. A FloorNum of 0 makes the ratio infinite or NaN, giving the high
                        // or low zone. When no radio label matches, SelectedRadio ticks index 1.
                        if (ratio >= 0.66)
                        {
                            zone = "高区";
                        }
                        else if (ratio >= 0.33)
                        {
                            zone = "中区";
                        }
                        else
                        {
                            zone = "低区";
                        }
                        SelectedRadio(lstInputs[0], zone, 1);
                    }
                    else
                    {
                        // Shops use a floor range instead: multifloor is set to "2", and unfloor
                        // and upfloor take ProFloor and FloorNum. The form must contain a
                        // multifloor field.
                        TextField multiFloor = housePage.GetFieldByName("multifloor");
                        multiFloor.FieldValue = "2";
                        housePage.SetValue("unfloor", CurrentHouseData.HouseFloor.ProFloor.ToString());
                        housePage.SetValue("upfloor", CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                }
                else if (label.Contains("房源标题"))
                {
                    lstInputs = row.GetElementsByTagName("input");
                    housePage.SetFieldValue(lstInputs[0], CrawlHelper.SubString(CurrentHouseData.Title, 30));
                }
            }

            // For office rent, the daily and monthly rent fields are also set by name after the
            // row loop, using the same daily formula as the daily-rent row.
            if (isOffice && CurrentHouseData.DataType == HouseDataType.Rent)
            {
                housePage.SetValue("office_daily_rent", (CurrentHouseData.Price / CurrentHouseData.BuildArea / 30f).ToString("F2"));
                housePage.SetValue("office_monthly_rent", CurrentHouseData.Price.ToString());
            }

            // The description field name depends on the sub-type. The field must exist, because
            // its value is assigned without a null check.
            TextField tfDesc = housePage.GetFieldByName(isOffice ? "office_desc" : "shop_desc");
            tfDesc.FieldValue = CurrentHouseData.Content;

            // Images are uploaded before submission because UploadImages appends pic_* fields to
            // housePage, and those fields have to go out with this post.
            UploadImages();

            // The form action is resolved against the entry page, which is also sent as referer.
            housePage.SetValue("goto_next_step", "justSaveHouse");
            string posturl = housePage.Form.GetAttributeString("action", string.Empty);
            posturl = GetContextUrl(base.CurUrl, posturl);
            base.PostHelper.PostForm(posturl, base.CurUrl, housePage, null, ref body);

            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("发布成功") || body.Contains("推广的房源") || body.Contains("保存成功"))
                {
                    string postUrl = null;
                    // The house id is the text after the last slash of the final URL, or the hid
                    // query parameter when there is a query string. A URL ending in /done/123
                    // gives 123; one ending in ?hid=55 gives 55.
                    string houseId = base.PostHelper.Url.Substring(base.PostHelper.Url.LastIndexOf('/') + 1);
                    if (base.PostHelper.Url.IndexOf("?") > -1)
                    {
                        houseId = HouseHelper.Instance.GetUrlParamByName(base.PostHelper.Url, "hid");
                    }

                    HtmlDocument doc = HtmlDocument.Create(body);
                    // The listing link is the first anchor whose href contains the id or whose
                    // text is the view label. postUrl stays null when none exists, and success is
                    // still reported.
                    foreach (HtmlElement a in doc.GetElementsByTagName("a"))
                    {
                        string href = a.GetAttributeString("href", string.Empty);
                        if (CrawlHelper.ContainsString(href, houseId) || a.Text == "查看")
                        {
                            postUrl = GetContextUrl(base.PostHelper.Url, href);
                            break;
                        }
                    }
                    base.ItemPostStop(HousePostStatus.Create(true, postUrl, houseId));
                }
                else
                {
                    message = GetErrorMessage(body);
                    // A reply saying the operation was wrong is replaced by a message that the
                    // shop and office package must be enabled.
                    if (message.Contains("错误的操作"))
                    {
                        message = "开通 金铺网 套餐才可发布 房源";
                    }
                    base.PostNext(message);
                }
            }
            else
            {
                base.PostNext("请确认网络连接是否正确，并且检查服务是否打开");
            }
        }

        /// <summary>
        /// Finds the first div whose class contains className. From it, it takes the attrName value
        /// of the first link whose text contains text, or of the div's first link when none does,
        /// and writes that value to inputName. The matching div must contain at least one link, and
        /// nothing is written when no div matches.
        /// </summary>
        private void SelectDropdownList(string className, string attrName, string text, string inputName)
        {
            foreach (HtmlElement div in housePage.Form.GetElementsByTagName("div"))
            {
                if (CrawlHelper.ContainsString(div.CssClass, className))
                {
                    List<HtmlElement> links = div.GetElementsByTagName("a");
                    string value = string.Empty;
                    foreach (HtmlElement a in links)
                    {
                        if (CrawlHelper.ContainsString(a.Text, text))
                        {
                            value = a.GetAttributeString(attrName, string.Empty);
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(value))
                    {
                        value = links[0].GetAttributeString(attrName, string.Empty);
                    }
                    housePage.SetValue(inputName, value);
                    break;
                }
            }
        }

        /// <summary>
        /// Collects, in page order, the attrName values of spans whose text contains any entry of
        /// texts, joined by commas. Each span counts once even when several texts match. For spans
        /// A, B and C where A and C match, the result is "idA,idC". The joined string, possibly
        /// empty, is written to inputName, and a null parent means the whole form.
        /// </summary>
        private void SelectMultiList(HtmlElement parent, string className, string attrName, List<string> texts, string inputName, int maxCount)
        {
            if (parent == null)
            {
                parent = housePage.Form;
            }

            foreach (HtmlElement div in parent.GetElementsByTagName("div"))
            {
                if (CrawlHelper.ContainsString(div.CssClass, className))
                {
                    StringBuilder values = new StringBuilder(12);
                    int count = 0;
                    foreach (HtmlElement span in div.GetElementsByTagName("span"))
                    {
                        foreach (string text in texts)
                        {
                            if (CrawlHelper.ContainsString(span.Text, text))
                            {
                                if (values.Length > 0)
                                {
                                    values.Append(',');
                                }
                                count++;
                                values.Append(span.GetAttributeString(attrName, string.Empty));
                                break;
                            }
                        }
                        // The cap is checked after each span, so maxCount 5 stops right after the
                        // fifth matching span.
                        if (count >= maxCount)
                        {
                            break;
                        }
                    }
                    housePage.SetValue(inputName, values.ToString());
                    break;
                }
            }
        }

        /// <summary>
        /// Logs the whole body and then takes the first non-empty of these: a div whose class
        /// contains error_text; on a page with an &lt;h3&gt;, the first &lt;p&gt; (or the h3 text
        /// when there is no &lt;p&gt;); the page title; the generic form error.
        /// </summary>
        private string GetErrorMessage(string body)
        {
            HtmlDocument doc = HtmlDocument.Create(body);
            string err = null;
            LogManager.Error(Tag + "PostHouseData:" + body);

            foreach (HtmlElement div in doc.GetElementsByTagName("div"))
            {
                if (CrawlHelper.ContainsString(div.CssClass, "error_text"))
                {
                    err = div.Text.Trim();
                    break;
                }
            }
            if (string.IsNullOrEmpty(err))
            {
                List<HtmlElement> lstH3 = doc.GetElementsByTagName("h3");
                if (lstH3.Count > 0)
                {
                    err = lstH3[0].Text.Trim();
                    List<HtmlElement> lstP = doc.GetElementsByTagName("p");
                    if (lstP.Count > 0)
                    {
                        err = lstP[0].Text.Trim();
                    }
                }
            }
            if (string.IsNullOrEmpty(err) && doc.GetElementsByTagName("title").Count > 0)
            {
                err = doc.GetElementsByTagName("title")[0].Text.Trim();
            }
            if (string.IsNullOrEmpty(err))
            {
                err = StringResource.FormError;
            }
            return err;
        }

        /// <summary>
        /// Ticks the radio in firstElement's group whose grandparent text equals text and unticks
        /// the others. Failing that, it ticks the first radio whose grandparent text contains text.
        /// Failing that, it ticks the radio at defaultIndex (-1 meaning the last) or, when the
        /// index is out of range, firstElement itself. Nothing happens if firstElement has no
        /// field.
        /// </summary>
        private void SelectedRadio(HtmlElement firstElement, string text, int defaultIndex)
        {
            TextField first = housePage.GetFieldByHtmlElement(firstElement);
            if (first == null)
            {
                return;
            }

            bool found = false;
            // The group is every field sharing the first field's name. Fields in it that are not
            // radios are left untouched by both matching passes.
            List<TextField> radios = housePage.GetFieldsByName(first.FieldName);
            foreach (TextField radio in radios)
            {
                if (radio.FieldType == TextFieldType.Radio)
                {
                    if (housePage.EqualsString(radio.Ele.Parent.Parent.Text, text))
                    {
                        found = true;
                        radio.Checked = true;
                    }
                    else
                    {
                        radio.Checked = false;
                    }
                }
            }
            if (!found)
            {
                foreach (TextField radio in radios)
                {
                    if (radio.FieldType == TextFieldType.Radio)
                    {
                        if (CrawlHelper.ContainsString(radio.Ele.Parent.Parent.Text, text))
                        {
                            found = true;
                            radio.Checked = true;
                            break;
                        }
                    }
                }
            }
            if (!found)
            {
                // A defaultIndex of -1 passes the range test whenever the group is non-empty and
                // is then turned into the last position: with three fields, -1 ticks index 2.
                if (radios.Count > defaultIndex && radios.Count > 0)
                {
                    if (defaultIndex == -1)
                    {
                        defaultIndex = radios.Count - 1;
                    }
                    radios[defaultIndex].Checked = true;
                }
                else
                {
                    first.Checked = true;
                }
            }
        }

        /// <summary>
        /// Uploads up to 10 non-default images to the shop and office image host, one multipart
        /// request each. For every reply with status ok it appends a block of pic_* fields to
        /// housePage. Empty replies are skipped, and errors while reading a reply are logged and
        /// skip that image.
        /// </summary>
        private void UploadImages()
        {
            string url = "http://upd1.ajkimg.com/upload-jinpu";
            List<HouseImage> lstImgs = CurrentHouseData.AllImagesWithoutDefault;
            if (lstImgs.Count > 10)
            {
                lstImgs = lstImgs.GetRange(0, 10);
            }

            int index = 0;
            foreach (HouseImage img in lstImgs)
            {
                Dictionary<string, string> lstValues = new Dictionary<string, string>();
                lstValues["Upload"] = "Submit Query";
                lstValues["Filename"] = Path.GetFileName(img.LocalImage);
                // Anything other than a shop goes to the office folder.
                lstValues["folder"] = CurrentHouseData.SubType == HouseDataSubType.Shop ? "/shop/" : "/office/";
                lstValues["fileext"] = "*.jpg;*.jpeg;*.png;*.gif";

                Dictionary<string, string> headers = new Dictionary<string, string>();
                // The file goes out as field "file" with type application/octet-stream and no
                // referer. An empty reply skips the image without advancing index.
                string data = base.UploadImage(img, lstValues, headers, url, null, "file", "application/octet-stream");
                if (string.IsNullOrEmpty(data))
                {
                    continue;
                }

                try
                {
                    // &quot; entities in the reply are turned back into quotes before JSON
                    // decoding. A missing table or status key throws and is caught below.
                    string jsonData = data.Replace("&quot;", "\"");
                    Hashtable jsonTable = JSON.JsonDecode(jsonData) as Hashtable;
                    if (jsonTable["status"].ToString() == "ok")
                    {
                        string category = null;
                        // Category codes: indoor 1, surroundings 2, and layout images 3 for
                        // offices or 2 for shops. Any other image type leaves category null in its
                        // field.
                        switch (img.ImageType)
                        {
                            // 室内
                            case HouseImageEnum.Indoor:
                                category = "1";
                                break;
                            // 小区周边
                            case HouseImageEnum.Subdivision:
                                category = "2";
                                break;
                            // 户型图
                            case HouseImageEnum.Default:
                                category = CurrentHouseData.SubType == HouseDataSubType.Office ? "3" : "2";
                                break;
                        }

                        Hashtable imgInfo = jsonTable["image"] as Hashtable;
                        if (CurrentHouseData.SubType == HouseDataSubType.Office)
                        {
                            // Offices get two extra fields per image ahead of the shared block.
                            housePage.AddField(new TextField("sub_cate", "pic_pub_img[]"));
                            housePage.AddField(new TextField("pic_pub_img[]", "0"));
                        }
                        housePage.AddField(new TextField("pic_comment[]", string.Empty));
                        housePage.AddField(new TextField("pic_exif_model[]", string.Empty));
                        housePage.AddField(new TextField("pic_img_id[]", "0"));
                        housePage.AddField(new TextField("pic_host_id[]", imgInfo["host"].ToString()));
                        housePage.AddField(new TextField("pic_key[]", imgInfo["id"].ToString()));
                        housePage.AddField(new TextField("pic_category[]", category));
                        housePage.AddField(new TextField("pic_sub_cate[]", "0"));
                        // index counts only images kept from ok replies, so the first kept image
                        // is marked default and pic_order runs 0, 1, 2 over kept images only.
                        housePage.AddField(new TextField("pic_is_default[]", index == 0 ? "1" : "0"));
                        housePage.AddField(new TextField("pic_width[]", imgInfo["width"].ToString()));
                        housePage.AddField(new TextField("pic_height[]", imgInfo["height"].ToString()));
                        housePage.AddField(new TextField("pic_size[]", imgInfo["size"].ToString()));
                        housePage.AddField(new TextField("pic_illegal[]", string.Empty));
                        housePage.AddField(new TextField("pic_order[]", index.ToString()));
                        housePage.AddField(new TextField("personal_is_lock[]", "0"));
                        housePage.AddField(new TextField("pic_personal_img[]", "0"));
                        index++;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error(Tag + "UploadImages", ex);
                }
            }
        }

        /// <summary>
        /// Looks up the office building or shop property by name through a JSON endpoint, sending
        /// memberCityID from the form as cityid. With isAdd set, a miss calls AddArea and then
        /// searches once more with isAdd false, so each call adds at most one area. It returns
        /// whether areaId and areaName were set.
        /// </summary>
        private bool GetArea(bool isAdd, out string message)
        {
            message = null;
            // The entry form must contain memberCityID, because its value is read without a null
            // check.
            string memberCityId = housePage.GetFieldByName("memberCityID").FieldValue;
            string path = CurrentHouseData.SubType == HouseDataSubType.Office ? "/jinpu/ajax/building/get_publish_buildings" : "/jinpu/ajax/property/get_property";
            string url = GetContextUrl(base.CurUrl, path + "?name=" + HttpUtility.UrlEncode(CurrentHouseData.AreaName, Encoding.UTF8) + "&cityid=" + memberCityId + "&time=" + _ran.Next());

            string body = null;
            string arg = null;
            base.PostHelper.DownloadString(url, base.CurUrl, heads, ref body, ref arg);

            bool found = false;
            if (!string.IsNullOrEmpty(body))
            {
                Hashtable jsonTable = JSON.JsonDecode(body) as Hashtable;
                if (jsonTable != null)
                {
                    ArrayList arr = jsonTable["data"] as ArrayList;
                    if (arr != null && arr.Count > 0)
                    {
                        Dictionary<string, CommunityInfoItem> items = new Dictionary<string, CommunityInfoItem>();
                        foreach (object i in arr)
                        {
                            Hashtable ht = i as Hashtable;
                            CommunityInfoItem item = new CommunityInfoItem();
                            item.CommunityId = ht["id"].ToString();
                            // items maps each name to the last id seen for it, so duplicate names
                            // overwrite. The exact-match break stops collection, which leaves
                            // later entries out of items.
                            items[ht["name"].ToString()] = item;
                            if (ht["name"].ToString() == CurrentHouseData.AreaName)
                            {
                                found = true;
                                areaName = CurrentHouseData.AreaName;
                                areaId = ht["id"].ToString();
                                break;
                            }
                        }

                        // This pass runs only when no exact match was found, so a collected name
                        // containing AreaName cannot replace it.
                        if (!found)
                        foreach (KeyValuePair<string, CommunityInfoItem> kv in items)
                        {
                            if (CrawlHelper.ContainsString(kv.Key, CurrentHouseData.AreaName))
                            {
                                areaId = kv.Value.CommunityId;
                                areaName = kv.Key;
                                found = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (!found && isAdd)
            {
                if (!AddArea())
                {
                    message = "添加小区失败";
                }
                else
                {
                    // The retry passes isAdd false, so an area still missing after a successful
                    // add returns false with a null message, and the caller shows its default
                    // text.
                    found = GetArea(false, out message);
                }
            }
            return found;
        }

        /// <summary>
        /// Fills the add-property form: the name; the district chosen by the Wymc text; the block
        /// fetched for that district and chosen by CommName; the address; property type; and, for
        /// offices, extra attributes. It then posts back to the same page and reports success only
        /// if the reply contains the success phrase.
        /// </summary>
        private bool AddArea()
        {
            string body = base.PostHelper.DownloadString(addAreaUrl);
            HousePostWebPage page = HousePostWebPage.Create(body);
            page.SetValue("property_name", CurrentHouseData.AreaName);

            TextField tfDistrict = page.GetFieldByName("district");
            page.SetSelectByText(tfDistrict.Ele, CurrentHouseData.Wymc, -1);

            string arg = null;
            string blockBody = null;
            // The district value is read after the selection, so the block list requested belongs
            // to the chosen district. The lookup sends the shared AJAX headers.
            base.PostHelper.DownloadString("http://my.anjuke.com/jinpu/ajax/district/get_blocks?districtid=" + tfDistrict.FieldValue, addAreaUrl, heads, ref blockBody, ref arg);
            if (!string.IsNullOrEmpty(blockBody))
            {
                Hashtable jsonTable = JSON.JsonDecode(blockBody) as Hashtable;
                if (jsonTable != null)
                {
                    Dictionary<string, string> blocks = new Dictionary<string, string>();
                    ArrayList arr = jsonTable["data"] as ArrayList;
                    foreach (object i in arr)
                    {
                        Hashtable ht = i as Hashtable;
                        blocks[ht["name"].ToString()] = ht["id"].ToString();
                    }

                    string blockId = null;
                    // Block choice goes from an exact CommName key, to the first name containing
                    // it, to the last id the dictionary enumerates. No block is set only when the
                    // list came back empty.
                    if (!blocks.TryGetValue(CurrentHouseData.CommName, out blockId))
                    {
                        foreach (KeyValuePair<string, string> kv in blocks)
                        {
                            if (CrawlHelper.ContainsString(kv.Key, CurrentHouseData.CommName))
                            {
                                blockId = kv.Value;
                                break;
                            }
                        }
                    }
                    // 找不到板块时使用最后一个
                    if (string.IsNullOrEmpty(blockId))
                    {
                        foreach (string id in blocks.Values)
                        {
                            blockId = id;
                        }
                    }
                    if (!string.IsNullOrEmpty(blockId))
                    {
                        page.SetValue("block", blockId);
                    }
                }
            }

            page.SetValue("address", CurrentHouseData.Address);
            TextField tfType = page.GetFieldByName("property_type");
            // The property-type radio is chosen by value: 1 for shops, 3 for every other sub-type.
            page.SelectedRadioByValue(tfType.Ele, CurrentHouseData.SubType == HouseDataSubType.Shop ? "1" : "3");

            if (CurrentHouseData.SubType == HouseDataSubType.Office)
            {
                TextField tfLevel = page.GetFieldByName("building_level");
                // Office-only fields: the grade chosen by its neighbouring text with 0 as the
                // fallback, the total floor count, and three yes/no radios fixed to no, no and
                // yes, each with -1 as the fallback.
                page.SelectRadioByNextText(tfLevel.Ele, CurrentHouseData.OfficeData.PropertyGrade, 0);
                page.SetValue("floor", CurrentHouseData.HouseFloor.FloorNum.ToString());
                TextField tfLift = page.GetFieldByName("is_lift_partition");
                page.SelectRadioByNextText(tfLift.Ele, "否", -1);
                TextField tfForeign = page.GetFieldByName("is_foreign");
                page.SelectRadioByNextText(tfForeign.Ele, "否", -1);
                TextField tfRegister = page.GetFieldByName("is_register");
                page.SelectRadioByNextText(tfRegister.Ele, "是", -1);
            }

            base.PostHelper.PostForm(addAreaUrl, page, ref body);
            return !string.IsNullOrEmpty(body) && body.Contains("发布物业成功");
        }

        /// <summary>
        /// Sale image step. It parses the upload host and broker details once from the page's
        /// upload script, then queues up to 10 photos, 2 layout images and 2 area images. It starts
        /// UploadImageCallback, which uploads them one at a time through PostImageEx and posts the
        /// form when the queue runs out.
        /// </summary>
        private void UploadImage()
        {
            if (string.IsNullOrEmpty(nickname))
            {
                List<HtmlElement> scripts = fullDoc.GetElementsByTagName("script");
                foreach (HtmlElement script in scripts)
                {
                    string body = script.Text;
                    // The upload script is recognised by either marker, and the first such script
                    // ends the search.
                    if (body != null && (body.IndexOf("anjuke.global.multiupload") > -1 || body.IndexOf("myanjuku") > -1))
                    {
                        // The upload host is the first single-quoted argument in the script that
                        // contains the image domain.
                        string[] arr = HouseHelper.Instance.ParseJsParam(body, '\'');
                        foreach (string s in arr)
                        {
                            if (s.Contains(".ajkimg.com"))
                            {
                                uploadUrl = s;
                                break;
                            }
                        }

                        string copyright_s = "copyright\":\"";
                        string copyright_e = "name\":\"";
                        string copyright_id = "brokerid\":\"";

                        int pos = 0;
                        char dot = '"';
                        pos = body.IndexOf(copyright_s);
                        pos += copyright_s.Length;

                        int endIndex = body.IndexOf(dot, pos);
                        copyright = body.Substring(pos, endIndex - pos);

                        pos = body.IndexOf(copyright_e, endIndex);
                        pos += copyright_e.Length;
                        endIndex = body.IndexOf(dot, pos);
                        nickname = CrawlHelper.ConvertUnionToGB2312(body.Substring(pos, endIndex - pos));

                        pos = body.IndexOf(copyright_id, endIndex);
                        pos += copyright_id.Length;
                        endIndex = body.IndexOf(dot, pos);
                        brokerid = body.Substring(pos, endIndex - pos);
                        break;
                    }
                }
            }

            // Caps apply per kind: at most 10 photos, 2 layout images and 2 area images, queued in
            // that order for a total of 14. Null lists are skipped.
            List<HouseImage> lstImgs = new List<HouseImage>();
            if (CurrentHouseData.Images != null)
            {
                if (CurrentHouseData.Images.Count > 10)
                {
                    lstImgs.AddRange(CurrentHouseData.Images.GetRange(0, 10));
                }
                else
                {
                    lstImgs.AddRange(CurrentHouseData.Images);
                }
            }
            if (CurrentHouseData.HouseTypeImages != null)
            {
                if (CurrentHouseData.HouseTypeImages.Count > 2)
                {
                    lstImgs.AddRange(CurrentHouseData.HouseTypeImages.GetRange(0, 2));
                }
                else
                {
                    lstImgs.AddRange(CurrentHouseData.HouseTypeImages);
                }
            }
            if (CurrentHouseData.AreaImages != null)
            {
                if (CurrentHouseData.AreaImages.Count > 2)
                {
                    lstImgs.AddRange(CurrentHouseData.AreaImages.GetRange(0, 2));
                }
                else
                {
                    lstImgs.AddRange(CurrentHouseData.AreaImages);
                }
            }
            // The queue is rebuilt for each listing, so nothing left from an earlier listing can
            // be uploaded into this form.
            _uploadImages = HouseHelper.Instance.ListToQueue<HouseImage>(lstImgs);
            UploadImageCallback();
        }

        /// <summary>
        /// Rent image step and submission together. It uploads up to 10 images with the page's
        /// session id and adds one upload_imgs, upload_imgs_ext and repeat_imgs field per ok reply,
        /// making the first hash defaultimg. It then posts the form and turns the reply into
        /// ItemPostStop, PostNext or DoNext.
        /// </summary>
        private void UploadImage(string body)
        {
            List<HouseImage> lstImgs = CurrentHouseData.AllImages;
            if (lstImgs.Count > 10)
            {
                lstImgs = lstImgs.GetRange(0, 10);
            }

            Dictionary<string, string> lstValues = new Dictionary<string, string>();
            // The session id comes from the jsid element of curDoc, so that element must exist on
            // the rent page.
            lstValues["PHPSESSID"] = curDoc.GetElementById("jsid").GetAttributeString("value", string.Empty);
            lstValues["Upload"] = "Submit Query";

            Dictionary<string, string> lstHeaders = new Dictionary<string, string>();
            lstHeaders["User-Agent"] = "Shockwave Flash";

            // The upload address is the mfs_url: value inside the page's opts parameter, cut at
            // the next comma. Without it, a fixed upload host is used.
            string opts = HouseHelper.Instance.GetValueByParamName(body, "opts", string.Empty);
            string url = null;
            if (!string.IsNullOrEmpty(opts))
            {
                CrawlHelper.TrySubString(opts, "mfs_url:", ",", ref url);
            }
            if (string.IsNullOrEmpty(url))
            {
                url = "http://upd1.anjuke.com/upload";
            }
            int index = 0;
            foreach (HouseImage img in lstImgs)
            {
                lstValues["Filename"] = Path.GetFileName(img.LocalImage);
                // rentUrl is sent as the referer, and Filename is the only value that changes
                // between uploads.
                string data = base.UploadImage(img, lstValues, lstHeaders, url, rentUrl, "file", "application/octet-stream");
                if (!string.IsNullOrEmpty(data))
                {
                    Hashtable jsonTable = JSON.JsonDecode(data) as Hashtable;
                    if (jsonTable != null && jsonTable.Contains("status") && jsonTable["status"].ToString() == "ok")
                    {
                        Hashtable imgInfo = jsonTable["image"] as Hashtable;
                        if (imgInfo != null)
                        {
                            // imgcount counts successful uploads only: three files with one
                            // failure end at 2.
                            index++;
                            housePage.SetValue("imgcount", index.ToString());
                            string hash = imgInfo["hash"].ToString();
                            string host = imgInfo["host"].ToString();
                            string exists = imgInfo["exists"].ToString();

                            string type = null;
                            // Type codes: default images 2, subdivision images 3, all others 1.
                            // They are embedded in star-separated values, so type 1, host 5 and
                            // hash h give "0*1*5*h".
                            if (img.ImageType == HouseImageEnum.Default)
                            {
                                type = "2";
                            }
                            else if (img.ImageType == HouseImageEnum.Subdivision)
                            {
                                type = "3";
                            }
                            else
                            {
                                type = "1";
                            }
                            TextField tfImage = new TextField("upload_imgs[]", "0*" + type + "*" + host + "*" + hash);
                            TextField tfImageExt = new TextField("upload_imgs_ext[]", exists + "*" + hash);

                            TextField tfRepeatImgs = new TextField("repeat_imgs[]", exists + "*" + hash + "*" + type);

                            housePage.AddField(tfImage);
                            housePage.AddField(tfImageExt);
                            housePage.AddField(tfRepeatImgs);

                            TextField tfDef = housePage.GetFieldByName("defaultimg");

                            // Only the first successful image becomes defaultimg, because later
                            // images find the field already filled.
                            if (tfDef == null || string.IsNullOrEmpty(tfDef.FieldValue))
                            {
                                housePage.SetValue("defaultimg", hash);
                            }
                        }
                    }
                }
            }
            housePage.SetValue("nopost", "nopost");
            housePage.SetValue("btn_type", string.Empty);

            string posturl = housePage.Form.GetAttributeString("action", string.Empty);

            posturl = GetContextUrl(base.CurUrl, posturl);
            base.PostHelper.PostForm(posturl, base.CurUrl, housePage, null, ref body);

            if (!string.IsNullOrEmpty(body))
            {
                // The "not published" page also holds the success phrase, so its text excludes
                // every success case.
                if ((body.Contains("成功发布") || body.Contains("发布成功")
                    || body.Contains("保存房源成功")
                    || body.Contains("设置推广")
                    || body.Contains("您要推广的房源是")) && !body.Contains("没有发布成功")
                    )
                {
                    // The listing link is the first anchor whose text mentions browsing, preview
                    // or viewing. The id is whatever follows the last slash of its href, so an
                    // href ending in /987 gives 987.
                    curDoc = HtmlDocument.Create(body);
                    string url2 = string.Empty;
                    foreach (HtmlElement ele in curDoc.GetElementsByTagName("a"))
                    {
                        if (ele.Text.ContainsString("浏览效果") || ele.Text.ContainsString("房源预览") || ele.Text.ContainsString("查看"))
                        {
                            url2 = ele.GetAttributeString("href", string.Empty);
                            break;
                        }
                    }

                    string hid = string.Empty;
                    if (!string.IsNullOrEmpty(url2))
                    {
                        int hiUrlIndex = url2.LastIndexOf('/');
                        if (hiUrlIndex > -1)
                        {
                            hiUrlIndex++;
                            hid = url2.Substring(hiUrlIndex);
                        }

                    }
                    // A success page with no usable link is reported through PostNext with a note
                    // that a promotion price still has to be set.
                    if (string.IsNullOrEmpty(hid))
                    {
                        base.PostNext("发布成功，需要您设置推广价格。");
                    }
                    else
                    {
                        base.ItemPostStop(HousePostStatus.Create(true, url2, hid));
                    }
                }
                else
                {
                    LogManager.Error(Tag + "UploadImage:" + body);

                    string err = null;
                    // Either phrase means the listing was saved as a draft, which is reported as
                    // too few publish credits.
                    if (body.Contains("您的房源没有发布成功") || body.Contains("您的房源已经被保存至草稿箱中"))
                    {
                        err = " 发布次数不足，您的房源已经被保存至草稿箱中";
                    }
                    else
                    {
                        err = StringResource.FormError;
                    }
                    base.PostNext(err);
                }
            }
            else
            {
                base.DoNext();
            }
        }

        /// <summary>
        /// Pending sale images. UploadImage() fills the queue and UploadImageCallback takes one
        /// image per round.
        /// </summary>
        private Queue<HouseImage> _uploadImages;

        /// <summary>
        /// Serves as the loop of the sale image step. While images remain, it hands one to
        /// PostImageEx, which calls back here, so each image adds nesting to the stack, up to the
        /// 14 queued. When the queue is empty, it posts housePage to secondUrl and sorts the reply
        /// into published, saved to the library, needs a promotion price, or error.
        /// </summary>
        private void UploadImageCallback()
        {
            if (_uploadImages != null && _uploadImages.Count > 0)
            {
                this.PostImageEx(_uploadImages.Dequeue());
            }
            else
            {
                string body = null;
                base.PostHelper.PostForm(secondUrl, secondUrl, housePage, null, ref body);
                if (!string.IsNullOrEmpty(body))
                {
                    if (body.Contains("发布成功"))
                    {
                        string postUrl = null;
                        HtmlDocument doc = HtmlDocument.Create(body);
                        List<HtmlElement> links = doc.GetElementsByTagName("a");
                        foreach (HtmlElement ele in links)
                        {
                            // The published URL is the first link matching _regSellPostUrl. The id
                            // is derived from it for this site, and both stay null if no link
                            // matches.
                            if (_regSellPostUrl.IsMatch(ele.GetAttributeString("href", string.Empty)))
                            {
                                postUrl = ele.GetAttributeString("href", string.Empty);
                                break;
                            }
                        }
                        string houseId = null;
                        if (!string.IsNullOrEmpty(postUrl))
                        {
                            houseId = HouseIdHelper.GetHouseIdFromSourceUrl(base.WebSite.SiteKeyName, postUrl);
                        }
                        base.ItemPostStop(HousePostStatus.Create(true, postUrl, houseId));
                    }
                    else if (body.Contains("已存入房源库") || body.Contains("保存成功"))
                    {
                        string postUrl = null;
                        string houseId = null;
                        string previewUrl = null;
                        HtmlDocument doc = HtmlDocument.Create(body);
                        foreach (HtmlElement a in doc.GetElementsByTagName("a"))
                        {
                            if (a.Text.ContainsString("此链接"))
                            {
                                previewUrl = GetContextUrl(secondUrl, a.GetAttributeString("href", string.Empty));
                                break;
                            }
                            else if (a.Text.ContainsString("查看此房源"))
                            {
                                postUrl = a.GetAttributeString("href", string.Empty);
                                int lastIndex = postUrl.LastIndexOf('/');
                                houseId = postUrl.Substring(lastIndex + 1);
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(previewUrl))
                        {
                            body = base.PostHelper.DownloadString(previewUrl);
                            // Only the form that GetFormHtmlByIndex returns for index 2 is
                            // searched, looking for a link to a sale or rent view path with a
                            // numeric id.
                            string postBody = HousePostWebPage.GetFormHtmlByIndex(body, 2);
                            doc = HtmlDocument.Create(postBody);
                            Regex reg = new Regex(@"/prop/view/\d{1,}", RegexOptions.IgnorePatternWhitespace);
                            Regex reg1 = new Regex(@"/prop/rent/\d{1,}", RegexOptions.IgnorePatternWhitespace);
                            string src;
                            foreach (HtmlElement link in doc.GetElementsByTagName("a"))
                            {
                                src = GetContextUrl(previewUrl, link.GetAttributeString("href", string.Empty));

                                if (reg1.IsMatch(src) || reg.IsMatch(src))
                                {
                                    postUrl = src;
                                    houseId = HouseIdHelper.GetHouseIdFromSourceUrl(base.WebSite.SiteKeyName, src);
                                    break;
                                }
                            }

                            // Last resort: the no-promotion block lists house-infos entries whose
                            // onclick holds openUrl('...'). That target, resolved against the
                            // login page, gives the URL and its proid parameter gives the id. The
                            // target page is then opened to find a link containing the id.
                            if (string.IsNullOrEmpty(postUrl))
                            {
                                doc = HtmlDocument.Create(body);
                                HtmlElement div = doc.GetElementById("no-promotion");
                                // GetElementById returns null when the page has no no-promotion
                                // block; the listing then stops with what was found.
                                if (div != null)
                                foreach (HtmlElement d in div.GetElementsByTagName("div"))
                                {
                                    if (d.CssClass == "house-infos")
                                    {
                                        string onclick = d.GetAttributeString("onclick", string.Empty);
                                        if (CrawlHelper.TrySubString(onclick, "openUrl('", "'", ref postUrl))
                                        {
                                            postUrl = GetContextUrl(loginUrl, postUrl);
                                            houseId = HouseHelper.Instance.GetUrlParamByName(postUrl, "proid");
                                            // 浏览出租房
                                            try
                                            {
                                                body = base.PostHelper.DownloadString(postUrl);
                                                doc = HtmlDocument.Create(body);
                                                foreach (HtmlElement a in doc.GetElementsByTagName("a"))
                                                {
                                                    src = a.GetAttributeString("href", string.Empty);
                                                    // A missing proid leaves houseId null, and Contains
                                                    // then throws. The empty catch swallows it, so
                                                    // postUrl stays the openUrl target.
                                                    if (src.Contains(houseId))
                                                    {
                                                        postUrl = GetContextUrl(postUrl, src);
                                                        break;
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // The scan stops at the first house-infos div even when
                                        // its onclick yielded no URL.
                                        break;
                                    }
                                }
                            }
                        }
                        base.ItemPostStop(HousePostStatus.Create(true, postUrl, houseId));
                    }
                    else if (body.Contains("保存，暂不推广") || body.Contains("定价推广"))
                    {
                        base.PostNext("发布成功，需要您设置推广价格。");
                    }
                    else
                    {
                        LogManager.Error(Tag + ".UploadImageCallback:" + body);

                        string err = null;
                        HtmlDocument doc = HtmlDocument.Create(body);
                        // The error text is the first <h2>; otherwise the generic form error is
                        // used.
                        List<HtmlElement> lstH2 = doc.GetElementsByTagName("h2");
                        if (lstH2.Count > 0)
                        {
                            err = lstH2[0].Text.Trim();
                        }
                        if (string.IsNullOrEmpty(err))
                        {
                            err = StringResource.FormError;
                        }
                        base.PostNext(err);
                    }
                }
                else
                {
                    base.DoNext();
                }
            }
        }

        /// <summary>
        /// Uploads one sale image. For an ok reply, it adds its newupd and order fields, plus
        /// description fields, under a prefix chosen by image type, and the first success fills
        /// defaultImgID. It ends by calling UploadImageCallback whatever the upload outcome, so a
        /// failed image just moves the loop on.
        /// </summary>
        private void PostImageEx(HouseImage img)
        {
            Dictionary<string, string> lstValues = new Dictionary<string, string>();
            lstValues["Upload"] = "Submit Query";
            lstValues["Filename"] = "flashdata";

            lstValues["folder"] = "/v2/user/broker/property/" + (CurrentHouseData.DataType == HouseDataType.Sell ? "sale" : "rent") + "/step2/";
            lstValues["exif"] = "null";
            lstValues["fileext"] = "*.jpg;*.gif";
            lstValues["comment"] = "{\"photoexif\":\"Make,Model\"}";
            lstValues["ct"] = "text/html";

            // uploadUrl is the host parsed from the page script by the parameterless UploadImage,
            // and a fixed uploader page is sent as referer.
            string url = "http://" + uploadUrl + "/upload-anjuke";

            Dictionary<string, string> headers = new Dictionary<string, string>();
            string referer = "http://pages.anjukestatic.com/swf/uploadify-2.1.0/uploadify-allowdomainguowei4.swf";
            string data = base.UploadImage(img, lstValues, headers, url, referer, "file", "application/octet-stream");

            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    string jsonData = data.Replace("&quot;", "\"");
                    // Before decoding, one fixed fragment of the reply is replaced by a longer one
                    // whose declared length changes from 20 to 23, keeping the embedded serialized
                    // text consistent with its stated length.
                    jsonData = jsonData.Replace("s:20:\\\"CASIO COMPUTER CO.,L", "s:23:\\\"CASIO COMPUTER CO.，LTD.");
                    Hashtable jsonTable = JSON.JsonDecode(jsonData) as Hashtable;
                    if (jsonTable["status"].ToString() == "ok")
                    {
                        string strHidName = null;
                        string strPxName = null;
                        // Indoor, subdivision and default images map to the room, comm and model
                        // prefixes. Any other type leaves strHidName null, so TryGetValue throws;
                        // the catch logs it and such an image adds no fields.
                        switch (img.ImageType)
                        {
                            // 室内
                            case HouseImageEnum.Indoor:
                                strHidName = "hidNewUpdRoom";
                                strPxName = "room";
                                break;
                            // 小区周边
                            case HouseImageEnum.Subdivision:
                                strHidName = "hidNewUpdComm";
                                strPxName = "comm";
                                break;
                            // 户型图
                            case HouseImageEnum.Default:
                                strHidName = "hidNewUpdModel";
                                strPxName = "model";
                                break;
                        }

                        Hashtable imgInfo = jsonTable["image"] as Hashtable;

                        TextField defaultImgField = housePage.GetFieldByName("defaultImgID");

                        int iCount = 0;
                        // Each type's counter starts at 1 the first time the type appears and
                        // numbers dropDesc fields for non-indoor images: the first two model
                        // images get dropDesc[1] and dropDesc[2].
                        if (!dictImageCount.TryGetValue(strHidName, out iCount))
                        {
                            dictImageCount[strHidName] = 1;
                            iCount = 0;
                        }

                        // 先做最简单的处理，只能上传10张，每张图片的标题和说明用图片文字代替
                        string strTitle = string.Empty;
                        // Only indoor images get a description, taken from the image title, while
                        // strTitle stays empty for every image.
                        string strDesc = string.Empty;
                        if (!string.IsNullOrEmpty(img.Title))
                        {
                            if (img.ImageType == HouseImageEnum.Indoor)
                            {
                                strDesc = img.Title;
                            }
                        }
                        // The pipe-separated value holds the title joined to the id, a preview
                        // address on the numbered image host, an empty field, the host, the exif
                        // value, and then width, height and size, which appear twice.
                        string tValue = string.Format(
                            "{0}{1}|http://pic{2}.ajkimg.com/display/{3}/100x75.jpg||{4}|{2}|{5}|{6}|{7}|{8}|{6}|{7}|{8}",
                            new object[]
                                {
                                    strTitle, imgInfo["id"].ToString(), imgInfo["host"].ToString(), imgInfo["hash"].ToString(),
                                    string.Empty, imgInfo["exif"], imgInfo["width"].ToString(), imgInfo["height"].ToString(),
                                    imgInfo["size"].ToString()
                                }
                            );
                        TextField newupd = new TextField("newupd" + strPxName + "[]", tValue);
                        TextField pxVal = new TextField(strPxName + "order[]", imgInfo["id"].ToString());

                        housePage.AddField(newupd);
                        housePage.AddField(pxVal);
                        if (defaultImgField == null || string.IsNullOrEmpty(defaultImgField.FieldValue))
                        {
                            housePage.SetValue("defaultImgID", imgInfo["id"].ToString());
                        }

                        // 添加室内图的标题和说明
                        if (img.ImageType == HouseImageEnum.Indoor)
                        {
                            // Indoor descriptions are keyed by image id, with three fields
                            // carrying the same text.
                            TextField title = new TextField("txtdesc[" + imgInfo["id"].ToString() + "]", strDesc);
                            housePage.AddField(title);

                            TextField desc = new TextField("dropDesc[" + imgInfo["id"].ToString() + "]", strDesc);
                            housePage.AddField(desc);

                            TextField customDesc = new TextField("customDes[" + imgInfo["id"].ToString() + "]", strDesc);
                            housePage.AddField(customDesc);
                        }
                        else
                        {
                            TextField desc = new TextField("dropDesc[" + dictImageCount[strHidName].ToString() + "]", string.Empty);
                            housePage.AddField(desc);
                        }

                        // The counter is incremented after use, so the next image of this type
                        // gets the following number.
                        dictImageCount[strHidName] = dictImageCount[strHidName] + 1;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error("Anjuke.PostImageEx.SetCallback error", ex);
                }
            }
            UploadImageCallback();
        }

        /// <summary>
        /// Resolves the community for the first-step form. The sale-style path (or isCheckType)
        /// searches the community iframe list or the txtCommunity JSON, exact match first and then
        /// partial. On a miss, one city retries with a shorter name and other cities try to add the
        /// community. The rent path reads the autocomplete service from the page. Success continues
        /// to WriteForm or WriteRentForm.
        /// </summary>
        private void PostSellNavedCallback(bool isCheckType)
        {
            if (CurrentHouseData.DataType == HouseDataType.Sell || isCheckType)
            {
                HtmlElement ele = houseDoc.GetElementById("ifrCommunityList");
                string url = null;
                strCommunityId = null;
                string body = null;
                if (ele != null)
                {
                    url = ele.GetAttributeString("title", string.Empty);
                    // The iframe's title attribute holds the list URL, to which QQkwZ and the
                    // URL-encoded name are appended. The current page is sent as referer.
                    body = base.PostHelper.DownloadString(url + "QQkwZ" + HttpUtility.UrlEncode(curAreaName), base.PostHelper.Url);
                    if (!string.IsNullOrEmpty(body))
                    {
                        HtmlDocument doc = HtmlDocument.Create(body);
                        List<HtmlElement> spans = doc.GetElementsByTagName("span");
                        List<string[]> communities = new List<string[]>(spans.Count);
                        foreach (HtmlElement span in spans)
                        {
                            if (!string.IsNullOrEmpty(span.GetAttributeString("onclick", string.Empty)))
                            {
                                string onclickBody = span.GetAttributeString("onclick", string.Empty);
                                // Each clickable span's onclick arguments become one entry. An
                                // entry needs more than three arguments, with the name first and
                                // the id second.
                                string[] arr = HouseHelper.Instance.ParseJsParam(onclickBody, '\'');
                                communities.Add(arr);
                            }
                        }
                        foreach (string[] arr in communities)
                        {
                            // arr.Length is tested before arr[0] is read, so an onclick with no
                            // quoted arguments is skipped. Both names are compared lowercased.
                            if (arr.Length > 3 && arr[0].ToLower() == curAreaName.ToLower())
                            {
                                // There is no break here, so the last exact match wins.
                                strCommunityId = arr[1];
                            }
                        }
                        // An id of "0" counts as not found, both here and in the checks below.
                        if (string.IsNullOrEmpty(strCommunityId) || strCommunityId == "0")
                        {
                            foreach (string[] arr in communities)
                            {
                                if (arr.Length > 3 && arr[0].IndexOf(curAreaName, StringComparison.InvariantCultureIgnoreCase) > -1)
                                {
                                    curAreaName = arr[0];// 更新小区的名称
                                    strCommunityId = arr[1];
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without the iframe, the txtCommunity element must exist, and the kw=name
                    // form is posted to its url attribute, which returns JSON under comminfo.
                    ele = houseDoc.GetElementById("txtCommunity");
                    url = ele.GetAttributeString("url", string.Empty);
                    HousePostWebPage p = new HousePostWebPage();
                    p.SetValue("kw", curAreaName);
                    base.PostHelper.PostForm(url, p, ref body);
                    if (!string.IsNullOrEmpty(body))
                    {
                        Hashtable jsonTable = JSON.JsonDecode(body) as Hashtable;
                        if (jsonTable != null && jsonTable.Contains("comminfo"))
                        {
                            ArrayList arr = jsonTable["comminfo"] as ArrayList;
                            if (arr != null)
                            {
                                List<Hashtable> lst = new List<Hashtable>();
                                foreach (var i in arr)
                                {
                                    Hashtable ht = i as Hashtable;
                                    lst.Add(ht);
                                    if (ht["commname"].ToString() == curAreaName)
                                    {
                                        strCommunityId = ht["commid"].ToString();
                                        break;
                                    }
                                }
                                if (string.IsNullOrEmpty(strCommunityId) || strCommunityId == "0")
                                {
                                    foreach (Hashtable ht in lst)
                                    {
                                        if (ht["commname"].ToString().ContainsString(curAreaName))
                                        {
                                            strCommunityId = ht["commid"].ToString();
                                            curAreaName = ht["commname"].ToString();
                                            break;
                                        }
                                    }
                                }
                                // The final fallback takes the first suggestion even when its name
                                // is unrelated, and curAreaName is replaced with that suggestion's
                                // name.
                                if (string.IsNullOrEmpty(strCommunityId) || strCommunityId == "0")
                                {
                                    if (lst.Count > 0)
                                    {
                                        strCommunityId = lst[0]["commid"].ToString();
                                        curAreaName = lst[0]["commname"].ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(strCommunityId) || strCommunityId == "0")
                {
                    // In the city named here, the name is shortened from the end and the whole
                    // search repeats: ABCD tries ABC, then AB, then A. After that, AreaError is
                    // reported.
                    if (HouseGlobal.CurrentUser.City == "北京")
                    {
                        if(curAreaName.Length > 1)
                        {
                            curAreaName = curAreaName.Substring(0, curAreaName.Length - 1);
                            this.PostSellNavedCallback(isCheckType);
                        }
                        else
                        {
                            base.PostNext(StringResource.AreaError);
                        }
                    }
                    else
                    {
                        // Other cities fill the add-community page. The block is chosen by Wymc,
                        // the area list is loaded for that block, and the area is chosen by
                        // CommName; a missing area ends with a does-not-exist message. Even a
                        // successful add goes to PostNext, because the new community awaits
                        // review.
                        string addCommunityUrl = "http://my.anjuke.com/user/brokeraddcommumity/";
                        body = base.PostHelper.DownloadString(addCommunityUrl);
                        if (string.IsNullOrEmpty(body))
                        {
                            base.PostNext("添加小区失败，请确认小区是否存在");
                        }
                        else
                        {
                            HousePostWebPage addCommunityPage = HousePostWebPage.Create(body);
                            TextField tfArea = addCommunityPage.GetFieldByName("BlockId");
                            if (tfArea != null)
                            {
                                List<HtmlElement> options = tfArea.Ele.GetElementsByTagName("option");
                                // options.Count - 1 is passed as the fallback index, pointing at
                                // the last option.
                                addCommunityPage.SetSelectByText(tfArea.Ele, CurrentHouseData.Wymc, options.Count - 1);
                                string areaId = tfArea.FieldValue;
                                string areaListHtml = base.PostHelper.DownloadString("http://my.anjuke.com/user/brokeraddcommumity/?operate=arealist&tmp=" + _ran.Next().ToString() + "&BlockId=" + areaId);
                                if (!string.IsNullOrEmpty(areaListHtml))
                                {
                                    HtmlDocument areaDoc = HtmlDocument.Create(areaListHtml);
                                    HtmlElement areaEle = areaDoc.GetElementById("AreaCode");
                                    if (areaEle != null)
                                    {
                                        TextField field = TextField.Create(areaEle);
                                        addCommunityPage.AddField(field);
                                        addCommunityPage.SetSelectByText(areaEle, CurrentHouseData.CommName, 0);
                                        if (string.IsNullOrEmpty(field.FieldValue))
                                        {
                                            base.PostNext("安居客  " + CurrentHouseData.Wymc + "-" + CurrentHouseData.CommName + " 不存在，无法添加小区");
                                            return;
                                        }
                                    }
                                }
                                addCommunityPage.GetFieldByName("CommName").FieldValue = CurrentHouseData.AreaName;
                                addCommunityPage.GetFieldByName("CommLocal").FieldValue = CurrentHouseData.Address;
                                base.PostHelper.PostForm("http://my.anjuke.com//user/brokeraddcommumity/", addCommunityPage, ref body);
                                if (!string.IsNullOrEmpty(body))
                                {
                                    if (body.Contains("添加成功"))
                                    {
                                        base.PostNext("添加小区[" + CurrentHouseData.AreaName + "]成功，但小区未审核，信息无法发布");
                                        return;
                                    }
                                }
                                base.PostNext("添加小区失败，请确认小区是否存在");
                            }
                            else
                            {
                                base.PostNext("该城市不允许添加小区，请确认小区是否存在");
                            }
                        }
                    }
                }
                else
                {
                    WriteForm();
                }
            }
            else
            {
                // The autocomplete service URL and city id are scraped from the page script, each
                // under two spellings, and the URL has a fixed fallback. Only a missing city id
                // can therefore stop this branch.
                string url = null;
                string cityId = null;
                CrawlHelper.TrySubString(curBody, "serviceUrl:\"", "\"", ref url);
                CrawlHelper.TrySubString(curBody, "cityid:'", "'", ref cityId);
                if (string.IsNullOrEmpty(url))
                {
                    CrawlHelper.TrySubString(curBody, "url: \"", "\"", ref url);
                }
                if (string.IsNullOrEmpty(url))
                {
                    url = "http://my.anjuke.com/zufang/ajax/autocommlist/";
                }
                if (string.IsNullOrEmpty(cityId))
                {
                    CrawlHelper.TrySubString(curBody, "cid: ", ",", ref cityId);
                }
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(cityId))
                {
                    base.PostNext("查找小区信息失败.");
                }
                else
                {
                    // Queries by the UTF-8 encoded name for the first page of up to 10
                    // suggestions, with the other parameters sent as fixed values.
                    url = url + "?q=" + HttpUtility.UrlEncode(curAreaName, Encoding.UTF8) + "&p=0&limit=10&timestamp=1376509929665&cityid=" + cityId + "&v=b_publish_hp";

                    string arg = null;

                    string configBody = null;
                    // The dontEscape constructor keeps the already encoded query text exactly as
                    // built.
                    Uri uri = new Uri(url, true);
                    base.PostHelper.DownloadString(uri, base.CurUrl, null, ref configBody, ref arg);
                    Hashtable jsonTable = JSON.JsonDecode(configBody) as Hashtable;
                    bool filled = false;
                    if (jsonTable != null && jsonTable.ContainsKey("suggestions"))
                    {
                        ArrayList arrCommIds = jsonTable["commids"] as ArrayList;
                        ArrayList arrAreaIds = jsonTable["areaids"] as ArrayList;
                        ArrayList arrBlockIds = jsonTable["blockids"] as ArrayList;
                        ArrayList arrNames = jsonTable["suggestions"] as ArrayList;
                        string name = null;
                        if (arrNames.Count > 0)
                        {
                            filled = true;
                            int index = 0;
                            int inputIndex = 0;
                            // Each suggestion is HTML: the name is the text before the first '<',
                            // and the address sits between the first '>' and the next '<'.
                            // "Park<span>12 Road</span>" gives name Park and address "12 Road".
                            // The first suggestion is the default, and an exact AreaName match
                            // replaces it, its index selecting the parallel commids, areaids and
                            // blockids entries.
                            foreach (var i in arrNames)
                            {
                                string suggestion = i.ToString().Substring(0, i.ToString().IndexOf('<'));
                                if (string.IsNullOrEmpty(name))
                                {
                                    name = suggestion;
                                }
                                if (CurrentHouseData.AreaName == suggestion)
                                {
                                    name = suggestion;
                                    index = inputIndex;
                                    break;
                                }
                                inputIndex++;
                            }
                            housePage.SetValue("commname", name);
                            housePage.SetValue("selected_commname", name);
                            housePage.SetValue("commid", arrCommIds[index].ToString());

                            string address = null;
                            CrawlHelper.TrySubString(arrNames[index].ToString(), ">", "<", ref address);

                            string area_id = arrAreaIds[index].ToString();
                            string block_id = arrBlockIds[index].ToString();
                            // commdebug joins commid, area, block, name and address between
                            // asterisks, for example *11*22*33*Park*12 Road*.
                            housePage.SetValue("commdebug", "*" + arrCommIds[index].ToString() + "*" + area_id + "*" + block_id + "*" + name + "*" + address + "*");
                            housePage.SetValue("areaid", area_id);
                            housePage.SetValue("blockid", block_id);
                            housePage.SetValue("address", address);
                        }
                    }
                    // With no suggestion, the community is sent as a new name with an empty
                    // commid. The area comes from the area list by Wymc with 1 as the fallback
                    // index, and the block from the list fetched for that area.
                    if (!filled)
                    {
                        string area_id = this.GetDropdownList("selectBox_ul_areaid", CurrentHouseData.Wymc, 1);
                        housePage.SetValue("commname", CurrentHouseData.AreaName);
                        housePage.SetValue("selected_commname", CurrentHouseData.AreaName);
                        housePage.SetValue("commid", string.Empty);
                        housePage.SetValue("commdebug", string.Empty);
                        housePage.SetValue("areaid", area_id);

                        string blockBody = base.PostHelper.DownloadString("http://my.anjuke.com/zufang/ajax/get_block/?flg=agent-li-hp&areaid=" + area_id + "&cityid=" + cityId + "&diff=1&time=0.7891375164035708");
                        string block_id = string.Empty;
                        if (!string.IsNullOrEmpty(blockBody))
                        {
                            HtmlDocument doc = HtmlDocument.Create(blockBody);
                            // rentDoc is set before the lookup so GetDropdownList searches the
                            // fetched block list first.
                            rentDoc = doc;
                            block_id = this.GetDropdownList("selectBox_ul_blockid", CurrentHouseData.CommName, 1);
                        }
                        housePage.SetValue("blockid", block_id);
                        housePage.SetValue("address", CurrentHouseData.Address);

                        filled = true;
                    }
                    if (filled)
                    {
                        WriteRentForm();
                    }
                    else
                    {
                        base.PostNext(StringResource.AreaError);
                    }
                }
            }
        }

        /// <summary>
        /// For sales, creates up to three area tags from the comma-separated RDQY value, one
        /// request each with tag type 2 and the community id. Returned TagId values are
        /// comma-joined into commtag, and empty replies or replies without a TagId are skipped. It
        /// needs strCommunityId from PostSellNavedCallback.
        /// </summary>
        private void AddAreaTag()
        {
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                if (string.IsNullOrEmpty(CurrentHouseData.RDQY)) return;
                string[] arr = CurrentHouseData.RDQY.Split(',');
                int count = Math.Min(arr.Length, 3);

                string commTags = string.Empty;

                for (int i = 0; i < count; i++)
                {
                    string tagUrl = @"http://my.anjuke.com/ajax/privatetag/W0QQactZaddQQrdZ" + _ran.Next().ToString() + @"QQtagnameZ" +
                        HttpUtility.UrlEncode(arr[i]) + @"QQtagtypeZ2QQcommidZ" + strCommunityId;

                    // This local dictionary shadows the heads field, so these requests send only
                    // the XMLHttpRequest header.
                    Dictionary<string, string> heads = new Dictionary<string, string>();
                    heads["x-requested-with"] = "XMLHttpRequest";

                    string arg = null;
                    string tagBody = null;
                    base.PostHelper.DownloadString(tagUrl, base.CurUrl, heads, ref tagBody, ref arg);
                    if (!string.IsNullOrEmpty(tagBody))
                    {
                        string tagid = null;
                        // The id is read as the raw text between TagId":" and the next quote,
                        // without JSON decoding.
                        if (CrawlHelper.TrySubString(tagBody, "TagId\":\"", "\"", ref tagid))
                        {
                            if (commTags.Length > 0)
                                commTags += "," + tagid;
                            else
                                commTags = tagid;
                        }
                    }
                }
                housePage.SetValue("commtag", commTags);
            }
        }

        /// <summary>
        /// Mirrors AddAreaTag for the Traffic value, using tag type 1 and writing the joined ids to
        /// protag. A Traffic value of "a,b,c,d" sends only a, b and c.
        /// </summary>
        private void AddTag()
        {
            if (CurrentHouseData.DataType == HouseDataType.Sell)
            {
                if (string.IsNullOrEmpty(CurrentHouseData.Traffic)) return;
                string[] arr = CurrentHouseData.Traffic.Split(',');
                int count = Math.Min(arr.Length, 3);
                string proTags = string.Empty;

                for (int i = 0; i < count; i++)
                {
                    string tagUrl = @"http://my.anjuke.com/ajax/privatetag/W0QQactZaddQQrdZ" + _ran.Next().ToString() + @"QQtagnameZ" +
                        HttpUtility.UrlEncode(arr[i]) + @"QQtagtypeZ1QQcommidZ" + strCommunityId;

                    Dictionary<string, string> heads = new Dictionary<string, string>();
                    heads["x-requested-with"] = "XMLHttpRequest";

                    string arg = null;
                    string tagBody = null;
                    base.PostHelper.DownloadString(tagUrl, base.CurUrl, heads, ref tagBody, ref arg);
                    if (!string.IsNullOrEmpty(tagBody))
                    {
                        string tagid = null;
                        if (CrawlHelper.TrySubString(tagBody, "TagId\":\"", "\"", ref tagid))
                        {
                            if (proTags.Length > 0)
                                proTags += "," + tagid;
                            else
                                proTags = tagid;
                        }
                    }
                }
                housePage.SetValue("protag", proTags);
            }
        }

        /// <summary>
        /// Reads the mobile number shown in wj_usemobile on the broker info page and returns the
        /// base check's verdict. A page without that element counts as passing.
        /// </summary>
        private bool CheckMobile()
        {
            string body = base.PostHelper.DownloadString("http://my.anjuke.com/user/broker/brokerinfo");
            HtmlDocument doc = HtmlDocument.Create(body);
            HtmlElement ele = doc.GetElementById("wj_usemobile");
            if (ele != null)
            {
                string mobile = ele.Text.Trim();
                return base.CheckMobileNo(mobile);
            }
            return true;
        }

        private void GetImageUrl()
        {
            //码放图片的路径是从HTML中获得的图片路径
            string imgUrl = "/user/broker/property/v43369.png";
            // Requests one image: the first form image whose src contains the property v-path, or
            // else a fixed path, resolved against CurUrl. The reply is discarded, so only the
            // request itself has an effect.
            foreach (HtmlElement img in housePage.Form.GetElementsByTagName("img"))
            {
                string str = img.GetAttributeString("src", string.Empty);
                if (str.IndexOf("user/broker/property/v") > -1)
                {
                    imgUrl = str;
                    break;
                }
            }
            imgUrl = HousePostBase.GetContextUrl(base.CurUrl, imgUrl);
            base.PostHelper.DownloadString(imgUrl, base.CurUrl);
        }

        /// <summary>
        /// Fills the sale-style first-step form: community fields first, then each row by its label
        /// text, then tags, upload flags and the explanation, and posts the result to firstUrl. A
        /// reply mentioning the layout or indoor image upload moves on to UploadImage() with the
        /// next form; any other reply becomes an error message.
        /// </summary>
        private void WriteForm()
        {
            List<HtmlElement> lstTr = housePage.Form.GetElementsByTagName("tr");
            housePage.SetValue("commname", curAreaName);
            housePage.SetValue("commid", strCommunityId);
            housePage.SetValue("hidCommunityID", strCommunityId);
            housePage.SetValue("selected_commname", curAreaName);
            // With fewer than 5 tr rows, the form uses dl.group blocks instead, and the
            // hidact=save and step=step2 values are added.
            if (lstTr.Count < 5)
            {
                lstTr.Clear();
                List<HtmlElement> groupDls = housePage.Form.GetElementsByTagName("dl");
                foreach (HtmlElement ele in groupDls)
                {
                    if (ele.CssClass.EqualsString("group"))
                    {
                        lstTr.Add(ele);
                    }
                }
                housePage.SetValue("hidact", "save");
                housePage.SetValue("step", "step2");
            }
            // Row text is matched in branch order, and the first label found handles the row, so a
            // row with several labels is filled once.
            foreach (HtmlElement dd in lstTr)
            {
                string body = dd.Text;
                if (!string.IsNullOrEmpty(body))
                {
                    // A row with both the record-number and community-name labels is skipped, so
                    // neither branch fills its first input.
                    if (body.Contains("备案编号：") && body.Contains("小区名称："))
                    {
                        continue;
                    }
                    if (body.Contains("房屋类型："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedRadioByParentText(lstInputs[0], CurrentHouseData.SubTypeName, 2);
                    }
                    else if (body.Contains("备案编号："))
                    {
                        if (!string.IsNullOrEmpty(CurrentHouseData.HouseCode))
                        {
                            // Record numbers of three characters or fewer are left unfilled.
                            if (CurrentHouseData.HouseCode.Length > 3)
                            {
                                List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                                housePage.SetFieldValue(lstInputs[0], CurrentHouseData.HouseCode);
                            }
                        }
                    }
                    else if (body.Contains("小区名称：") || body.Contains("小区："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        // The community input and hidCommunityName both get curAreaName, which may
                        // already carry the site's spelling from the search.
                        housePage.SetFieldValue(lstInputs[0], curAreaName);
                        housePage.SetValue("hidCommunityName", curAreaName);
                    }
                    else if (body.Contains("楼层："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (body.Contains("产证面积：") || body.Contains("建筑面积："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.BuildArea.ToString());
                    }
                    else if (body.Contains("房型："))
                    {
                        housePage.SetValue("txtRoomNum", CurrentHouseData.HouseType.RoomCount.ToString());
                        housePage.SetValue("txtHallNum", CurrentHouseData.HouseType.OfficeCount.ToString());
                        housePage.SetValue("txtToiletNum", CurrentHouseData.HouseType.ToiletCount.ToString());
                    }
                    else if (body.Contains("税费自理价") || body.Contains("售价：") || body.Contains("租金：") || body.Contains("价格："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.Price.ToString());
                    }
                    else if (body.Contains("最低首付："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        // The minimum down payment is 30% of the price with one decimal: 250 gives
                        // "75.0".
                        housePage.SetFieldValue(lstInputs[0], (CurrentHouseData.Price*0.3f).ToString("F1"));
                    }
                    else if (body.Contains("付款方式："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.RentData.Payment.PayNum.ToString());
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.RentData.Payment.DepositNum.ToString());
                    }
                    else if (body.Contains("配置："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedCheckboxByParentText(lstInputs[0], CurrentHouseData.RentData.HouseHave);
                    }
                    else if (body.Contains("出租方式："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedRadioByParentText(lstInputs[0], CurrentHouseData.RentData.RentTypeString, 0);
                    }
                    else if (body.Contains("自定义编号："))
                    {
                        if (!string.IsNullOrEmpty(CurrentHouseData.UserDefineCode))
                        {
                            List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                            housePage.SetFieldValue(lstInputs[0], CurrentHouseData.UserDefineCode);
                        }
                    }
                    else if (body.Contains("建造年代："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        // The build-year row writes HouseAge into its second input and leaves the
                        // first as it was.
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.HouseAge.ToString());
                    }
                    else if (body.Contains("房屋情况："))
                    {
                        List<HtmlElement> lstSelects = dd.GetElementsByTagName("select");

                        string strType = CurrentHouseData.SubTypeName;

                        // The three selects are, in fixed order, type, fitment and orientation,
                        // with fallback indexes 2, 2 and 9.
                        housePage.SetSelectByText(lstSelects[0], strType, 2);
                        housePage.SetSelectByText(lstSelects[1], CurrentHouseData.ShortFitmentType, 2);
                        housePage.SetSelectByText(lstSelects[2], CurrentHouseData.HouseOri, 9);
                    }
                    else if (body.Contains("装修情况："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedRadioByParentText(lstInputs[0], CurrentHouseData.ShortFitmentType);
                    }
                    else if (body.Contains("朝向："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedRadioByParentText(lstInputs[0], CurrentHouseData.HouseOri);
                    }
                    else if (body.Contains("租约："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SelectedRadioByParentText(lstInputs[0], CurrentHouseData.IsRent, 0);
                    }
                    else if (body.Contains("标题："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], HouseHelper.SubString(CurrentHouseData.Title, 30));
                    }
                    else if (body.Contains("产证满五："))
                    {
                        // isFullFive is removed and then set again to 1 or 0 from IsOverFiveYear;
                        // isOnly below gets the same treatment with a fixed 0.
                        housePage.Remove("isFullFive");
                        housePage.SetValue("isFullFive", CurrentHouseData.IsOverFiveYear ? "1" : "0");
                    }
                    else if (body.Contains("唯一住房："))
                    {
                        housePage.Remove("isOnly");
                        housePage.SetValue("isOnly", "0");
                    }
                    else if (body.Contains("描述："))
                    {
                        List<HtmlElement> lstInputs = dd.GetElementsByTagName("textarea");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.Content);
                    }
                }
            }

            // The tag calls need strCommunityId and must run before the post, because they set
            // commtag and protag on housePage.
            AddAreaTag();
            AddTag();

            housePage.SetValue("UploadPic", "1");
            housePage.SetValue("chkUploadPic", "1");
            // A fixed image is requested for sale or rent, and GetImageUrl requests another. The
            // first reply is overwritten by the post reply that follows.
            string imgUrl = CurrentHouseData.DataType == HouseDataType.Sell ? "http://my.anjuke.com/user/broker/property/v7689.jpg" : "http://my.anjuke.com/user/broker/property/v23540.png";
            string imgBody = base.PostHelper.DownloadString(imgUrl);
            GetImageUrl();
            housePage.SetValue("txtExplain", CurrentHouseData.Content);
            base.PostHelper.PostForm(firstUrl, firstUrl, housePage, null, ref imgBody);

            if (!string.IsNullOrEmpty(imgBody))
            {
                // The next page is recognised by the image-upload phrases. Its URL becomes
                // secondUrl, fullDoc keeps the whole page for the script parse, and the form at
                // index 1 becomes the new housePage.
                if (imgBody.Contains("上传房型图") || imgBody.Contains("室内图"))
                {
                    secondUrl = base.PostHelper.Url;
                    fullDoc = HtmlDocument.Create(imgBody);
                    houseDoc = HtmlDocument.Create(HousePostWebPage.GetFormHtmlByIndex(imgBody, 1));
                    housePage = new HousePostWebPage(houseDoc.GetElementsByTagName("form")[0]);
                    this.UploadImage();
                }
                else
                {
                    LogManager.Error(Tag + ".WriteForm:" + imgBody);
                    string err = null;

                    // Error text search order: the text of the first alert('...'), a div with
                    // class catcheror, a spmust span near an imgwrong image, the quota phrase, and
                    // finally the generic form error.
                    CrawlHelper.TrySubString(imgBody, "alert('", "'", ref err);

                    if (string.IsNullOrEmpty(err))
                    {

                        HtmlDocument doc = HtmlDocument.Create(imgBody);
                        foreach (HtmlElement div in doc.GetElementsByTagName("div"))
                        {
                            if (div.CssClass == "catcheror")
                            {
                                err = div.Text.Trim();
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(err))
                        {
                            foreach (HtmlElement img in doc.GetElementsByTagName("img"))
                            {
                                string str = img.GetAttributeString("class", string.Empty);
                                if (!string.IsNullOrEmpty(str) && str.ToLower() == "imgwrong")
                                {
                                    HtmlElement parent = img.Parent.Parent;
                                    foreach (HtmlElement spanEle in parent.GetElementsByTagName("span"))
                                    {
                                        str = spanEle.GetAttributeString("class", string.Empty);
                                        if (!string.IsNullOrEmpty(str) && str.ToLower() == "spmust")
                                        {
                                            if (!string.IsNullOrEmpty(spanEle.Text))
                                            {
                                                err = spanEle.Text.Trim();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(err) && imgBody.Contains("已达到上限"))
                    {
                        err = "房源发布量已达到上限，请删除部分旧房源，以便发布新房源";
                    }

                    if (string.IsNullOrEmpty(err))
                    {
                        err = StringResource.FormError;
                    }

                    base.PostNext(err);
                }
            }
            else
            {
                base.DoNext();
            }
        }

        /// <summary>
        /// Fills the rent form row by row from tr labels, using the custom lists through
        /// GetDropdownList for condition, shared room and payment terms. It then sets the title
        /// (cut to 30) and the description and hands over to UploadImage(curBody), which uploads
        /// the images and submits.
        /// </summary>
        private void WriteRentForm()
        {
            List<HtmlElement> trs = housePage.Form.GetElementsByTagName("tr");
            foreach (HtmlElement tr in trs)
            {
                string body = tr.Text;
                if (!string.IsNullOrEmpty(body))
                {
                    if (body.Contains("出租方式："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        housePage.SelectRadioByNextText(lstInputs[0], CurrentHouseData.RentData.RentTypeString, 0);
                    }
                    else if (body.Contains("整套户型："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.HouseType.RoomCount.ToString());
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.HouseType.OfficeCount.ToString());
                        housePage.SetFieldValue(lstInputs[2], CurrentHouseData.HouseType.ToiletCount.ToString());
                    }
                    else if (body.Contains("楼层："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.HouseFloor.ProFloor.ToString());
                        housePage.SetFieldValue(lstInputs[1], CurrentHouseData.HouseFloor.FloorNum.ToString());
                    }
                    else if (body.Contains("房屋情况："))
                    {
                        // Fallback indexes 3, 2 and 2 apply when the type, fitment or orientation
                        // text matches no list item.
                        string protype = this.GetDropdownList("selectBox_ul_protype", CurrentHouseData.SubTypeName, 3);
                        string fitment = this.GetDropdownList("selectBox_ul_fitment", CurrentHouseData.ShortFitmentType, 2);
                        string toward = this.GetDropdownList("selectBox_ul_toward", CurrentHouseData.HouseOri, 2);
                        housePage.SetValue("protype", protype);
                        housePage.SetValue("fitment", fitment);
                        housePage.SetValue("toward", toward);

                    }
                    else if (body.Contains("出租间："))
                    {
                        // The shared-room type is fixed to the single-room item, with the first
                        // item as fallback.
                        string sharetype = this.GetDropdownList("selectBox_ul_sharetype", "单间", 0);
                        string hezutoward = this.GetDropdownList("selectBox_ul_hezutoward", CurrentHouseData.RentData.Orientation, 2);
                        housePage.SetValue("sharetype", sharetype);
                        housePage.SetValue("hezutoward", hezutoward);
                    }
                    else if (body.Contains("面积："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        // Area is posted as an integer with the fraction dropped: 89.7 gives 89.
                        housePage.SetFieldValue(lstInputs[0], ((int)CurrentHouseData.BuildArea).ToString());
                    }
                    else if (body.Contains("租金："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        housePage.SetFieldValue(lstInputs[0], CurrentHouseData.Price.ToString());
                        // The payment term is fixed to the pay-three-deposit-one item, with the
                        // first item as fallback, and written into the row's second input.
                        string paymoneynum = this.GetDropdownList("selectBox_ul_paymoneynum", "付3押1", 0);
                        housePage.SetFieldValue(lstInputs[1], paymoneynum);
                    }
                    else if (body.Contains("配置："))
                    {
                        List<HtmlElement> lstInputs = tr.GetElementsByTagName("input");
                        housePage.SelectedCheckboxByNextText(lstInputs[0], CurrentHouseData.RentData.HouseHave);
                    }
                }
            }
            housePage.SetValue("title", CrawlHelper.SubString(CurrentHouseData.Title, 30));
            housePage.SetValue("descript", CurrentHouseData.Content);
            this.UploadImage(curBody);
        }

        /// <summary>
        /// Returns the part of the element id after its last underscore, so li_protype_3 gives "3".
        /// An id with no underscore gives null.
        /// </summary>
        private string GetElementValue(HtmlElement ele)
        {
            string strId = null;
            string id = ele.Id;
            int index = id.LastIndexOf('_');
            if (index > -1)
            {
                index++;
                strId = id.Substring(index);
            }
            return strId;
        }

        /// <summary>
        /// Finds list id in rentDoc, then houseDoc, then curDoc, and picks an item: one whose text
        /// equals text, else a ContainsString match scanned from the last item, else the one at
        /// defIndex (the first item if out of range). It returns that item's id suffix, or null
        /// when nothing matched and defIndex is -1. The list must exist in one of the three
        /// documents.
        /// </summary>
        private string GetDropdownList(string id, string text, int defIndex = -1)
        {
            string value = null;

            HtmlElement list = null;
            if (this.rentDoc != null)
            {
                list = this.rentDoc.GetElementById(id);
            }
            if (list == null)
            {
                list = this.houseDoc != null ? this.houseDoc.GetElementById(id) : null;
            }
            if (list == null)
            {
                list = this.curDoc.GetElementById(id);
            }

            List<HtmlElement> lis = list.GetElementsByTagName("li");

            bool found = false;
            foreach (HtmlElement li in lis)
            {
                if (CrawlHelper.EqualsString(text, li.Text))
                {
                    found = true;
                    value = this.GetElementValue(li);
                    break;
                }
            }
            if (!found)
            {
                // The backward scan means that among several partial matches, the last item in the
                // list wins.
                for (int i = lis.Count - 1; i > -1; i--)
                {
                    HtmlElement li = lis[i];
                    if (CrawlHelper.ContainsString(text, li.Text))
                    {
                        value = this.GetElementValue(li);
                        found = true;
                        break;
                    }
                }
            }
            if (!found && defIndex > -1)
            {
                HtmlElement li = defIndex < lis.Count ? lis[defIndex] : lis[0];
                value = this.GetElementValue(li);
            }
            return value;
        }

        /// <summary>
        /// Walks four manage-list pages for the deal type. On each page whose form (index 2) has an
        /// rproid[] field, it ticks that field with the listing id and posts hide, except on the
        /// last page, which posts delete. Success is reported through ItemPostStop whatever the
        /// replies were.
        /// </summary>
        protected override void DeleteHouseData()
        {
            // CurDataRefId from the base is the site's id of the listing to remove.
            string houseId = base.CurDataRefId;

            string[] sellArr = new string[] { "W0QQactZsale", "W0QQactZsaleQQcZ2", "W0QQactZsaleQQcZ1", "W0QQactZwhQQtZ1" };
            string[] rentArr = new string[] { "W0QQactZrent", "W0QQactZrentQQcZ2", "W0QQactZrentQQcZ1", "W0QQactZwhQQtZ2" };
            string[] arr = CurrentHouseData.DataType == HouseDataType.Sell ? sellArr : rentArr;
            int index = 0;

            foreach (string s in arr)
            {
                index++;
                string url = "http://my.anjuke.com/user/brokerpropmanage/" + s;
                string body = base.PostHelper.DownloadString(url);

                string formBody = HousePostWebPage.GetFormHtmlByIndex(body, 2);
                HousePostWebPage p = HousePostWebPage.Create(formBody);
                if (p.GetFieldByName("rproid[]") != null)
                {
                    p.GetFieldByName("rproid[]").Checked = true;
                    p.GetFieldByName("rproid[]").FieldValue = houseId;
                    // index is incremented before use, so it runs 1 to 4, and only the fourth page
                    // sends delete.
                    p.GetFieldByName("action").FieldValue = index == arr.Length ? "delete" : "hide";
                    base.PostHelper.PostForm(GetContextUrl(url, p.Form.GetAttributeString("action", string.Empty)), url, p, null, ref body);
                }
            }
            base.ItemPostStop(new HousePostStatus(true, string.Empty));
        }
    }
}
