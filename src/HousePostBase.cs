using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Openlab.Utils;

namespace HouseClient
{
    public abstract class HousePostBase
    {
        protected HousePostBase(Encoding encoding) { }

        protected abstract void LoginProc();
        protected abstract void PostHouseData();
        protected abstract void DeleteHouseData();
        public abstract bool CheckLogin();

        protected virtual bool RemoteDeleteHouseData() { throw new NotImplementedException(); }
        public virtual void InputImageCodeCallback(string imageCode, Action<bool, string> callback) { }
        public virtual Image ReGetImageCode() { throw new NotImplementedException(); }
        public virtual void ReGetImageCode(Action<Image> callback) { }

        public HouseData CurrentHouseData { get; set; }
        public string CurDataRefId { get; set; }
        public string CurUrl { get; set; }
        public string CityId { get; set; }
        public string DisplayName { get; set; }
        public string MobileNo { get; set; }
        public WebSiteInfo WebSite { get; set; }
        public SiteUser CurrentSiteUser { get; set; }
        public HousePostData PostHelper { get; set; }
        protected JSON JSON { get; set; }
        protected Random _ran;
        public bool IsCheckMobileNo { get; set; }

        public Action<bool, string> LoginCallback { get; set; }
        protected Action<bool, string> InputImageCodeCallbackHandler { get; set; }

        protected void ItemPostStop(HousePostStatus status) { }
        protected void PostNext(string message) { }
        protected void DoNext() { }
        protected void UserInputImageCode(InputImageCodeArgs args) { }

        protected bool CheckLogin(string url, string text) { throw new NotImplementedException(); }
        protected bool CheckMobileNo(string mobile) { throw new NotImplementedException(); }
        protected string UploadImage(HouseImage image, Dictionary<string, string> values, Dictionary<string, string> headers,
            string url, string referer, string fileFieldName, string contentType) { throw new NotImplementedException(); }
        public static string GetContextUrl(string baseUrl, string url) { throw new NotImplementedException(); }
    }
}
