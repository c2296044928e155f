using System.Linq;
using SiteStub;
using Xunit;

namespace HouseClient.Tests
{
    // Anjuke: login and check; each publish job (10 s sleep each) in its own class so they run side by side.
    public class AnjukeTests
    {
        internal static HousePostBase Login(string password, out string message, bool checkMobile = false, string user = "ajkbroker")
        {
            StandIn.Start();
            HousePostBase site = Program.CreateSite("anjuke", "sh", user, password);
            // With checkMobile the site is asked to match the account against 13900000000. The
            // login test expects this to be refused with the CheckMobileInfo text, so ajkbroker
            // must be held with a different number.
            if (checkMobile)
            {
                site.IsCheckMobileNo = true;
                site.MobileNo = "13900000000";
            }
            return StandIn.Login(site, out message);
        }

        /// <summary>
        /// This always logs in with ajkpass, and user picks the account; ajknew is the account with
        /// no publishes left. change runs on the loaded HouseData before the post, so a test can
        /// alter a few fields without needing another fixture.
        /// </summary>
        internal static HousePostStatus Post(string listing, System.Action<HouseData> change = null, string user = "ajkbroker")
        {
            string message;
            HousePostBase site = Login("ajkpass", out message, false, user);
            Assert.True(site != null, message);
            HouseData data = StandIn.Listing(listing);
            if (change != null) change(data);
            HousePostStatus result = null;
            // result is null unless the callback runs before Post returns, and callers would then
            // fail when they read status.
            site.Post(data, status => result = status);
            return result;
        }

        internal static AnjukeListing Published(HousePostStatus status, string urlKind)
        {
            // Success is asserted first, so a failed post reports the site's message rather than a
            // URL mismatch.
            Assert.True(status.Success, status.Message);
            Assert.Equal("http://sh.anjuke.com/prop/" + urlKind + "/" + status.RefId, status.Url);
            return Anjuke.Find(status.RefId);
        }

        [Fact]
        public void Login_BrokerGetsInAndCheckIsTrue()
        {
            string message;
            HousePostBase site = Login("ajkpass", out message);
            Assert.True(site != null, message);
            Assert.True(site.CheckLogin());
        }

        [Fact]
        public void Login_WrongPasswordAndOtherMobile_GetTheirMessages()
        {
            string message;
            Assert.Null(Login("wrong", out message));
            Assert.Equal("用户名或密码不正确", message);
            // The password is right but checkMobile is set, so the login is refused with
            // CheckMobileInfo filled in with 安居客.
            Assert.Null(Login("ajkpass", out message, true));
            Assert.Equal(string.Format(StringResource.CheckMobileInfo, "安居客"), message);
        }
    }

    public class AnjukeSaleTests
    {
        [Fact]
        public void Sale_IsHeldWithFormTagsAndPictures()
        {
            AnjukeListing held = AnjukeTests.Published(AnjukeTests.Post("anjuke-sale.xml"), "view");
            Assert.Equal("sale", held.Kind);
            Assert.Equal("1001", held.PlaceId);
            // Form field names are paired with the expected values by position, so txtPrice must
            // be 1800, txtArea 180.5 and isFullFive 1.
            Assert.Equal(new[] { "1800", "180.5", "20", "40", "3", "2", "2", "2006", "1" },
                new[] { "txtPrice", "txtArea", "txtFloor", "txtAllFloor", "txtRoomNum", "txtHallNum", "txtToiletNum", "txtBuildYear", "isFullFive" }
                .Select(n => held[n]));
            Assert.Equal("汤臣一品 江景三房 精装修 满五唯一", held.Title);
            Assert.Equal(new[] { "陆家嘴", "滨江", "地铁2号线" }, held.Tags);
            // Images are held as kind:rest strings, and only the part before the first colon is
            // compared, in the upload order room, model, comm.
            Assert.Equal(new[] { "room", "model", "comm" }, held.Images.Select(i => i.Split(':')[0]));
        }

        // ajknew has no publishes left: the site stores the sale in the library, with a preview that links nowhere.
        [Fact]
        public void Sale_NoPublishesLeft_IsStoredWithoutId()
        {
            HousePostStatus status = AnjukeTests.Post("anjuke-sale.xml", null, "ajknew");
            Assert.True(status.Success, status.Message);
            Assert.Null(status.RefId);
        }
    }

