using System.Collections.Generic;
using System.Linq;
using SiteStub;
using Xunit;

namespace HouseClient.Tests
{
    // Focus through the start's factory against the stand-in; the captcha is read from the code it last drew.
    internal static class FocusSite
    {
        /// <summary>
        /// Logins from all test classes are serialised on this lock, so another login cannot
        /// replace Focus.LastCode between the drawing and the handler reading it.
        /// </summary>
        private static readonly object captchaLock = new object();

        public static HousePostBase Create(string password = "pass01")
        {
            StandIn.Start();
            return Program.CreateSite("focus", "bj", "broker01", password);
        }

        // Answers the captcha as the start does: each wrong code first, then the drawn one, fetching a new
        // image after each refusal (collected in refusals). Returns "OK" or the login's message.
        public static string Login(HousePostBase site, List<string> refusals = null, params string[] wrongCodes)
        {
            // The handler is called from inside site.Login while the lock below is held.
            site.InputImageCode += (sender, e) =>
            {
                Assert.NotNull(e.Image);
                // A null is appended after the wrong codes and stands for the drawn code. For
                // example, wrongCodes {"abcd"} gives the tries "abcd" and then LastCode.
                var codes = new List<string>(wrongCodes) { null };
                foreach (string code in codes)
                {
                    // again is only set by the callback, so the callback must run before
                    // InputImageCodeCallback returns; otherwise the loop stops after the first
                    // try.
                    bool again = false;
                    site.InputImageCodeCallback(code ?? Focus.LastCode, (ok, message) =>
                    {
                        again = !ok;
                        if (!ok && refusals != null) refusals.Add(message);
                    });
                    // The loop stops at the first accepted code. After each refusal a new image is
                    // fetched, so the next try, including LastCode, answers the new drawing.
                    if (!again) return;
                    site.ReGetImageCode(image => Assert.NotNull(image));
                }
            };
            string result = null;
            lock (captchaLock)
            {
                // result stays null if Login's callback has not run by the time Login returns.
                site.Login((ok, message) => result = ok ? "OK" : message);
            }
            return result;
        }

        public static HousePostStatus Post(HousePostBase site, HouseData data)
        {
            HousePostStatus result = null;
            site.Post(data, status => result = status);
            return result;
        }

        public static FocusListing Held(string id)
        {
            lock (Focus.Listings)
            {
                FocusListing listing;
                // The store is keyed by int, so RefId must be numeric. This returns null once the
                // listing is removed, and the delete test relies on that.
                return Focus.Listings.TryGetValue(int.Parse(id), out listing) ? listing : null;
            }
        }
    }

    public class FocusLoginTests
    {
        [Fact]
        public void WrongCaptchaIsRefusedThenTheDrawnCodeLogsIn()
        {
            var refusals = new List<string>();
            Assert.Equal("OK", FocusSite.Login(FocusSite.Create(), refusals, "abcd"));
            // Exactly one refusal is expected: abcd is refused with 验证码错误, and the freshly drawn
            // code is then accepted.
            Assert.Equal(new[] { "验证码错误" }, refusals);
        }

        [Fact]
        public void WrongPasswordGivesTheSiteMessage()
        {
            // The captcha is still answered with the drawn code, so the refusal comes from the
            // password and the result is the site's own message.
            Assert.Equal("帐号或密码错误", FocusSite.Login(FocusSite.Create("nopass")));
        }

        [Fact]
        public void CheckAfterLogin()
        {
            HousePostBase site = FocusSite.Create();
            Assert.Equal("OK", FocusSite.Login(site));
            Assert.True(site.CheckLogin());
        }
    }

