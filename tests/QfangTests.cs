using System.Collections.Specialized;
using System.Linq;
using SiteStub;
using Xunit;

namespace HouseClient.Tests
{
    // Qfang on the city site: the client user's city is not 深圳.
    public class QfangTests
    {
        /// <summary>
        /// cityId picks the city site. On a refusal this returns null and message holds the site's
        /// text.
        /// </summary>
        internal static HousePostBase Login(string cityId, string user, string password, out string message)
        {
            StandIn.Start();
            HousePostBase site = Program.CreateSite("qfang", cityId, user, password);
            return StandIn.Login(site, out message);
        }

        internal static HousePostBase LoggedIn(string cityId, string user, string password)
        {
            string message;
            HousePostBase site = Login(cityId, user, password, out message);
            Assert.True(site != null, message);
            return site;
        }

        internal static HousePostStatus Post(HousePostBase site, string listing)
        {
            HousePostStatus result = null;
            site.Post(StandIn.Listing(listing), status => result = status);
            return result;
        }

        private static HousePostStatus Delete(HousePostBase site, string listing, string refId)
        {
            HousePostStatus result = null;
            site.Delete(StandIn.Listing(listing), refId, status => result = status);
            return result;
        }

        [Fact]
        public void Login_BrokerGetsIn_WrongPasswordAndPersonalUserGetTheirMessages()
        {
            string message;
            Assert.NotNull(Login("shanghai", "qfbroker", "qfpass", out message));
            Assert.Null(Login("shanghai", "qfbroker", "wrong", out message));
            Assert.Equal("用户名或密码错误", message);
            Assert.Null(Login("shanghai", "qfperson", "qfpass", out message));
            Assert.Equal("您是个人用户，请注册经纪人账号", message);
            // xmbroker is registered in xiamen, so a login to the shanghai site is refused with a
            // message naming that city.
            Assert.Null(Login("shanghai", "xmbroker", "xmpass", out message));
            Assert.StartsWith("您的Q房网注册城市是[xiamen]，", message);
        }

        [Fact]
        public void CheckLogin_RightAfterLogin_IsTrue()
        {
            Assert.True(LoggedIn("shanghai", "qfbroker", "qfpass").CheckLogin());
        }

        [Fact]
        public void Post_SaleAndRent_AreHeldEnabledWithWhatWasPosted()
        {
            HousePostBase site = LoggedIn("shanghai", "qfbroker", "qfpass");
            HousePostStatus sale = Post(site, "qfang-sale.xml");
            Assert.True(sale.Success, sale.Message);
            Assert.Equal("http://shanghai.qfang.com/sale/" + sale.RefId, sale.Url);
            QfangListing held = QfangSite.Listing(sale.RefId);
            Assert.Equal("ENABLED", held.Status);
            Assert.Equal("SALE", held.BizType);
            Assert.Equal("美丽花园", held.Estate);
            Assert.Equal(new[] { "350", "89.5", "3", "2", "1", "美丽花园三房两厅南北通透" },
                new[] { "price", "area", "bedRoom", "livingRoom", "bathRoom", "title" }.Select(held.Field));
            Assert.Equal(new[] { "近地铁2号线", "公交站100米" }, held.SellingPoints);
            // Pictures are compared only by the kind before the first space, in upload order.
            Assert.Equal(new[] { "LIVINGROOM", "LAYOUT", "GARDEN" }, held.Pictures.Select(p => p.Split(' ')[0]));

            HousePostStatus rent = Post(site, "qfang-rent.xml");
            Assert.True(rent.Success, rent.Message);
            Assert.Equal("http://shanghai.qfang.com/rent/" + rent.RefId, rent.Url);
            held = QfangSite.Listing(rent.RefId);
            Assert.Equal(new[] { "ENABLED", "RENT", "中远两湾城", "6500", "2" },
                new[] { held.Status, held.BizType, held.Estate, held.Field("price"), held.Field("bedRoom") });
            Assert.Equal(new[] { "近地铁3号线" }, held.SellingPoints);
            // The rent fixture yields two living-room pictures, and both are kept.
            Assert.Equal(new[] { "LIVINGROOM", "LIVINGROOM", "LAYOUT", "GARDEN" }, held.Pictures.Select(p => p.Split(' ')[0]));
        }

        [Fact]
        public void Post_UnknownOrNoEstate_GivesAreaError()
        {
            HousePostBase site = LoggedIn("shanghai", "qfbroker", "qfpass");
            // No estate name: the garden search answers an error object without a data array.
            foreach (string name in new[] { "无此小区", string.Empty })
            {
                HouseData data = StandIn.Listing("qfang-sale.xml");
                data.AreaName = name;
                HousePostStatus result = null;
                site.Post(data, status => result = status);
                Assert.False(result.Success);
                Assert.Equal(StringResource.AreaError, result.Message);
            }
        }

