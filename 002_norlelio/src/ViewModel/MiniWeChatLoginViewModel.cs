/*
 * Runs a WeChat QR-code login inside an embedded Blink browser using two one-shot timers.
 * InitQrCode starts a timer that asks the backend for a login token and a QR page URL, retrying
 * until the reply is OK, and then loads that URL into the browser passed to WebBrowserInit. That
 * browser has to be supplied before the URL arrives. Each document-ready event starts a second
 * timer that polls the browser. On a weixin.qq.com page it scrapes the QR image and the scan or
 * cancel state; on any other page it reads the body as JSON and, once a uid appears, fetches user
 * info with the saved token and broadcasts the result. Dispose ends both loops.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using HtmlAgilityPack;
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.NetLog;
using briredor.Tools;
using MiniBlinkPinvoke;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Timers;
using System.Windows.Media;
using AppHelper = briredor.Tools.AppHelper;
using NetService = briredor.BLL.NetService;

namespace norlelio.ViewModel
{
    public class MiniWeChatLoginViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Image bound by the view; it is built from downloaded QR bytes, and it is null until the
        /// first download and again after InitQrCode or Dispose.
        /// </summary>
        private ImageSource _QrSource;
        public ImageSource QrSource
        {
            get { return this._QrSource; }
            set { Set(() => QrSource, ref _QrSource, value); }
        }
        private string _InfoText = "请使用微信扫码登录";
        public string InfoText
        {
            get { return this._InfoText; }
            set { Set(() => InfoText, ref _InfoText, value); }
        }
        /// <summary>
        /// The src of the QR image currently shown, compared on each poll so that an unchanged QR
        /// is not downloaded again.
        /// </summary>
        private string QrSourceUrl { get; set; }
        /// <summary>
        /// Token from the successful QR request, passed to NetUserInfo once the browser reports a
        /// uid.
        /// </summary>
        private TokenInfo tokenInfo { get; set; }
        private Timer WeChatLoginTimer { get; set; }
        private Timer UserInfoTimer { get; set; }
        private BlinkBrowser QrBrowser { get; set; }
        private string WeChatUrl { get; set; }
        /// <summary>
        /// Copies of the browser's HTML and URL, taken on the UI thread so the timer thread can
        /// parse them afterwards.
        /// </summary>
        private string webhtml { get; set; }
        private string weburl { get; set; }
        /// <summary>
        /// Set by Dispose and cleared by InitQrCode; while true, the user-info timer is neither
        /// created nor restarted.
        /// </summary>
        private bool Is_Dispose { get; set; }
        /// <summary>
        /// Set after a successful login. InitQrCode only builds and starts a new request timer when
        /// this is true or no timer exists, so a second call during a pending login leaves the
        /// current timer alone.
        /// </summary>
        private bool WeCharLogin { get; set; }
        public MiniWeChatLoginViewModel()
        {

        }
        /// <summary>
        /// 初始化
        /// </summary>
        public MiniWeChatLoginViewModel InitQrCode()
        {
            Is_Dispose = false;
            QrSource = null;
            InfoText = "请使用微信扫码登录";
            // For example, after Dispose the timer is null, so a new one is made; after a login
            // WeCharLogin is true, so one is made again.
            if (WeCharLogin || WeChatLoginTimer == null)
            {
                WeChatLoginTimer = new Timer();
                WeChatLoginTimer.Interval = 500;
                WeChatLoginTimer.Elapsed += WeChatLoginTimer_Elapsed;
                // AutoReset is off, so each tick runs once. The handler restarts the timer only on
                // a non-OK response or an exception, so it retries every 500 ms until a QR URL
                // arrives.
                WeChatLoginTimer.AutoReset = false;
                WeChatLoginTimer.Start();
                WeCharLogin = false;
            }
            return this;
        }
        public void WebBrowserInit(BlinkBrowser webbrowser)
        {
            QrBrowser = webbrowser;
            QrBrowser.DocumentReadyCallback += QrBrowser_DocumentReadyCallback1;
        }

        /// <summary>
        /// The first ready event creates the polling timer; later ones only restart it. After
        /// Dispose the timer is null and the flag is set, so nothing starts.
        /// </summary>
        private void QrBrowser_DocumentReadyCallback1()
        {
            if (UserInfoTimer == null && Is_Dispose == false)
            {
                UserInfoTimer = new Timer();
                UserInfoTimer.Interval = 1000;
                UserInfoTimer.Elapsed += UserInfoTimer_Elapsed;
                UserInfoTimer.AutoReset = false;
            }
            if (UserInfoTimer != null) UserInfoTimer.Start();
        }
        ~MiniWeChatLoginViewModel()
        {
            Dispose();
        }
        private void WeChatLoginTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The request runs synchronously on the timer thread, and the timer only runs
                // again through the Start calls below.
                if (WeChatLoginTimer != null) WeChatLoginTimer.Stop();
                var channel = AppHelper.GetChannel();
                LogHepler.WriteLog("channel:" + channel, @"log\httplog.log", LogLevel.INFO, 5242880, true);
                var wechat = new NetService.NetWeChatLogin(channel);
                // Fire performs the request; Code, Token and WeChatQRCode are read only after it
                // returns.
                wechat.Fire();
                if (wechat.Code.Value == NetCodeValue.Ok)
                {
                    tokenInfo = wechat.Token;
                    WeChatUrl = wechat.WeChatQRCode;
                    // The browser URL must be set on the UI thread; once the page is ready, the
                    // handler subscribed in WebBrowserInit starts polling.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        try
                        {
                            QrBrowser.Url = WeChatUrl;
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
                        }
                    });
                }
                else
                {
                    // A non-OK response, like an exception below, leads to another attempt.
                    if (WeChatLoginTimer != null) WeChatLoginTimer.Start();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, nameof(WeChatLoginTimer_Elapsed));
                if (WeChatLoginTimer != null) WeChatLoginTimer.Start();
            }
        }
        /// <summary>
        /// 登录检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserInfoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick runs once (AutoReset is off) and reschedules itself at the end, so polling
            // repeats about every second until a login succeeds or Dispose is called.
            try
            {
                if (QrBrowser != null)
                {
                    if (QrBrowser.Url != null)
                    {
                        // A page on the WeChat domain is still the QR login page; any other URL is
                        // treated as the page the login redirected to.
                        if (QrBrowser.Url.ContainsEx("weixin.qq.com", StringComparison.OrdinalIgnoreCase))
                        {
                            //检查是否是微信域名
                            #region
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Queued on the UI thread without waiting, so the timer restarts
                                // right after the work is queued; errors inside are swallowed and
                                // the next tick simply tries again.
                                try
                                {
                                    if (string.IsNullOrWhiteSpace(QrBrowser.HTML) == false)
                                    {
                                        HtmlAgilityPack.HtmlDocument document = new HtmlDocument();
                                        document.LoadHtml(QrBrowser.HTML);
                                        var sources = document.DocumentNode.SelectNodes("//div [@class='wrp_code']");
                                        if (sources != null)
                                        {
                                            // The leading // makes this query search the whole
                                            // document, not only the found div. The src is a path
                                            // that is prefixed with the open.weixin.qq.com host
                                            // below.
                                            var src = sources.FirstOrDefault().SelectSingleNode("//img [@class='qrcode lightBorder']").Attributes["src"].Value;
                                            // The image is downloaded again when WeChat swaps in a
                                            // new QR (its src changes) or when nothing is shown
                                            // yet, for example after InitQrCode cleared QrSource.
                                            if (QrSourceUrl != src || QrSource == null)
                                            {
                                                try
                                                {
                                                    WebClient wb = new WebClient();
                                                    wb.DownloadDataCompleted += (d, c) =>
                                                    {
                                                        try
                                                        {
                                                            //the array of bits of the image 
                                                            if (c.Result == null)
                                                            {
                                                                // With no bytes, the old image stays and QrSourceUrl
                                                                // is unchanged, so the next tick retries the
                                                                // download.
                                                                return;
                                                            }
                                                            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();

                                                            bitmap.BeginInit();
                                                            bitmap.StreamSource = new MemoryStream(c.Result);
                                                            bitmap.EndInit();
                                                            QrSource = bitmap;
                                                            // The src is recorded only after the bitmap has
                                                            // decoded, so a failed decode leads to another
                                                            // attempt.
                                                            QrSourceUrl = src;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
                                                        }
                                                    };
                                                    // Started from the UI thread, so WebClient raises
                                                    // the completion handler through that thread's
                                                    // context.
                                                    wb.DownloadDataAsync(new Uri("https://open.weixin.qq.com" + src));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
                                                }
                                            }

                                        }
                                        // The after-scan panel counts as visible when its style
                                        // contains none of the three spacings of display:none; a
                                        // style of "display: block", for example, shows the
                                        // scan-success text.
                                        var authscan = document.GetElementbyId("wx_after_scan").Attributes["style"].Value;//扫描
                                        if (authscan != null)
                                        {
                                            if (!(authscan.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase) || authscan.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase) || authscan.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase)))
                                            {
                                                SetInfoText("扫描成功");
                                            }
                                        }
                                        // Checked after the scan panel, so if both panels are
                                        // visible the cancel text is the one that remains.
                                        var authCall = document.GetElementbyId("wx_after_cancel").Attributes["style"].Value;//取消登录
                                        if (authCall != null)
                                        {
                                            if (!(authCall.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase) || authCall.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase) || authCall.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase)))
                                            {
                                                SetInfoText("您已取消本次登录");
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            });
                            #endregion
                        }
                        else
                        {
                            // Shown while the redirected page is read; polling goes on until a uid
                            // is found.
                            SetInfoText("正在验证登录信息...");
                            // Waited for, so the check below reads what the browser holds now.
                            DispatcherHelper.UIDispatcher.Invoke(() =>
                            {
                                LogHepler.WriteLog("document:" + QrBrowser?.HTML, @"log\httplog.log", LogLevel.INFO, 5242880, true);
                                this.weburl = QrBrowser?.Url;
                                this.webhtml = QrBrowser?.HTML;
                            });

                            // The body text is expected to be JSON such as {"uid":"123"}, which
                            // yields uid "123". Text that is not JSON throws, is logged by the
                            // outer catch, and the timer restarts.
                            if (string.IsNullOrWhiteSpace(webhtml) == false)
                            {
                                HtmlDocument document = new HtmlDocument();
                                document.LoadHtml(webhtml);
                                string bodystr = document.DocumentNode.SelectSingleNode("//body").InnerText;
                                LogHepler.WriteLog("uid:" + bodystr + ";url:" + weburl, @"log\httplog.log", LogLevel.INFO, 5242880, true);
                                if (string.IsNullOrEmpty(bodystr) == false)
                                {
                                    var uid = JToken.Parse(bodystr).GetJSONValue<string>("uid", string.Empty);
                                    if (string.IsNullOrEmpty(uid) == false)
                                    {
                                        // Uses the token saved from the QR request to confirm the
                                        // login with the backend.
                                        NetService.NetUserInfo net = new NetService.NetUserInfo(tokenInfo);
                                        net.Fire();
                                        if (net.Code.Value != NetCodeValue.Ok)
                                        {
                                            // A backend refusal shows its message, and polling
                                            // continues with the next tick.
                                            InfoText = net.Message;
                                        }
                                        else
                                        {
                                            SetInfoText("登录成功");
                                            // Lets the next InitQrCode create a fresh QR request
                                            // timer.
                                            WeCharLogin = true;
                                            LogServer.Instance.Log(new WeChatLogin((int)net.Code.Value, net.Message, net.User.UID));
                                            // The result carries the user and this view model and
                                            // is sent under the "wechatloginpage" token for the
                                            // page to handle.
                                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new LocalModel.LoginPageResult(LocalModel.PageStatues.PageLoaded, LocalModel.LocalCheckStatues.Successful, LocalModel.LoginStatues.Successful, resultData: net.User, pageDataContext: this), @"wechatloginpage");
                                            // Returning here skips the restart below, so polling
                                            // stops after a successful login.
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }
            // UserInfoTimer is null after Dispose, so the null check prevents a restart.
            if (Is_Dispose == false) UserInfoTimer?.Start();
        }
        /// <summary>
        /// Posts the text update to the UI thread without waiting, so it can be called from the
        /// timer threads.
        /// </summary>
        private void SetInfoText(string str)
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                InfoText = str;
            });
        }
        public void Dispose()
        {
            // The flag is set before the timers are dropped, so a tick that is already running
            // does not restart polling.
            Is_Dispose = true;
            WeChatLoginTimer?.Dispose();
            UserInfoTimer?.Dispose();
            WeChatLoginTimer = null;
            UserInfoTimer = null;
            tokenInfo = null;
            WeChatUrl = string.Empty;
            // QrSourceUrl is kept, but the null QrSource makes the next poll download the image
            // again anyway.
            QrSource = null;
        }
    }
}
