/*
 * Runs a QR-code login inside an embedded WinForms browser and mirrors its progress into bindable
 * properties. InitQrCode starts a one-shot 500 ms timer. Its tick requests a token and a QR page
 * URL, retries until the response code is Ok, and then navigates the browser given to
 * WebBrowserInit to that URL. Every finished page load starts a one-shot 1 s poll. While the
 * browser is on a weixin.qq.com host, the poll copies the page's QR image into QrSource and sets
 * status text from the scan and cancel elements. Once the browser has left that host, the page
 * text is parsed as JSON, and a non-empty uid triggers a user-info request. Success sends a
 * LoginPageResult on the "wechatloginpage" token and ends the polling. WebBrowserInit must run
 * before the first tick navigates, or the navigation throws and is only logged.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using briredor.BLL.NetService;
using briredor.Extension;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Linq;
using System.Net;
using briredor.Tools;
using norlelio.LocalModel;
using briredor.NetLog;
using GalaSoft.MvvmLight.Messaging;

namespace norlelio.ViewModel
{
    public class WeChatLoginViewModel : ViewModelBase, IDisposable
    {
        #region 属性
        /// <summary>
        /// Bound image of the current QR code: null until the first download succeeds, and set back
        /// to null by InitQrCode and Dispose.
        /// </summary>
        private System.Windows.Media.ImageSource _QrSource;
        public System.Windows.Media.ImageSource QrSource
        {
            get { return _QrSource; }
            set { Set(() => QrSource, ref _QrSource, value); }
        }
        /// <summary>
        /// Initial prompt; InitQrCode writes the same text back on every call.
        /// </summary>
        private string _InfoText = "请使用微信扫码登录";
        public string InfoText
        {
            get { return _InfoText; }
            set { Set(() => InfoText, ref _InfoText, value); }
        }
        /// <summary>
        /// Src of the last downloaded QR image, compared on each poll so the image is fetched again
        /// only when the page shows a different code.
        /// </summary>
        private string QrSourceUrl { get; set; }
        /// <summary>
        /// Token from the login request; the poll hands it to NetUserInfo once the redirected page
        /// reports a uid.
        /// </summary>
        private TokenInfo tokenInfo { get; set; }
        private System.Timers.Timer WeChatLoginTimer { get; set; }
        private System.Timers.Timer UserInfoTimer { get; set; }
        private System.Windows.Forms.WebBrowser QrBrowser { get; set; }
        private string WeChatUrl { get; set; }
        private string webhtml { get; set; }
        private string weburl { get; set; }
        /// <summary>
        /// Set only after a successful login; it makes the next InitQrCode build a new timer and
        /// fetch a new token instead of just refreshing the page.
        /// </summary>
        private bool WeCharLogin { get; set; }
        #endregion 属性

        #region Function
        public WeChatLoginViewModel( )
        {

        }
        /// <summary>
        /// Returns this for chaining, also when an exception is swallowed. With no timer yet, or
        /// after a login, it starts a fresh token request; otherwise it stops and reloads the
        /// current page, whose DocumentCompleted restarts the poll.
        /// </summary>
        public WeChatLoginViewModel InitQrCode( )
        {
            try {
                // Clearing the image forces the next poll to download it even if the page's src is
                // unchanged, because that download also runs whenever QrSource is null.
                this.QrSource = null;
                this.InfoText = "请使用微信扫码登录";
                if( WeCharLogin || WeChatLoginTimer == null ) {
                    //创建定时器
                    WeChatLoginTimer = new System.Timers.Timer();
                    WeChatLoginTimer.Interval = 500;//执行间隔时间,单位为毫秒
                    WeChatLoginTimer.Elapsed += new System.Timers.ElapsedEventHandler(WeChatLoginTimer_Elapsed);//到达时间的时候执行事件; 
                    // One tick per Start; the handler restarts the timer itself, so a slow request
                    // never overlaps the next attempt.
                    WeChatLoginTimer.AutoReset = false;//设置是执行一次（false）还是一直执行(true)； 
                    WeChatLoginTimer.Start( );
                    // From here on, InitQrCode takes the refresh path until a login completes.
                    WeCharLogin = false;
                }
                else {
                    QrBrowser.Stop( );
                    QrBrowser.Refresh( );
                }
                return this;
            }
            catch {
                return this;
            }

        }
        /// <summary>
        /// Call once per browser; each call adds one more DocumentCompleted handler.
        /// </summary>
        public void WebBrowserInit( System.Windows.Forms.WebBrowser webBrowser )
        {
            this.QrBrowser = webBrowser;
            QrBrowser.ScriptErrorsSuppressed = true;
            QrBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(QrBrowser_DocumentCompleted);
        }

        #endregion Function

        #region Event
        ~WeChatLoginViewModel( )
        {
            Dispose();
        }
        /// <summary>
        /// Runs on a thread-pool thread. Stopping first keeps the timer idle while the blocking
        /// Fire request is in flight.
        /// </summary>
        private void WeChatLoginTimer_Elapsed( object sender, ElapsedEventArgs e )
        {
            try {
                WeChatLoginTimer?.Stop( );
                var channel = AppHelper.GetChannel();
                LogHepler.WriteLog("channel:" + channel, "log\\httplog.log", LogLevel.Vital);
                var WeChatLoginHttp = new NetWeChatLogin(AppHelper.GetChannel( ));
                WeChatLoginHttp.Fire( );
                if( WeChatLoginHttp.Code.Value == NetCodeValue.Ok ) {
                    tokenInfo = WeChatLoginHttp.Token;
                    WeChatUrl = WeChatLoginHttp.WeChatQRCode;
                    // The browser belongs to the UI thread, so Navigate is queued there and the
                    // tick returns without waiting.
                    DispatcherHelper.CheckBeginInvokeOnUI(
                         ( ) => {
                             try {
                                 this.QrBrowser.Navigate(WeChatUrl);
                             }
                             catch( Exception exq ) {
                                 ErrorHelper.ErrorPutting(exq, exq.TargetSite.Name, GlobalErrorType.Error, true);
                             }
                         }
                     );
                }
                else {
                    // Failed token requests, like ones that throw, retry every 500 ms with no limit
                    // until Code.Succeed.
                    WeChatLoginTimer.Start( );
                }
            }
            catch( Exception ex ) {
                ErrorHelper.ErrorPutting(ex, nameof(WeChatLoginTimer_Elapsed), GlobalErrorType.Error, true);
                // The null check covers Dispose having cleared the timer while this tick ran.
                WeChatLoginTimer?.Start( );
            }
        }
        /// <summary>
        /// Fires for every page load, including the redirect after a scan. It creates the one-shot
        /// poll timer on first use and starts it each time.
        /// </summary>
        private void QrBrowser_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e )
        {
            try {
                if( UserInfoTimer == null ) {
                    UserInfoTimer = new System.Timers.Timer( );
                    UserInfoTimer.Interval = 1000;//执行间隔时间,单位为毫秒
                    UserInfoTimer.Elapsed += new System.Timers.ElapsedEventHandler(UserInfoTimer_Elapsed);//到达时间的时候执行事件; 
                    UserInfoTimer.AutoReset = false;//设置是执行一次（false）还是一直执行(true)； 
                }
                UserInfoTimer.Start( );
            }
            catch {

            }
        }
        /// <summary>
        /// One poll. Every path except a successful login falls through to the restart at the end,
        /// so polling repeats roughly each second until login or Dispose.
        /// </summary>
        private void UserInfoTimer_Elapsed( object sender, ElapsedEventArgs e )
        {
            try {
                if( QrBrowser != null ) {
                    // The tick runs on a pool thread, and the WinForms browser may only be read on
                    // the UI thread, so its URL is read there and waited for.
                    var url = DispatcherHelper.UIDispatcher.Invoke(( ) => QrBrowser?.Url);
                    if( url != null ) {
                        //微信页面
                        if( url.Host.ContainsEx("weixin.qq.com", StringComparison.OrdinalIgnoreCase) ) {
                            // The DOM work is queued on the UI thread without waiting, so the
                            // timer may be restarted before it finishes.
                            DispatcherHelper.CheckBeginInvokeOnUI(
                                  ( ) => {
                                      try {
                                          HtmlElementCollection pics = QrBrowser.Document.GetElementsByTagName("img");
                                          foreach( HtmlElement item in pics ) {
                                              // Only img elements whose className contains
                                              // "qrcode" are taken as the code image.
                                              if( item.GetAttribute("className").ContainsEx("qrcode", StringComparison.OrdinalIgnoreCase) ) {
                                                  string QrUrl = item.GetAttribute("SRC");
                                                  // For example, the same src seen on ten polls gives
                                                  // one download, while a code the page replaced with
                                                  // a new src is downloaded again.
                                                  if( QrSourceUrl != QrUrl || QrSource == null ) {
                                                      try {
                                                          var webClient = new WebClient();
                                                          // This download runs synchronously inside the
                                                          // UI-thread callback.
                                                          var imageBytes = webClient.DownloadData(QrUrl);
                                                          var image = new BitmapImage( );
                                                          image.BeginInit( );
                                                          image.StreamSource = new MemoryStream(imageBytes);
                                                          image.EndInit( );
                                                          QrSource = image;
                                                          // The src is stored only after the image decodes, so
                                                          // a failed download is tried again on the next poll.
                                                          QrSourceUrl = QrUrl;
                                                      }
                                                      catch( Exception APex ) {
                                                          ErrorHelper.ErrorPutting(APex, APex.TargetSite.Name, GlobalErrorType.Error, true);

                                                      }
                                                  }
                                              }
                                          }
                                          HtmlElement scanSuccess = null;
                                          HtmlElement cancleLogin = null;
                                          scanSuccess = QrBrowser.Document.GetElementById("wx_after_scan");
                                          cancleLogin = QrBrowser.Document.GetElementById("wx_after_cancel");
                                          // The element counts as shown only when its inline style
                                          // holds none of the three spellings of display none.
                                          // "DISPLAY: none" matches the second spelling
                                          // case-insensitively, so that element is treated as
                                          // hidden.
                                          if( scanSuccess != null && !scanSuccess.Style.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase) && !scanSuccess.Style.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase) && !scanSuccess.Style.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase) ) {
                                              SetInfoText("扫描成功");
                                          }

                                          // Checked after the scan element and queued after it, so
                                          // if both are shown the cancel text is the one left in
                                          // place.
                                          if( cancleLogin != null && !cancleLogin.Style.ContainsEx("display:none", StringComparison.OrdinalIgnoreCase) && !cancleLogin.Style.ContainsEx("display: none", StringComparison.OrdinalIgnoreCase) && !cancleLogin.Style.ContainsEx("display : none", StringComparison.OrdinalIgnoreCase) ) {
                                              SetInfoText("您已取消本次登录");
                                          }
                                      }
                                      catch {
                                      }
                                  }
                              );
                        }
                        else {
                            // This read runs on the UI thread and is waited for, so the log and
                            // parse below use what the browser holds now.
                            DispatcherHelper.UIDispatcher.Invoke(
                                  ( ) => {
                                      weburl = QrBrowser?.Url?.AbsoluteUri;
                                      webhtml = QrBrowser?.DocumentText;
                                  }
                              );
                            LogHepler.WriteLog("document:" + webhtml + ";url:" + weburl, "log\\httplog.log", LogLevel.Vital);
                            // JToken.Parse throws on a body that is not JSON; the catch below logs
                            // it and the poll goes on.
                            if( !string.IsNullOrEmpty(webhtml) && !string.IsNullOrEmpty(JToken.Parse(webhtml).GetJSONValue<string>("uid", string.Empty)) ) {
                                var UserInfoHttp = new NetUserInfo(this.tokenInfo);
                                UserInfoHttp.Fire( );
                                if( UserInfoHttp.Code.Value == NetCodeValue.Ok ) {
                                    SetInfoText("登录成功");
                                    // Makes the next InitQrCode start over with a new token
                                    // request.
                                    WeCharLogin = true;
                                    LogServer.Instance.Log(new WeChatLogin((int)UserInfoHttp.Code.Value, UserInfoHttp.Message, UserInfoHttp.User.UID));
                                    // The result carries the user and this instance to receivers
                                    // registered under the "wechatloginpage" token.
                                    Messenger.Default.Send<LoginPageResult>(new LoginPageResult(PageStatues.PageLoaded, LocalCheckStatues.Successful, LoginStatues.Successful, UserInfoHttp.User, "", this), "wechatloginpage");
                                    // Returning skips the restart at the end, which stops polling.
                                    return;
                                }
                                else {
                                    // Unlike SetInfoText, this writes the property from the timer
                                    // thread; polling continues so a later attempt can still
                                    // succeed.
                                    InfoText = UserInfoHttp.Message;
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception exp ) {
                ErrorHelper.ErrorPutting(exp, exp.TargetSite.Name, GlobalErrorType.Error, true);
            }
            UserInfoTimer?.Start( );
        }

        /// <summary>
        /// Queues the text change on the UI thread without waiting, so calls from the poll take
        /// effect in the order they were made.
        /// </summary>
        private void SetInfoText( string str )
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
                ( ) => {
                    InfoText = str;
                }
            );
        }
        /// <summary>
        /// The finalizer runs this as well. Nulling the timers lets the null-checked restarts in
        /// the handlers do nothing after disposal.
        /// </summary>
        public void Dispose( )
        {
            this.WeChatLoginTimer?.Dispose( );
            if( this.UserInfoTimer != null ) {
                // A new delegate instance still removes the handler, because delegate equality
                // compares target and method.
                this.UserInfoTimer.Elapsed -= new System.Timers.ElapsedEventHandler(UserInfoTimer_Elapsed);
            }
            this.UserInfoTimer?.Dispose( );
            WeChatLoginTimer = null;
            UserInfoTimer = null;
            tokenInfo = null;
            WeChatUrl = string.Empty;
            this.QrSource = null;
        }
        #endregion Event
    }
}