        [Fact]
        public void Delete_PublishedListing_IsGone_AndAnIdNotHeldGivesTheSitesMessage()
        {
            HousePostStatus sale = Post(LoggedIn("shanghai", "qfbroker", "qfpass"), "qfang-sale.xml");
            Assert.True(sale.Success, sale.Message);

            // The delete runs on a second login. Deleting the same id again must fail with the
            // site's message.
            HousePostBase site = LoggedIn("shanghai", "qfbroker", "qfpass");
            HousePostStatus result = Delete(site, "qfang-sale.xml", sale.RefId);
            Assert.True(result.Success, result.Message);
            Assert.Null(QfangSite.Listing(sale.RefId));

            result = Delete(site, "qfang-sale.xml", sale.RefId);
            Assert.False(result.Success);
            Assert.Equal("房源不存在或已删除", result.Message);
        }
    }

    // Runs alone: the todgo path is chosen by the static HouseGlobal.CurrentUser.City, which every CreateSite sets.
    [CollectionDefinition("Qfang todgo", DisableParallelization = true)]
    public class QfangTodgoCollection
    {
    }

    // Qfang for a client user of 深圳: login and publishing go through todgo.
    [Collection("Qfang todgo")]
    public class QfangTodgoTests
    {
        private static HousePostBase LoggedInShenzhen()
        {
            // Settings and CurrentUser are saved first, so the finally block can restore them even
            // if the login fails. The returned site keeps using todgo after the restore, as the
            // tests below show.
            NameValueCollection settings = Program.Settings;
            HouseUser user = HouseGlobal.CurrentUser;
            Program.Settings = new NameValueCollection { { "City", "深圳" }, { "MobileNo", "13800138000" }, { "DisplayName", "张先生" } };
            try
            {
                return QfangTests.LoggedIn("shenzhen", "szbroker", "szpass");
            }
            finally
            {
                Program.Settings = settings;
                HouseGlobal.CurrentUser = user;
            }
        }

        [Fact]
        public void Login_ThroughTodgo_TakesTheEntryUrlsFromItsMenu()
        {
            HousePostBase site = LoggedInShenzhen();
            // The login must leave a todgo JSESSIONID cookie. After CheckLogin, PostHelper.Url is
            // the detail page taken from todgo's menu.
            Assert.NotNull(site.PostHelper.FindCookie("http://www.todgo.com/", "JSESSIONID"));
            Assert.True(site.CheckLogin());
            Assert.Equal("http://www.todgo.com/house/showHouseDetail.do?sid=1", site.PostHelper.Url);
        }

        [Fact]
        public void Post_ResidentialAndOffice_AreHeldPublishedWithTheirPictures()
        {
            HousePostBase site = LoggedInShenzhen();
            foreach (string listing in new[] { "qfang-sale.xml", "qfang-office.xml" })
            {
                HousePostStatus result = QfangTests.Post(site, listing);
                Assert.True(result.Success, listing + ": " + result.Message);
                Assert.Equal("http://www.todgo.com/house/publishManager.do?houseid=" + result.RefId, result.Url);
                QfangListing held = QfangSite.House(result.RefId);
                Assert.Equal("PUBLISHED", held.Status);
                if (listing == "qfang-sale.xml")
                {
                    Assert.Equal(new[] { "美丽花园", "sale", "350.5", "3", "住宅", "南北" },
                        new[] { held.Estate, held.BizType, held.Field("price"), held.Field("shi"), held.Field("zzlb"), held.Field("cx") });
                    // A residential post holds the picture kinds X, H and S in that order, while
                    // the office below holds only H and S.
                    Assert.Equal(new[] { "X", "H", "S" }, held.Pictures.Select(p => p.Split(' ')[0]));
                }
                else
                {
                    Assert.Equal(new[] { "卓越时代广场", "rent", "4", "纯写字楼", "甲级", "押二付三", "是" },
                        new[] { held.Estate, held.BizType, held.Field("wylx"), held.Field("xzllx"), held.Field("xzljb"), held.Field("zffs"), held.Field("kfg") });
                    Assert.Equal(new[] { "H", "S" }, held.Pictures.Select(p => p.Split(' ')[0]));
                }
            }
            HouseData halfYearly = StandIn.Listing("qfang-office.xml");
            // PayNum 6 with DepositNum 0 must map to 无押半年付 in zffs. The fixture's own payment maps
            // to 押二付三.
            halfYearly.RentData.Payment = new HousePayment { PayNum = 6, DepositNum = 0 };
            HousePostStatus status = null;
            site.Post(halfYearly, s => status = s);
            Assert.True(status.Success, status.Message);
            Assert.Equal("无押半年付", QfangSite.House(status.RefId).Field("zffs"));
        }
    }
}