    public class FocusSaleTests
    {
        [Fact]
        public void PublishSaleWithPictures()
        {
            HousePostBase site = FocusSite.Create();
            Assert.Equal("OK", FocusSite.Login(site));
            HousePostStatus status = FocusSite.Post(site, StandIn.Listing("focus-sale.xml"));
            Assert.True(status.Success, status.Message);
            Assert.Equal("http://vip.esf.focus.cn/preview.php?unit_id=" + status.RefId + "&do=sale", status.Url);
            FocusListing held = FocusSite.Held(status.RefId);
            // Rooms combines the three counts into one string, for example 2室1厅1卫.
            Assert.Equal(new[] { "sale", "阳光花园", "5001", "朝阳区", "望京", "350", "89.5", "2室1厅1卫" },
                new[] { held.Kind, held.Community, held.CommunityId, held.District, held.HotArea, held.Price, held.Area, held.Rooms });
            Assert.Equal(new[] { "2005", "1", "1", "南", "4", "6", "18", "F001" }, new[] { "build_year", "property_nature", "property_type",
                "exposure", "decoration", "floor", "total_floor", "inner_code" }.Select(f => held.Fields[f]));
            // Each held image pairs a kind with its title, for example shinei 客厅, in upload order.
            Assert.Equal(new[] { "shinei 客厅", "huxing 户型图", "waiguan 小区外景" }, held.Images.Select(i => i.Kind + " " + i.Title));
            Assert.True(held.Published);
        }
    }

    public class FocusRentTests
    {
        // 阳光新城 is not in the suggest list: the house-name check finds it, district and hot area come from the page.
        [Fact]
        public void PublishRentFoundBySecondLookup()
        {
            HousePostBase site = FocusSite.Create();
            Assert.Equal("OK", FocusSite.Login(site));
            HousePostStatus status = FocusSite.Post(site, StandIn.Listing("focus-rent.xml"));
            Assert.True(status.Success, status.Message);
            Assert.Equal("http://vip.esf.focus.cn/preview.php?unit_id=" + status.RefId + "&do=rent", status.Url);
            FocusListing held = FocusSite.Held(status.RefId);
            Assert.Equal(new[] { "rent", "阳光新城", "", "朝阳区", "望京", "6500", "120", "3室2厅2卫" },
                new[] { held.Kind, held.Community, held.CommunityId, held.District, held.HotArea, held.Price, held.Area, held.Rooms });
            // facility[] is held as one comma-joined value, 1,7,9.
            Assert.Equal(new[] { "1", "1,7,9", "1", "2" }, new[] { "rent_price_type", "facility[]", "rent_type", "decoration" }.Select(f => held.Fields[f]));
            Assert.Equal(new[] { "shinei", "huxing", "waiguan" }, held.Images.Select(i => i.Kind));
        }
    }

    public class FocusDeleteTests
    {
        [Fact]
        public void DeletePublishedListing()
        {
            HousePostBase site = FocusSite.Create();
            Assert.Equal("OK", FocusSite.Login(site));
            HouseData data = StandIn.Listing("focus-sale.xml");
            data.Title = "阳光花园 待删除房源";
            // All three picture lists are cleared, so this post uploads no images.
            data.Images.Clear();
            data.HouseTypeImages.Clear();
            data.AreaImages.Clear();
            HousePostStatus status = FocusSite.Post(site, data);
            Assert.True(status.Success, status.Message);
            Assert.NotNull(FocusSite.Held(status.RefId));
            HousePostStatus deleted = null;
            site.Delete(data, status.RefId, s => deleted = s);
            Assert.True(deleted.Success, deleted.Message);
            Assert.Null(FocusSite.Held(status.RefId));
        }
    }

    public class FocusAreaTests
    {
        [Fact]
        public void UnknownCommunityDistrictOrHotAreaGivesTheClassMessage()
        {
            HousePostBase site = FocusSite.Create();
            Assert.Equal("OK", FocusSite.Login(site));
            // Each case gives the community, the district, the hot area and the expected message.
            // An unknown community gives AreaError, while a known community with an unknown
            // district or hot area gives a message naming that value.
            var cases = new[]
            {
                new[] { "天通苑", "朝阳", "望京", StringResource.AreaError },
                new[] { "阳光新城", "浦东", "望京", "区域[浦东]不存在" },
                new[] { "阳光新城", "朝阳", "陆家嘴", "地段[陆家嘴]不存在" },
            };
            foreach (string[] c in cases)
            {
                // A fresh listing is loaded for each case, so earlier changes do not carry over.
                // The one logged-in site is reused for all three posts.
                HouseData data = StandIn.Listing("focus-rent.xml");
                data.AreaName = c[0];
                data.Wymc = c[1];
                data.CommName = c[2];
                HousePostStatus status = FocusSite.Post(site, data);
                Assert.False(status.Success);
                Assert.Equal(c[3], status.Message);
            }
        }
    }
}
