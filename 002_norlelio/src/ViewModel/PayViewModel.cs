/*
 * Runs a purchase screen. It loads monthly price cards from a price service, creates a WeChat Pay
 * order and an Alipay order for the chosen card, shows their payment links as QR images, and polls
 * the stored orders until one is paid. The constructor sets up the page map, the commands and the
 * embedded browser's document-ready hook on the UI thread. Init then loads the prices and starts a
 * one-shot 5-second timer that re-arms itself until a paid order turns up. The order lists are
 * shared by background tasks, the timer thread and the UI thread. Once a payment succeeds,
 * MainPage switches to the finish page, PayFinish logs each distinct order and closes the window,
 * and Cleanup disposes the timer and the browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.Tools;
using norlelio.Windows;
using QRCoder;
using Timer = System.Timers.Timer;

namespace norlelio.ViewModel
{
    /// <summary>
    /// View model bound by both the pay page and the finish page. Property setters use MVVM Light's
    /// Set, which raises PropertyChanged only when the new value differs from the stored one.
    /// </summary>
    public class PayViewModel : ViewModelBase
    {
        #region Fields And Property

        private Page _MainPage;
        public Page MainPage
        {
            get { return _MainPage; }
            set
            {
                Set(() => MainPage, ref _MainPage, value);
            }
        }

        /// <summary>
        /// Holds the full price list from the last InitPayInfo call that got a 200 response.
        /// </summary>
        private VIPPriceList _PriceType;
        public VIPPriceList PriceType
        {
            get { return _PriceType; }
            set
            {
                Set(() => PriceType, ref _PriceType, value);
            }
        }

        /// <summary>
        /// InitPayInfo fills this with only the entries tagged "month", and index 0 becomes the
        /// default selection.
        /// </summary>
        private List<PayCardModel> _PayCardTypes = new List<PayCardModel>();
        public List<PayCardModel> PayCardTypes
        {
            get { return _PayCardTypes; }
            set
            {
                Set(() => PayCardTypes, ref _PayCardTypes, value);
            }
        }

        private PayCardModel _SelectCardType;
        public PayCardModel SelectCardType
        {
            get { return _SelectCardType; }
            set
            {
                Set(() => SelectCardType, ref _SelectCardType, value);
            }
        }

        /// <summary>
        /// Set to null while a new order is being created so the view shows no stale code. It is
        /// then replaced on the UI thread with the QR for the newest order of the selected card.
        /// </summary>
        private DrawingImage _WeChatQr;

        public DrawingImage WeChatQr
        {
            get { return _WeChatQr; }
            set
            {
                Set(() => WeChatQr, ref _WeChatQr, value);
            }
        }

        /// <summary>
        /// Filled only by the browser's document-ready callback, from the value of an input named
        /// or identified "qrCode" on the loaded Alipay page.
        /// </summary>
        private DrawingImage _ALPayQr;

        public DrawingImage ALPayQr
        {
            get { return _ALPayQr; }
            set
            {
                Set(() => ALPayQr, ref _ALPayQr, value);
            }
        }

        private int _PayTypeIndex;
        public int PayTypeIndex
        {
            get { return _PayTypeIndex; }
            set
            {
                Set(() => PayTypeIndex, ref _PayTypeIndex, value);
            }
        }
        /// <summary>
        /// Orders the polling timer found paid. This list may hold the same order ID more than
        /// once, and PayFinish collapses those duplicates.
        /// </summary>
        private List<PayOderDetailsModel> _PayFinishOrders;
        public List<PayOderDetailsModel> PayFinishOrders { get { return _PayFinishOrders; } set { Set(() => PayFinishOrders, ref _PayFinishOrders, value); } }

        /// <summary>
        /// Maps the keys "paypage" and "finishpaypage" to pages. MainPage is switched by looking up
        /// these keys.
        /// </summary>
        public readonly Dictionary<string, Page> AccelerPages = new Dictionary<string, Page>();

        /// <summary>
        /// Holds every WeChat order-creation task started so far. Each new WeChatQrBuilder call
        /// waits for all of them, so order creations run one after another.
        /// </summary>
        private List<Task> WeChatQrBuilderTasks = new List<Task>();

        /// <summary>
        /// Every WeChat order created since this view model was built, across all card changes. The
        /// timer checks each one on every poll.
        /// </summary>
        public List<PayOderDetailsModel> WeChatOrders = new List<PayOderDetailsModel>();

        private List<Task> ALPayQrBuilderTasks = new List<Task>();

        /// <summary>
        /// Alipay orders, added on the UI thread after each successful ALQrBuilder call. The timer
        /// polls these as well.
        /// </summary>
        public List<PayOderDetailsModel> ALPayOrders = new List<PayOderDetailsModel>();
        #endregion

        private ObservableCollection<UserInterestsInfo> _UserInterestsSource = new ObservableCollection<UserInterestsInfo>();

        public ObservableCollection<UserInterestsInfo> UserInterestsSource
        {
            get { return _UserInterestsSource; }
            set
            {
                Set(() => UserInterestsSource, ref _UserInterestsSource, value);
            }
        }
        /// <summary>
        /// Created in InitPayInfo. Its Disposed handler sets this property to null, so the
        /// null-conditional Start calls in the Elapsed handler do nothing once Cleanup has disposed
        /// it.
        /// </summary>
        public Timer OrderConfirmTimer { get; set; }

        public ICommand PayCardTypeChangedCommand { get; set; }
        public ICommand PayFinishCommand { get; set; }

        /// <summary>
        /// True only when InitPayInfo got a 200 price response and set up polling without throwing.
        /// </summary>
        public bool IsInit { get; set; }

        #region Function

        public MiniBlinkPinvoke.BlinkBrowser webBrowser;
        /// <summary>
        /// Logs the STARTPAY status for the current user, then does all page, command and browser
        /// wiring through CheckBeginInvokeOnUI. That call runs the work at once on the UI thread or
        /// queues it there, so when the constructor runs on another thread the commands and
        /// webBrowser may still be null after it returns.
        /// </summary>
        public PayViewModel(Page paypage, MiniBlinkPinvoke.BlinkBrowser _webBrowser)
        {
            UserInterestsSource = new ObservableCollection<UserInterestsInfo>(new[]
            {
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_game.svg",
                    Title = "PC/主机/手游",
                    TitleDes="全加速(手游暂未开放)"
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_free.svg",
                    Title = "免费加速",
                    TitleDes="国服游戏免费加速"
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_gift.svg",
                    Title = "每日福利",
                    TitleDes="每日加速赠送15K币"
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_quick_res.svg",
                    Title = "急速响应",
                    TitleDes="游戏适配急速响应"
                }
            });

            KKLogServer.Instance.LogPost(new KKPurchaseStatus()
            {
                PayStatus = KKPayStatus.STARTPAY
            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);


            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                #region Links Pages

                // Dictionary.Add throws on a duplicate key, so each key is added only if it is
                // absent.
                if (!AccelerPages.ContainsKey("paypage"))
                {
                    AccelerPages.Add("paypage", paypage);
                }

                if (!AccelerPages.ContainsKey("finishpaypage"))
                {
                    // The finish page shares this view model as its DataContext, which lets it
                    // bind to PayFinishOrders and PayFinishCommand.
                    AccelerPages.Add("finishpaypage", new WinPage.PayFinishPage()
                    {
                        DataContext = this
                    });
                }

                #endregion

                #region Commands Initialize

                PayCardTypeChangedCommand = new RelayCommand<object>(PayCardTypeChanged);
                PayFinishCommand = new RelayCommand(PayFinish);

                #endregion



                webBrowser = _webBrowser;
                // Runs each time the browser finishes loading a page, such as the Alipay link set
                // in ALQrBuilder. The HTML is scanned for the qrCode input, and a non-blank value
                // is encoded with error-correction level Q at 20 pixels per module. A blank value
                // leaves the current image in place.
                webBrowser.DocumentReadyCallback += () =>
                {
                    var qrText = RegInputValue(webBrowser.HTML, "qrCode");
                    if (!string.IsNullOrWhiteSpace(qrText))
                    {
                        var qrcode = new QRCoder.QRCodeGenerator().CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q);
                        var qr = new QRCoder.XamlQRCode(qrcode);
                        var m = qr.GetGraphic(20);
                        ALPayQr = m;
                    }
                };

                #region Turn To PurchaseGuidePage

                // The pay page is shown first.
                this.MainPage = this.AccelerPages["paypage"];

                #endregion

            });
        }

        /// <summary>
        /// Stores InitPayInfo's result in IsInit and returns this instance, so creation and loading
        /// can be chained.
        /// </summary>
        public PayViewModel Init()
        {
            this.IsInit = this.InitPayInfo();
            return this;
        }

        /// <summary>
        /// 获取价格数据列表
        /// </summary>
        public bool InitPayInfo()
        {
            try
            {
                // Clearing first keeps a repeated call from appending a second set of cards.
                this.PayCardTypes.Clear();
                var vipPriceService = new NetVIPPrice(ViewModelLocator.UserLogInfo.UserInfo.Token);
                vipPriceService.Fire();
                // Fire runs on the calling thread, which is blocked for the request. Any code
                // other than 200 returns false before the timer is created.
                if ((int)vipPriceService.Code.Value == 200)
                {
                    this.PriceType = vipPriceService.VIPPriceList;

                    // Keeps only the price entries whose Tag list contains "month". Each entry's
                    // dictionary key becomes Months, and that value is sent when orders are
                    // created.
                    var vipPriceInfos = vipPriceService.VIPPriceList.List.Where(x => x.Value.Tag.Exists(t => t == "month"))
                        .ToList();
                    for (int i = 0; i < vipPriceInfos.Count; i++)
                    {
                        var info = vipPriceInfos[i];
                        var data = info.Value;
                        // Mantissa uses Decimal.Parse with the current culture. An unparsable
                        // price throws into the catch below. With N2, "30" becomes "30.00" and
                        // "1234.5" becomes "1,234.50".
                        this.PayCardTypes?.Add(new PayCardModel()
                        {
                            Day = data.Days,
                            Note = data.Note,
                            Minutes = data.Minutes,
                            Price = data.Price,
                            Months = info.Key,
                            Mantissa = string.Format("{0:N2}", Decimal.Parse(data.Price)),
                            PayActivityTag = data.Tag,
                            Icon = data.Icon,
                            Time_Limit = data.Time_Limit,
                            Origin_Price = data.Origin_Price,
                            DisplayPrice = data.Display_Price
                        });
                    }

                    // If no entry carries the month tag, indexing [0] throws and the catch closes
                    // the purchase window.
                    this.SelectCardType = PayCardTypes[0];
                    this.PayTypeIndex = 0;

                    // Only a WeChat order is created here. An Alipay order is created only when
                    // PayCardTypeChanged runs.
                    this.WeChatQrBuilder(this.SelectCardType);

                    #region 订单轮询

                    // With AutoReset false the timer fires once, 5000 ms after being enabled.
                    // Setting Enabled already starts it, and the handler restarts it only when
                    // nothing was paid, so polls never overlap.
                    OrderConfirmTimer = new Timer(5000);
                    OrderConfirmTimer.AutoReset = false;
                    OrderConfirmTimer.Enabled = true;


                    OrderConfirmTimer.Disposed += (o, s) => { this.OrderConfirmTimer = null; };
                    OrderConfirmTimer.Elapsed += (o, e) =>
                    {
                        try
                        {
                            #region 微信
                            // ToArray snapshots the list, which other threads may be adding to.
                            // Where is lazy, so CheckOrder runs for each order when Count() is
                            // evaluated below and again when the chosen sequence is enumerated.
                            var paySucess = WeChatOrders?.ToArray().Where(order =>
                            {
                                return CheckOrder(order.OrderID);
                            });
                            #endregion

                            #region 支付宝
                            var paySucess2 = ALPayOrders?.ToArray().Where(order =>
                            {
                                var s = CheckOrder(order.OrderID);
                                return !!s;
                            });
                            // Paid WeChat orders take priority. For example, 0 paid WeChat orders
                            // and 1 paid Alipay order gives the Alipay sequence, while any paid
                            // WeChat order means paid Alipay orders are not reported. If neither
                            // has a paid order the result is null.
                            var orders = (paySucess?.Count() ?? 0) > 0 ? paySucess : ((paySucess2?.Count() ?? 0) > 0 ? paySucess2 : null);
                            if (orders != null)
                            {
                                // ToList enumerates the lazy sequence again, which repeats the
                                // server queries for the chosen list.
                                PayFinishOrders = orders.ToList();

                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The Elapsed handler runs on a thread-pool thread, so the
                                    // page switch is dispatched to the UI thread. Polling ends
                                    // here because the timer is not restarted.
                                    MainPage = (this.AccelerPages["finishpaypage"] as WinPage.PayFinishPage);
                                });
                            }
                            else
                            {
                                // No paid order yet, so another check is scheduled in 5 seconds.
                                // After disposal the property is null and polling ends.
                                OrderConfirmTimer?.Start();
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // The exception path does not call Start, so polling stops after an
                            // error.
                            ErrorHelper.ErrorPutting(ex, nameof(OrderConfirmTimer), GlobalErrorType.Netpay, true);
                        }
                    };

                    OrderConfirmTimer?.Start();

                    #endregion
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any failure while loading prices closes the purchase window and returns false.
                ErrorHelper.ErrorPutting(ex, "PurchaseGuidePage",
                    briredor.Tools.GlobalErrorType.Netpay, true);
                briredor.Tools.WindowManagementHelper.WinClose(WindowsResources.PurchaseWin);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询订单是否已支付
        /// </summary>
        public bool CheckOrder(string orderid)
        {
            // Each query is logged to the order log file. The size argument is 5 * 1024 * 1024 =
            // 5,242,880 bytes.
            LogHepler.WriteLog("select orderid:" + orderid, "log\\order_log.log", LogLevel.Assembly, (long)5 * 1024 * 1024, true, "nk");



            var selectPurchaseOrderService = new NetQueryPurchaseOrder(
                token: ViewModelLocator.UserLogInfo.UserInfo.Token,
                order_id: orderid);
            selectPurchaseOrderService.Fire();


            LogHepler.WriteLog($"select order status:{selectPurchaseOrderService.Code.Value}",
                    "log\\order_log.log", LogLevel.Assembly, (long)5 * 1024 * 1024, true, "nk");
            // An order counts as paid only when the query returns 200 and OrderStatus equals 1.
            // Any other code or status counts as unpaid, so the timer keeps polling.
            if ((int)selectPurchaseOrderService.Code.Value == 200)
            {
                if (selectPurchaseOrderService.OrderStatus == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            return false;
        }
        /// <summary>
        /// Command handler for a card change. A null item falls back to the first card, and both
        /// payment methods get a fresh order for that card. An item that is not a PayCardModel
        /// becomes null through the as cast.
        /// </summary>
        public void PayCardTypeChanged(object item)
        {
            if (item == null)
            {

                if (PayCardTypes != null && PayCardTypes.Count > 0)
                {
                    WeChatQrBuilder(PayCardTypes[0]);
                    ALQrBuilder(PayCardTypes[0]);
                }
            }
            else
            {
                WeChatQrBuilder(item as PayCardModel);
                ALQrBuilder(item as PayCardModel);
            }
        }


        /// <summary>
        /// Creates an Alipay order on a background task. On a 200 response it clears ALPayQr,
        /// points the browser at the returned Alipay link and records the order, all on the UI
        /// thread. The image comes back through DocumentReadyCallback once that page loads. A
        /// non-200 response adds nothing.
        /// </summary>
        public void ALQrBuilder(PayCardModel model)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var service = new NetPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, model.Months,
                        PayMethod.ALIPAY, CarType.months);
                    service.Fire();

                    if ((int)service.Code.Value == 200)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ALPayQr = null;

                            webBrowser.Url = service.Order.AlipayLink;

                            ALPayOrders?.Add(new PayOderDetailsModel()
                            {
                                OrderID = service.Order.OrderID,
                                OrderTimestamp = DateTime.Now.Ticks,
                                CardType = model.Months,
                                PayType = PayMethod.ALIPAY,
                                Price = model.Price
                            });

                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, "ALQrBuilder", GlobalErrorType.Netpay, true);
                }
            });
        }

        /// <summary>
        /// 正则表达搜索inputvalue值
        /// </summary>
        public string RegInputValue(string html, string name)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return "";
            }
            // First finds an input tag whose id or name attribute is exactly the given name in
            // double quotes, then takes the text after value=" up to the next quote. For example,
            // <input name="qrCode" value="abc"> yields abc, and no match yields an empty string.
            var s= Regex.Match(html, "<input[^>]*(?:id|name)=\"" + name + "\"[^>]*>").Value;
            if (s != "")
            {
                return Regex.Match(s, "(?<=value=\")[^\"]*").Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Clears the WeChat image, waits for earlier creation tasks plus 2 seconds, creates a new
        /// WeChat order, and then renders the QR of the newest order for the currently selected
        /// card.
        /// </summary>
        public void WeChatQrBuilder(PayCardModel model)
        {
            WeChatQr = null;
            Task.Factory.StartNew((Action)(() =>
            {
                // Waiting on all earlier tasks and then sleeping 2000 ms delays each new order by
                // at least 2 seconds after the previous ones finish.
                System.Threading.Tasks.Task.WaitAll(this.WeChatQrBuilderTasks?.ToArray());

                Thread.Sleep(2000);
            })).ContinueWith(rest =>
            {
                // The new task goes into the list before the wait below takes its snapshot, so
                // that wait includes it.
                WeChatQrBuilderTasks?.Add(Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var service = new NetPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, model.Months,
                            PayMethod.WECHATPAY, CarType.months);
                        service.Fire();

                        if ((int)service.Code.Value == 200)
                        {
                            // The card type is stored so the later lookup can pick the QR for
                            // whichever card is selected then.
                            WeChatOrders?.Add(new PayOderDetailsModel()
                            {
                                OrderID = service.Order.OrderID,
                                Qrlink = service.Order.WeChatpayLink,
                                OrderTimestamp = DateTime.Now.Ticks,
                                CardType = model.Months,
                                PayType = PayMethod.WECHATPAY,
                                Price = model.Price
                            });

                        }
                        else
                        {
                            ErrorHelper.ErrorPutting(new System.Exception(service.Message ?? ""), "WeChatQrBuilderFailed", GlobalErrorType.Netpay, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.ErrorPutting(ex, "WeChatQrBuilder", GlobalErrorType.Netpay, true);
                    }
                }));

                // Once all creation tasks finish, takes the selected card's order with the largest
                // tick timestamp. SelectCardType is read at this point, so an order built for a
                // card that is no longer selected is not shown.
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Tasks.Task.WaitAll(this.WeChatQrBuilderTasks?.ToArray());
                }).ContinueWith(task =>
                {
                    WeChatQr = null;
                    if (WeChatOrders == null || WeChatOrders?.Count == 0)
                    {
                        return;
                    }
                    Task.WaitAll(this.WeChatQrBuilderTasks?.ToArray());
                    var wo = WeChatOrders
                        ?.FindAll(x => x.CardType == SelectCardType?.Months)
                        ?.OrderByDescending(t => t.OrderTimestamp).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(wo?.Qrlink))
                    {
                        return;
                    }
                    var qrcode = new QRCoder.QRCodeGenerator().CreateQrCode(wo.Qrlink, QRCodeGenerator.ECCLevel.Q);
                    var qrCode = new QRCoder.XamlQRCode(qrcode);
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // The DrawingImage is built inside the UI dispatch so the image object
                        // belongs to the UI thread that binds it.
                        var img = qrCode.GetGraphic(20);
                        this.WeChatQr = img;
                    });
                });
            });
        }

        /// <summary>
        /// Command handler for the finish page. It logs a FINISHED status for each distinct paid
        /// order and then closes the purchase window.
        /// </summary>
        public void PayFinish()
        {
            if (this.PayFinishOrders != null && this.PayFinishOrders.Count > 0)
            {
                // GroupBy on OrderID keeps the first entry for each ID, so each paid order is
                // logged once.
                this.PayFinishOrders = PayFinishOrders.GroupBy(p => p.OrderID).Select(x => x.First()).ToList();
                this.PayFinishOrders?.ForEach(order =>
                {
                    KKLogServer.Instance.LogPost(
                        new KKPurchaseStatus()
                        {
                            OrderID = order.OrderID,
                            PayStatus = KKPayStatus.FINISHED,
                            PayMethod = order.PayType.Value
                        }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
                });
            }

            // The window closes whether or not any paid orders were recorded.
            WindowManagementHelper.WinClose(WindowsResources.PurchaseWin);
        }

        /// <summary>
        /// Logs QUITPAY and disposes the timer, whose Disposed handler nulls the property. It then
        /// empties the order and task lists and disposes the browser. Tasks already running are not
        /// cancelled; clearing the lists only drops these references.
        /// </summary>
        public override void Cleanup()
        {
            KKLogServer.Instance.LogPost(new KKPurchaseStatus()
            {
                PayStatus = KKPayStatus.QUITPAY
            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);

            this.OrderConfirmTimer?.Dispose();

            this.PayFinishOrders?.Clear();
            this.ALPayOrders?.Clear();
            this.WeChatOrders?.Clear();
            this.ALPayQrBuilderTasks?.Clear();
            this.WeChatQrBuilderTasks?.Clear();
            this.WeChatOrders?.Clear();
            this.webBrowser.Dispose();
        }

        #endregion




    }
}
