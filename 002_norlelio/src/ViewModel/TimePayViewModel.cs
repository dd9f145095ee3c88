/*
 * Drives a purchase screen for minute-based VIP cards: it loads prices, creates payment orders,
 * shows WeChat and Alipay QR codes, and polls the orders until one is paid. Init must run after
 * construction, because it fills PayCardTypes, selects the shortest card, requests the first
 * WeChat order and starts a five-second one-shot timer. Selecting a card creates new WeChat and
 * Alipay orders, and the Alipay QR is read from the page that the embedded browser loads. The
 * timer checks every recorded order. Once any order is paid, it switches MainPage to the finish
 * page, whose PayFinish logs the orders and closes the window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using norlelio.LocalModel;
using norlelio.WinPage;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.Tools;
using MiniBlinkPinvoke;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace norlelio.ViewModel
{
    public class TimePayViewModel : ViewModelBase
    {
        /// <summary>
        /// Page shown in the purchase window, switched between the two entries of AccelerPages.
        /// </summary>
        private Page _MainPage;

        public Page MainPage
        {
            get { return _MainPage; }
            set { Set(() => MainPage, ref _MainPage, value); }
        }

        private VIPPriceList _PriceType;

        public VIPPriceList PriceType
        {
            get { return _PriceType; }
            set { Set(() => PriceType, ref _PriceType, value); }
        }

        private List<PayCardModel> _PayCardTypes = new List<PayCardModel>();

        public List<PayCardModel> PayCardTypes
        {
            get { return _PayCardTypes; }
            set { Set(() => PayCardTypes, ref _PayCardTypes, value); }
        }

        private PayCardModel _SelectCardType;

        public PayCardModel SelectCardType
        {
            get { return _SelectCardType; }
            set { Set(() => SelectCardType, ref _SelectCardType, value); }
        }

        private DrawingImage _WeChatQr;

        public DrawingImage WeChatQr
        {
            get { return _WeChatQr; }
            set { Set(() => WeChatQr, ref _WeChatQr, value); }
        }

        private DrawingImage _ALPayQr;

        public DrawingImage ALPayQr
        {
            get { return _ALPayQr; }
            set { Set(() => ALPayQr, ref _ALPayQr, value); }
        }

        private int _PayTypeIndex;

        public int PayTypeIndex
        {
            get { return _PayTypeIndex; }

            set { Set(() => PayTypeIndex, ref _PayTypeIndex, value); }
        }

        private System.Collections.ObjectModel.ObservableCollection<UserInterestsInfo> _UserInterestsSource = new System.Collections.ObjectModel.ObservableCollection<UserInterestsInfo>();

        public System.Collections.ObjectModel.ObservableCollection<UserInterestsInfo> UserInterestsSource
        {
            get { return _UserInterestsSource; }
            set { Set(() => UserInterestsSource, ref _UserInterestsSource, value); }
        }

        public ICommand PayCardTypeChangedCommand { get; set; }

        public ICommand PayFinishCommand { get; set; }

        public bool IsInit { get; set; }

        /// <summary>
        /// Pages keyed "paypage" and "finishpaypage", filled in the constructor; the finish page
        /// uses this view model as its DataContext.
        /// </summary>
        public readonly Dictionary<string, Page> AccelerPages = new Dictionary<string, Page>();
        /// <summary>
        /// Pending WeChat order requests. WeChatQrBuilder waits on all of them before and after
        /// adding a new one, so the requests run one after another.
        /// </summary>
        private List<Task> WeChatQrBuilderTasks = new List<Task>();
        /// <summary>
        /// Every WeChat order created in this session. The timer checks each of them, and the QR
        /// shown is the newest one for the selected card.
        /// </summary>
        public List<PayOderDetailsModel> WeChatOrders = new List<PayOderDetailsModel>();
        private List<Task> ALPayQrBuilderTasks = new List<Task>();
        /// <summary>
        /// Alipay orders created in this session, also checked by the timer.
        /// </summary>
        public List<PayOderDetailsModel> ALPayOrders = new List<PayOderDetailsModel>();
        /// <summary>
        /// Orders the timer found paid; set just before switching to the finish page and logged by
        /// PayFinish.
        /// </summary>
        private List<PayOderDetailsModel> _PayFinishOrders;
        public List<PayOderDetailsModel> PayFinishOrders { get { return _PayFinishOrders; } set { Set(() => PayFinishOrders, ref _PayFinishOrders, value); } }

        /// <summary>
        /// One-shot 5 s timer: the Elapsed handler restarts it while nothing is paid, and its
        /// Disposed handler sets this property back to null.
        /// </summary>
        public System.Timers.Timer OrderConfirmTimer { get; set; }

        public TimePayViewModel(Page timepay, BlinkBrowser _webBrowser)
        {
            UserInterestsSource = new System.Collections.ObjectModel.ObservableCollection<UserInterestsInfo>()
            {
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_game.svg",
                    Title = "PC/主机/手游",
                    TitleDes = "全加速(手游暂未开放)",
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_free.svg",
                    Title = "免费加速",
                    TitleDes = "国服游戏免费加速",
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_gift.svg",
                    Title = "每日福利",
                    TitleDes = "每日加速赠送15K币",
                },
                new UserInterestsInfo()
                {
                    Icon = "pack://application:,,,/norlelio;component/Resources/pay_quick_res.svg",
                    Title = "急速响应",
                    TitleDes = "游戏适配急速响应",
                }
            };

            // Logs that the purchase screen opened, with the user's UID when one is signed in.
            KKLogServer.Instance.LogPost(new KKPurchaseStatus() { PayStatus = KKPayStatus.打开购买界面 }, ViewModelLocator.UserLogInfo.UserInfo?.UID);

            // Pages, commands and the browser hook are set up through the UI dispatcher: directly
            // when already on the UI thread, otherwise queued, because WPF pages must be created
            // on that thread.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The ContainsKey checks keep a repeated run of this block from throwing on a
                // duplicate key.
                if (!AccelerPages.ContainsKey("paypage"))
                {
                    AccelerPages.Add("paypage", timepay);
                }

                if (!AccelerPages.ContainsKey("finishpaypage"))
                {
                    AccelerPages.Add("finishpaypage", new PayFinishPage() { DataContext = this });
                }

                PayCardTypeChangedCommand = new RelayCommand<object>(PayCardTypeChanged);
                PayFinishCommand = new RelayCommand(PayFinish);
                webBrowser = _webBrowser;
                // Fires when the page loaded by ALQrBuilder is ready. The value of the input whose
                // id or name is "qrCode" becomes the Alipay QR image; a page without that input
                // leaves ALPayQr as it was.
                webBrowser.DocumentReadyCallback += () =>
                {
                    var qrText = RegInputValue(webBrowser.HTML, "qrCode");
                    if (!String.IsNullOrWhiteSpace(qrText))
                    {
                        QRCodeGenerator QrGenerator = new QRCodeGenerator();
                        // ECC level Q lets the code still be read with roughly a quarter of it
                        // damaged.
                        QRCodeData CodeData = QrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q);
                        XamlQRCode QrCode = new XamlQRCode(CodeData);
                        // 20 sets the drawn size of each QR module.
                        DrawingImage QrBitmap = QrCode.GetGraphic(20);
                        ALPayQr = QrBitmap;
                    }
                };
                MainPage = AccelerPages["paypage"];
            });
        }

        /// <summary>
        /// Loads prices and starts the order flow, with IsInit recording whether that worked.
        /// Returns this so that creation and Init can be chained.
        /// </summary>
        public TimePayViewModel Init()
        {
            IsInit = InitPayInfo();
            return this;
        }

        /// <summary>
        /// Returns false when the price request fails or anything throws; a throw also closes the
        /// purchase window.
        /// </summary>
        public bool InitPayInfo()
        {
            try
            {
                // Cleared first so a repeated call does not duplicate cards.
                PayCardTypes.Clear();
                NetVIPPrice netVIPPrice = new NetVIPPrice(ViewModelLocator.UserLogInfo.UserInfo.Token);
                netVIPPrice.Fire();

                if (netVIPPrice.Code.Value == StateEnum.Success)
                {
                    PriceType = netVIPPrice.VIPPriceList;
                    // Only entries tagged "minute" become cards, and each entry's key is kept as
                    // Months.
                    var payInfo = netVIPPrice.VIPPriceList.List.Where(x => x.Value.Tag.Exists(t => t == "minute")).ToList();
                    // The first entry that carries a Time_Limit, if any, starts the sale countdown
                    // on the shared user info.
                    var timeminit = netVIPPrice.VIPPriceList.List.FirstOrDefault(x => !String.IsNullOrEmpty(x.Value.Time_Limit));
                    if (timeminit.Value != null && !String.IsNullOrEmpty(timeminit.Value.Time_Limit))
                    {
                        ViewModelLocator.UserLogInfo.StartSaleCountDown(timeminit.Value.Time_Limit);
                    }
                    for (var i = 0; i < payInfo.Count; i++)
                    {
                        VIPPriceInfo payTypeConsole = payInfo[i].Value;
                        string amount = payTypeConsole.Price;
                        var strs = amount.Split('.');
                        // Mantissa is Price with two decimals, so "30" gives "30.00". A Price that
                        // decimal.Parse cannot read throws and ends in the catch.
                        PayCardTypes.Add(new PayCardModel()
                        {
                            Minutes = payTypeConsole.Minutes,
                            Day = payTypeConsole.Days,
                            Note = payTypeConsole.Note,
                            Price = payTypeConsole.Price,
                            Origin_Price = payTypeConsole.Origin_Price,
                            Months = payInfo[i].Key,
                            Mantissa = string.Format("{0:N2}", decimal.Parse(payTypeConsole.Price)),
                            PayActivityTag = payTypeConsole.Tag,
                            Icon = payTypeConsole.Icon,
                            Time_Limit = payTypeConsole.Time_Limit,
                            DisplayPrice = payTypeConsole.Display_Price
                        });
                    }
                    // Sorted by Day as a number, so "90", "7", "30" become 7, 30, 90 and index 0
                    // is the shortest card. An empty list makes PayCardTypes[0] throw, which the
                    // catch handles.
                    PayCardTypes = new List<PayCardModel>(PayCardTypes.OrderBy(x => int.Parse(x.Day)));
                    SelectCardType = PayCardTypes[0];
                    PayTypeIndex = 0;
                    // Only the WeChat order is made here; no Alipay order is created until
                    // PayCardTypeChanged runs.
                    WeChatQrBuilder(SelectCardType);

                    // With AutoReset false the timer fires once per start, and the Elapsed handler
                    // decides whether to start it again.
                    OrderConfirmTimer = new System.Timers.Timer(5 * 1000);
                    OrderConfirmTimer.AutoReset = false;
                    OrderConfirmTimer.Enabled = true;
                    // Nulling the property on dispose turns the later ?.Start calls into no-ops
                    // after Cleanup.
                    OrderConfirmTimer.Disposed += (object o, EventArgs s) =>
                    {
                        OrderConfirmTimer = null;
                    };
                    OrderConfirmTimer.Elapsed += OrderConfirmTimer_Elapsed;
                    OrderConfirmTimer?.Start();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "PurchaseGuidePage", GlobalErrorType.Throw);
                WindowManagementHelper.WinClose(Windows.WindowsResources.PurchaseWin);
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the query succeeds and the server reports OrderStatus 1; a failed query
        /// and any other status both count as unpaid. It blocks for the network call and is run
        /// from the timer's thread.
        /// </summary>
        public bool CheckOrder(string orderid)
        {
            NetQueryPurchaseOrder queryPurchaseOrder = new NetQueryPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, orderid);
            queryPurchaseOrder.Fire();
            if (queryPurchaseOrder.Code.Value == StateEnum.Success)
            {
                if (queryPurchaseOrder.OrderStatus == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Bound to the card selection, so each change creates a fresh WeChat order and a fresh
        /// Alipay order for the chosen card. An item that is not a PayCardModel reaches both
        /// builders as null.
        /// </summary>
        public void PayCardTypeChanged(object item)
        {
            if (item == null) return;
            WeChatQrBuilder(item as PayCardModel);
            ALQrBuilder(item as PayCardModel);
        }

        /// <summary>
        /// Creates the Alipay order on a worker task. Then, on the UI thread, it clears the old QR
        /// and loads the payment link into the browser, whose DocumentReadyCallback draws the new
        /// code. A refused request changes nothing, and exceptions are reported through
        /// ErrorHelper.
        /// </summary>
        public void ALQrBuilder(PayCardModel model)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    NetPurchaseOrder order = new NetPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token,
                                                                    model.Minutes,
                                                                    PayMethod.ALIPAY,
                                                                    CarType.minutes);
                    order.Fire();
                    if (order.Code.Value == StateEnum.Success)
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ALPayQr = null;
                            webBrowser.Url = order.Order.AlipayLink;
                            ALPayOrders.Add(new PayOderDetailsModel()
                            {
                                OrderID = order.Order.OrderID,
                                OrderTimestamp = DateTime.Now.Ticks,
                                CardType = SelectCardType.Minutes,
                                PayType = PayMethod.ALIPAY,
                                Price = model.Price
                            });
                        });

                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, "ALQrBuilder", GlobalErrorType.Throw);
                }
            });
        }

        /// <summary>
        /// Finds the first input tag whose id or name equals name and returns its value attribute,
        /// so &lt;input name="qrCode" value="abc"&gt; gives "abc". Empty html, no such tag, or no
        /// value attribute all give "".
        /// </summary>
        public string RegInputValue(string html, string name)
        {
            if (string.IsNullOrWhiteSpace(html)) return "";
            var inputTag = Regex.Match(html, "<input[^>]*(?:id|name)=\"" + name + "\"[^>]*>").Value;
            if (inputTag != "")
            {
                return Regex.Match(inputTag, "(?<=value=\")[^\"]*").Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Clears the shown code, then queues a new WeChat order behind earlier ones. It waits for
        /// all tracked requests plus 2 s, creates the order, and waits again. It then draws the
        /// newest order whose CardType matches the selection at that moment, so an order for a card
        /// the user has since left is not shown.
        /// </summary>
        public void WeChatQrBuilder(PayCardModel model)
        {
            WeChatQr = null;
            Task.Factory.StartNew(() =>
            {
                Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                System.Threading.Thread.Sleep(2000);
            })
            .ContinueWith((rest) =>
            {
                WeChatQrBuilderTasks?.Add(Task.Factory.StartNew(() =>
                {
                    try
                    {
                        NetPurchaseOrder order = new NetPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token,
                                                                        model.Minutes,
                                                                        PayMethod.WECHATPAY,
                                                                        CarType.minutes);
                        order.Fire();
                        if (order.Code.Value == StateEnum.Success)
                        {
                            WeChatOrders?.Add(new PayOderDetailsModel()
                            {
                                OrderID = order.Order.OrderID,
                                Qrlink = order.Order.WeChatpayLink,
                                OrderTimestamp = DateTime.Now.Ticks,
                                CardType = SelectCardType.Minutes,
                                PayType = PayMethod.WECHATPAY,
                                Price = model.Price
                            });
                        }
                        else
                        {
                            // A refused order is reported with the server message, and no QR is
                            // drawn for it.
                            ErrorHelper.ErrorPutting(new Exception(order?.Message ?? ""), "WeChatQrBuilderFailed", GlobalErrorType.Throw);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.ErrorPutting(ex, "WeChatQrBuilder", GlobalErrorType.Throw);
                    }
                }));
                Task.Factory.StartNew(() =>
                {
                    Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                })
                .ContinueWith((task) =>
                {
                    this.WeChatQr = null;
                    if (this.WeChatOrders == null || this.WeChatOrders?.Count == 0) return;
                    Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                    // Newest by timestamp among the orders for the current card; OrderTimestamp
                    // holds DateTime ticks.
                    var order = this.WeChatOrders
                                    ?.FindAll(x => x.CardType == SelectCardType?.Minutes)
                                    ?.OrderByDescending(t => t.OrderTimestamp)
                                    ?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(order?.Qrlink)) return;
                    // The QR data is built off the UI thread, but GetGraphic runs on the UI thread
                    // because the WPF DrawingImage it creates belongs to the thread that makes it.
                    QRCodeGenerator QrGenerator = new QRCodeGenerator();
                    QRCodeData CodeData = QrGenerator.CreateQrCode(order.Qrlink, QRCodeGenerator.ECCLevel.Q);
                    XamlQRCode QrCode = new XamlQRCode(CodeData);
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        DrawingImage QrBitmap = QrCode.GetGraphic(20);
                        this.WeChatQr = QrBitmap;
                    });
                });
            });
        }

        /// <summary>
        /// Logs a completion event for each paid order, then closes the purchase window; with no
        /// paid orders only the close happens.
        /// </summary>
        public void PayFinish()
        {
            PayFinishOrders?.ForEach(order =>
            {
                KKLogServer.Instance.LogPost(new KKPurchaseStatus()
                {
                    OrderID = order.OrderID,
                    PayStatus = KKPayStatus.支付完成点击,
                    PayMethod = order.PayType
                }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
            });
            WindowManagementHelper.WinClose(Windows.WindowsResources.PurchaseWin);
        }

        /// <summary>
        /// Logs the close, stops polling by disposing the timer, drops all orders and tasks, and
        /// disposes the browser.
        /// </summary>
        public override void Cleanup()
        {
            KKLogServer.Instance.LogPost(new KKPurchaseStatus() { PayStatus = KKPayStatus.购买界面关闭 }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
            OrderConfirmTimer?.Dispose();
            PayFinishOrders?.Clear();
            ALPayOrders?.Clear();
            WeChatOrders?.Clear();
            ALPayQrBuilderTasks?.Clear();
            WeChatQrBuilderTasks?.Clear();
            WeChatOrders?.Clear();
            webBrowser.Dispose();
        }

        /// <summary>
        /// Embedded browser that loads the Alipay link. It is set in the constructor, and its
        /// DocumentReadyCallback reads the QR value from the loaded page.
        /// </summary>
        public MiniBlinkPinvoke.BlinkBrowser webBrowser;

        /// <summary>
        /// Runs on a thread-pool thread and queries each recorded order. The Where filters are
        /// lazy, so Count and Union each send the queries again. If any order is paid, the paid
        /// orders become PayFinishOrders, the finish page is shown and polling stops. Otherwise the
        /// timer restarts for another 5 s.
        /// </summary>
        private void OrderConfirmTimer_Elapsed(object o, System.Timers.ElapsedEventArgs s)
        {
            try
            {
                // ToArray snapshots the list, which builder tasks may add to while this runs.
                var wechat = WeChatOrders
                    ?.ToArray()
                    ?.Where((order) =>
                    {
                        return CheckOrder(order.OrderID);
                    });
                var alpay = ALPayOrders
                          ?.ToArray()
                          ?.Where((order) =>
                          {
                              return CheckOrder(order.OrderID);
                          });

                if (wechat?.Count() > 0 || alpay?.Count() > 0)
                {
                    PayFinishOrders = wechat.Union(alpay).ToList();
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        MainPage = AccelerPages["finishpaypage"];
                    });
                }
                else
                {
                    OrderConfirmTimer?.Start();
                }
            }
            catch (Exception ex)
            {
                // After an exception is reported, the timer is not restarted.
                ErrorHelper.ErrorPutting(ex, "OrderConfirmTimer", GlobalErrorType.Throw);
            }
        }
    }
}
