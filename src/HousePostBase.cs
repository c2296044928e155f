/*
 * Base class for a site-specific poster: a subclass supplies the login, post and delete steps, and
 * this class wraps each step so its caller gets exactly one outcome. Login, Post and Delete open a
 * slot, run the abstract step synchronously, and then pass on the first outcome reported during
 * that run. If the step reported nothing the caller gets a no-answer failure, and if it threw the
 * caller gets the exception's message. Subclasses report through LoginCallback, ItemPostStop,
 * PostNext and DoNext, and anything reported after the step returns is ignored. Captchas go out
 * through the InputImageCode event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Openlab.Utils;

namespace HouseClient
{
    public abstract class HousePostBase
    {
        /// <summary>
        /// The failure message used when a step returns without reporting any outcome.
        /// </summary>
        public const string NoAnswer = "no answer from the site";

        // Set while Login runs: takes the login's first outcome.
        private Action<bool, string> _loginAnswer;
        // Set while Post or Delete runs: the listing's first outcome.
        private bool _inItem;
        /// <summary>
        /// The first outcome of the running item; ItemPostStop drops later reports.
        /// </summary>
        private HousePostStatus _status;

        protected HousePostBase(Encoding encoding)
        {
            PostHelper = new HousePostData(encoding);
            JSON = new JSON();
            _ran = new Random();
        }

        protected abstract void LoginProc();
        protected abstract void PostHouseData();
        protected abstract void DeleteHouseData();
        public abstract bool CheckLogin();

        /// <summary>
        /// By default no remote delete is done.
        /// </summary>
        protected virtual bool RemoteDeleteHouseData()
        {
            return false;
        }

        /// <summary>
        /// By default this does nothing and never calls callback.
        /// </summary>
        public virtual void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
        }

        public virtual Image ReGetImageCode()
        {
            return null;
        }

        public virtual void ReGetImageCode(Action<Image> callback)
        {
            // Runs the synchronous overload on the same thread and passes its image, which is null
            // by default, to callback.
            callback(ReGetImageCode());
        }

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

        /// <summary>
        /// While Login runs this points at the first-answer slot; calling it after Login has
        /// returned no longer changes any result.
        /// </summary>
        public Action<bool, string> LoginCallback { get; set; }
        protected Action<bool, string> InputImageCodeCallbackHandler { get; set; }

        // Raised when the site asks for a captcha; the handler answers through InputImageCodeCallback.
        public event EventHandler<InputImageCodeArgs> InputImageCode;

        // Each of Login, Post and Delete returns after calling callback exactly once.
        public void Login(Action<bool, string> callback)
        {
            // These locals are captured by the closure. success and message keep only the first
            // report, and they stay false and NoAnswer if LoginProc reports nothing.
            bool answered = false;
            bool success = false;
            string message = NoAnswer;
            _loginAnswer = (ok, msg) =>
            {
                if (!answered)
                {
                    answered = true;
                    success = ok;
                    message = msg;
                }
            };
            LoginCallback = _loginAnswer;
            try
            {
                LoginProc();
            }
            catch (Exception ex)
            {
                LogManager.Error(GetType().Name + ".Login", ex);
                // An exception counts as the failure only if nothing was reported before it.
                _loginAnswer(false, ex.Message);
            }
            finally
            {
                // Cleared so that a DoNext outside Login cannot report into a finished login.
                _loginAnswer = null;
            }
            // Called outside the try, so an exception thrown by callback reaches the caller
            // instead of being logged.
            callback(success, message);
        }

        public void Post(HouseData data, Action<HousePostStatus> callback)
        {
            CurrentHouseData = data;
            RunItem(PostHouseData, callback);
        }

        public void Delete(HouseData data, string refId, Action<HousePostStatus> callback)
        {
            CurrentHouseData = data;
            CurDataRefId = refId;
            RunItem(DeleteHouseData, callback);
        }

        private void RunItem(Action proc, Action<HousePostStatus> callback)
        {
            // Reset before the step, so an outcome left over from an earlier item cannot leak into
            // this one.
            _status = null;
            _inItem = true;
            try
            {
                proc();
            }
            catch (Exception ex)
            {
                LogManager.Error(GetType().Name + "." + proc.Method.Name, ex);
                // PostNext is ignored if the step already reported, so the first outcome wins over
                // the exception.
                PostNext(ex.Message);
            }
            finally
            {
                _inItem = false;
            }
            // A step that returns without reporting gives a failed status with NoAnswer.
            HousePostStatus status = _status ?? new HousePostStatus(false, NoAnswer);
            _status = null;
            callback(status);
        }

        protected void ItemPostStop(HousePostStatus status)
        {
            // Outside Post or Delete, or after the first report, the status is dropped.
            if (_inItem && _status == null)
            {
                _status = status;
            }
        }

        protected void PostNext(string message)
        {
            ItemPostStop(new HousePostStatus(false, message));
        }

        /// <summary>
        /// Reports a no-answer failure to whichever of an item or a login is running; during
        /// neither, it does nothing.
        /// </summary>
        protected void DoNext()
        {
            if (_inItem)
            {
                PostNext(NoAnswer);
            }
            else if (_loginAnswer != null)
            {
                _loginAnswer(false, NoAnswer);
            }
        }

        protected void UserInputImageCode(InputImageCodeArgs args)
        {
            // Copied to a local before the null check and the call.
            EventHandler<InputImageCodeArgs> handler = InputImageCode;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected bool CheckLogin(string url, string text)
        {
            // A failed request gives null, which counts as not logged in.
            string body = PostHelper.DownloadString(url);
            return body != null && body.Contains(text);
        }

        protected bool CheckMobileNo(string mobile)
        {
            // Compares digits only, so (010) 1234 matches 0101234; two null or empty numbers also
            // match.
            return Regex.Replace(mobile ?? string.Empty, @"\D", string.Empty) == Regex.Replace(MobileNo ?? string.Empty, @"\D", string.Empty);
        }

        protected string UploadImage(HouseImage image, Dictionary<string, string> values, Dictionary<string, string> headers,
            string url, string referer, string fileFieldName, string contentType)
        {
            // The whole file is read into memory, and a missing file throws to the caller.
            byte[] data = File.ReadAllBytes(image.LocalImage);
            return PostHelper.PostMultipart(url, referer, headers, values, fileFieldName, Path.GetFileName(image.LocalImage), contentType, data);
        }

        // An absolute url stays as it is; an empty one gives baseUrl.
        public static string GetContextUrl(string baseUrl, string url)
        {
            // A null or empty url gives baseUrl, or an empty string when baseUrl is null too.
            if (string.IsNullOrEmpty(url))
            {
                return baseUrl ?? string.Empty;
            }
            url = url.Trim();
            Uri absolute;
            if (string.IsNullOrEmpty(baseUrl) || (Uri.TryCreate(url, UriKind.Absolute, out absolute) && absolute.Scheme != Uri.UriSchemeFile))
            {
                return url;
            }
            return new Uri(new Uri(baseUrl), url).AbsoluteUri;
        }
    }
}