    public class AnjukeNewCommunityTests
    {
        [Fact]
        public void Sale_UnknownCommunity_IsAddedForApprovalAndNotPublished()
        {
            // 田林新苑 is not a known community, and district 徐汇 and block 田林 are passed in through
            // Wymc and CommName.
            HousePostStatus status = AnjukeTests.Post("anjuke-sale.xml", d =>
            {
                d.AreaName = "田林新苑";
                d.Wymc = "徐汇";
                d.CommName = "田林";
            });
            Assert.False(status.Success);
            Assert.Equal("添加小区[田林新苑]成功，但小区未审核，信息无法发布", status.Message);
            AnjukePlace added = Anjuke.FindPlace(Anjuke.Communities, "田林新苑");
            // The new community is held with district id 8 and block id 82 and is not approved,
            // which is why the post above fails.
            Assert.Equal(new object[] { "8", "82", false }, new object[] { added.District, added.Block, added.Approved });
        }
    }

    public class AnjukeRentTests
    {
        [Fact]
        public void Rent_IsHeldWithCommunityFormAndPictures()
        {
            AnjukeListing held = AnjukeTests.Published(AnjukeTests.Post("anjuke-rent.xml"), "rent");
            Assert.Equal(new[] { "rent", "1002", "6500", "85" }, new[] { held.Kind, held.PlaceId, held.Price, held.Area });
            Assert.Equal(new[] { "1", "2", "1", "1", "8", "81" }, new[] { "renttype", "room", "hall", "toilet", "areaid", "blockid" }.Select(n => held[n]));
            // configs[] occurs once per chosen value, so the values are collected in order from
            // Fields rather than read through the indexer.
            Assert.Equal(new[] { "1", "4", "7" }, held.Fields.Where(f => f.Key == "configs[]").Select(f => f.Value));
            Assert.Equal(new[] { "room", "model" }, held.Images.Select(i => i.Split(':')[0]));
        }

        [Fact]
        public void Rent_NoPublishesLeft_FailsAsKeptInDrafts()
        {
            HousePostStatus status = AnjukeTests.Post("anjuke-rent.xml", null, "ajknew");
            Assert.False(status.Success);
            // The expected message starts with a space and is compared exactly.
            Assert.Equal(" 发布次数不足，您的房源已经被保存至草稿箱中", status.Message);
        }
    }

    public class AnjukeOfficeTests
    {
        [Fact]
        public void OfficeSale_UnknownBuilding_IsAddedThenHeld()
        {
            AnjukeListing held = AnjukeTests.Published(AnjukeTests.Post("anjuke-office.xml"), "office");
            // The building is created during the post, so the expected PlaceId is read from the
            // added place rather than fixed.
            AnjukePlace building = Anjuke.FindPlace(Anjuke.Buildings, "环球金融中心");
            Assert.Equal(new[] { "7", "71" }, new[] { building.District, building.Block });
            Assert.Equal(new[] { "office_sale", building.Id, "3000", "500" }, new[] { held.Kind, held.PlaceId, held.Price, held.Area });
            Assert.Equal(new[] { "3", "80", "60000" }, new[] { "office_floor_zone", "office_efficiency", "office_unit_price" }.Select(n => held[n]));
            Assert.Equal(new[] { "room", "model", "comm" }, held.Images.Select(i => i.Split(':')[0]));
        }
    }

    public class AnjukeShopTests
    {
        [Fact]
        public void ShopRent_KnownProperty_IsHeld()
        {
            AnjukeListing held = AnjukeTests.Published(AnjukeTests.Post("anjuke-shop.xml"), "shop");
            Assert.Equal(new[] { "shop_rent", "3001", "30000", "120" }, new[] { held.Kind, held.PlaceId, held.Price, held.Area });
            // Multi-value fields such as industry and matching are held comma-joined, for example
            // 1,4.
            Assert.Equal(new[] { "1", "2", "1", "3", "1,4", "1,2" },
                new[] { "shop_divisible", "multifloor", "unfloor", "upfloor", "industry", "matching" }.Select(n => held[n]));
            Assert.Single(held.Images);
        }
    }

    public class AnjukeDeleteTests
    {
        [Fact]
        public void Delete_PublishedRent_IsGone()
        {
            HousePostStatus status = AnjukeTests.Post("anjuke-rent.xml");
            Assert.NotNull(AnjukeTests.Published(status, "rent"));
            string message;
            // The delete goes through a second, freshly logged-in site, so deleting must work from
            // a session that did not post the listing.
            HousePostBase site = AnjukeTests.Login("ajkpass", out message);
            HousePostStatus deleted = null;
            // Delete takes the listing data and the RefId from the post. Afterwards Find returns
            // null for that id.
            site.Delete(StandIn.Listing("anjuke-rent.xml"), status.RefId, s => deleted = s);
            Assert.True(deleted.Success, deleted.Message);
            Assert.Null(Anjuke.Find(status.RefId));
        }
    }
}
