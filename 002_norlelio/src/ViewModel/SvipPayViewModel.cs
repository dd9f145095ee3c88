/*
 * Backs a purchase screen for high_vip plans. It loads the price list and turns each
 * high_vip-tagged entry into a PayCardModel. For the selected card it requests purchase orders for
 * the WECHATPAY and ALIPAY methods: the WECHATPAY link is drawn as a QR image, and the ALIPAY link
 * is loaded into the embedded BlinkBrowser, whose page then yields a second QR. Created orders
 * collect in WeChatOrders and ALPayOrders, and a one-shot five-second timer polls them through
 * CheckOrder; once any order reports paid, MainPage switches from the pay page to the finish page.
 * Init must run after construction to build the cards and start polling, and Cleanup disposes the
 * timer and browser and empties the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.Tools;
using norlelio.LocalModel;
using norlelio.WinPage;
using norlelio.Windows;
using MiniBlinkPinvoke;
using QRCoder;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Derives from MvvmLight's ViewModelBase, so each setter's Set call raises PropertyChanged
    /// only when the stored value actually changes.
    /// </summary>
    public class SvipPayViewModel : ViewModelBase
    {
        private Page _MainPage;
        /// <summary>
        /// Holds the pages MainPage can show, under the keys "paypage" and "finishpaypage"; both
        /// are registered on the UI thread in the constructor, and the timer callback reads the
        /// finish page from here.
        /// </summary>
        public readonly Dictionary<string, Page> AccelerPages = new Dictionary<string, Page>();
        /// <summary>
        /// Every order task WeChatQrBuilder starts is appended here and stays until Cleanup, so
        /// each later build waits on all earlier ones before creating its own order.
        /// </summary>
        private readonly List<Task> WeChatQrBuilderTasks = new List<Task>();
        /// <summary>
        /// Every WECHATPAY order created so far, across card changes; the timer checks all of them,
        /// and the QR shown is picked from here by the selected card's High_Vip_Days and the newest
        /// OrderTimestamp.
        /// </summary>
        public readonly List<PayOderDetailsModel> WeChatOrders = new List<PayOderDetailsModel>();
        private readonly List<Task> ALPayQrBuilderTasks = new List<Task>();
        /// <summary>
        /// ALIPAY orders, added on the UI thread after each successful order request and polled by
        /// the timer alongside WeChatOrders.
        /// </summary>
        public readonly List<PayOderDetailsModel> ALPayOrders = new List<PayOderDetailsModel>();
        private VIPPriceList _PriceType;
        private List<PayCardModel> _PayCardTypes = new List<PayCardModel>();
        private PayCardModel _SelectCardType;
        private DrawingImage _WeChatQr;
        private DrawingImage _ALPayQr;
        private int _PayTypeIndex;
        /// <summary>
        /// Browser that loads the ALIPAY link; the constructor hooks its DocumentReadyCallback to
        /// pull the QR text out of the loaded page.
        /// </summary>
        public BlinkBrowser webBrowser;
        private int _UserInterstsIndex;
        private int _UserInterstsCount;
        /// <summary>
        /// Up starts disabled and Down enabled, which matches a pager that opens on index 0.
        /// </summary>
        private bool _UpButtonIsEnbled = false;
        private bool _DownButtonIsEnbled = true;
        private ObservableCollection<UserInterestsInfo> _UserInterestsSource =
            new ObservableCollection<UserInterestsInfo>();

        public PageHelper<UserInterestsInfo> pageHelper;

        /// <summary>
        /// Builds the pager commands and the benefit pager synchronously and logs an Initialize
        /// status. The pages, the card and finish commands, the browser hook and MainPage are set
        /// through CheckBeginInvokeOnUI, so when the view model is built off the UI thread they may
        /// not exist yet when the constructor returns.
        /// </summary>
        public SvipPayViewModel(Page paypage, BlinkBrowser _webBrowser)
        {
            PageUpCommand = new RelayCommand(PageUp);
            PageDownCommand = new RelayCommand(PageDown);

            List<UserInterestsInfo> userInterests = new List<UserInterestsInfo>()
            {
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_game.svg", Title = "PC/主机/手游",
                    TitleDes = "全加速(手游暂未开放)"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_free.svg", Title = "免费加速",
                    TitleDes = "国服游戏免费加速"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_gift.svg", Title = "每日福利",
                    TitleDes = "每日加速赠送15K币"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_quick_res.svg", Title = "急速响应",
                    TitleDes = "游戏适配急速响应"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_goback.svg", Title = "回国加速",
                    TitleDes = "海外用户回国加速"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_pline.svg", Title = "SVIP专属线路",
                    TitleDes = "游戏线路更加稳定"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_transfer.svg", Title = "时长可转移",
                    TitleDes = "超级会员时长可转移至副号"
                },
                new UserInterestsInfo
                {
                    Icon = @"pack://application:,,,/norlelio;component/Resources/pay_custom.svg", Title = "定制进程加速",
                    TitleDes = "暂未开放"
                }

            };
            // The pager is given 4 and start index 0 over the eight entries; its current data,
            // index and count seed the bound properties only here.
            pageHelper = new PageHelper<UserInterestsInfo>(4, userInterests, 0);
            UserInterestsSource = pageHelper.CurrentDate;
            UserInterstsIndex = pageHelper.Pageindex;
            UserInterstsCount = pageHelper.Pagecount;
            // UserInfo is read with ?., so a missing UserInfo passes a null UID instead of
            // throwing at this point.
            KKLogServer.Instance.LogPost(new KKPurchaseStatus
            {
                PayStatus = KKPayStatus.Initialize
            }, ViewModelLocator.UserLogInfo.UserInfo?.UID);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
          {

              // The ContainsKey guards keep Add from throwing on a key that is already registered.
              if (!AccelerPages.ContainsKey("paypage"))
              {
                  AccelerPages.Add("paypage", paypage);
              }

              if (!AccelerPages.ContainsKey("finishpaypage"))
              {
                  // The finish page binds to this same view model, so it can reach PayFinishOrders
                  // and PayFinishCommand.
                  AccelerPages.Add("finishpaypage", new PayFinishPage() {DataContext = this});
              }

              PayCardTypeChangedCommand = new RelayCommand<object>(PayCardTypeChanged);
              PayFinishCommand = new RelayCommand(PayFinish);
              webBrowser = _webBrowser;
              // Runs whenever the browser finishes a document, including the ALIPAY link set in
              // ALQrBuilder. If the page has an input whose id or name is qrCode with a non-blank
              // value, that value becomes the ALPayQr image; otherwise ALPayQr stays as it was.
              webBrowser.DocumentReadyCallback += delegate
                  {
                      string qrText = RegInputValue(webBrowser.HTML, "qrCode");
                      if (!string.IsNullOrWhiteSpace(qrText))
                      {
                          var qrGenerator = new QRCodeGenerator();
                          var qrCodeData = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q);
                          var qrCode = new QRCoder.XamlQRCode(qrCodeData);
                          // GetGraphic(20) sets the pixels per QR module; the WECHATPAY image uses
                          // the same size.
                          var qrCodeAsXaml = qrCode.GetGraphic(20);
                          ALPayQr = qrCodeAsXaml;
                      }
                  };

              // The payment page is shown first; the timer later swaps in the finish page.
              MainPage = AccelerPages["paypage"];
          });

        }

        /// <summary>
        /// Steps back one page and does nothing on index 0. When the index is 1 before the move, Up
        /// is disabled and Down enabled. A fresh ObservableCollection is assigned so the setter
        /// reports a change for the whole list.
        /// </summary>
        private void PageUp()
        {
            if (pageHelper.Pageindex == 0)
            {
                return;
            }
            if (pageHelper.Pageindex - 1 == 0)
            {
                UpButtonIsEnbled = false;
                DownButtonIsEnbled = true;
            }
            UserInterestsSource = new ObservableCollection<UserInterestsInfo>(pageHelper.AgoPage());
        }
        /// <summary>
        /// Steps forward one page and does nothing on the last index. For example, with Pagecount 2
        /// and index 0, 0 + 1 equals 2 - 1, so Up is enabled and Down disabled before NextPage
        /// runs.
        /// </summary>
        private void PageDown()
        {
          
            if (pageHelper.Pageindex == pageHelper.Pagecount - 1)
            {
                return;
            }
            if (pageHelper.Pageindex + 1 == pageHelper.Pagecount - 1)
            {
                UpButtonIsEnbled = true;
                DownButtonIsEnbled = false;
            }
            UserInterestsSource = new ObservableCollection<UserInterestsInfo>(pageHelper.NextPage());
           

        }
        public int UserInterstsIndex
        {
            get => _UserInterstsIndex;
            set
            {
                Set(() => UserInterstsIndex, ref _UserInterstsIndex, value);
            }
        }
        public int UserInterstsCount
        {
            get => _UserInterstsCount;
            set
            {
                Set(() => UserInterstsCount, ref _UserInterstsCount, value);
            }
        }
        public bool UpButtonIsEnbled
        {
            get => _UpButtonIsEnbled;
            set
            {
                Set(() => UpButtonIsEnbled, ref _UpButtonIsEnbled, value);
            }
        }
        public bool DownButtonIsEnbled
        {
            get => _DownButtonIsEnbled;
            set
            {
                Set(() => DownButtonIsEnbled, ref _DownButtonIsEnbled, value);
            }
        }
        public ObservableCollection<UserInterestsInfo> UserInterestsSource
        {
            get => _UserInterestsSource;
            set
            {
                Set(() => UserInterestsSource, ref _UserInterestsSource, value);
            }
        }
        public Page MainPage
        {
            get
            {
                return _MainPage;
            }
            set
            {
                Set(() => MainPage, ref _MainPage, value);
            }
        }
        private List<PayOderDetailsModel> _PayFinishOrders;
        /// <summary>
        /// Paid orders found by the timer. The setter is called from the timer thread, and
        /// PayFinish later removes duplicate OrderIDs.
        /// </summary>
        public List<PayOderDetailsModel> PayFinishOrders { get { return _PayFinishOrders; } set { Set(() => PayFinishOrders, ref _PayFinishOrders, value); } }

        /// <summary>
        /// Created in InitPayInfo. Its Disposed handler sets this property back to null, which is
        /// why it is accessed with ?. elsewhere.
        /// </summary>
        public System.Timers.Timer OrderConfirmTimer { get; set; }
        public ICommand PayCardTypeChangedCommand
        {
            get; set;
        }
        public ICommand PayFinishCommand
        {
            get; set;
        }

        public ICommand PageUpCommand { get; set; }
        public ICommand PageDownCommand { get; set; }

        public VIPPriceList PriceType
        {
            get
            {
                return _PriceType;
            }
            set
            {
                Set(() => PriceType, ref _PriceType, value);
            }
        }
        public List<PayCardModel> PayCardTypes
        {
            get
            {
                return _PayCardTypes;
            }
            set
            {
                Set(() => PayCardTypes, ref _PayCardTypes, value);
            }
        }
        public PayCardModel SelectCardType
        {
            get
            {
                return _SelectCardType;
            }
            set
            {
                Set(() => SelectCardType, ref _SelectCardType, value);
            }
        }
        public DrawingImage WeChatQr
        {
            get
            {
                return _WeChatQr;
            }
            set
            {
                Set(() => WeChatQr, ref _WeChatQr, value);
            }
        }
        public DrawingImage ALPayQr
        {
            get
            {
                return _ALPayQr;
            }
            set
            {
                Set(() => ALPayQr, ref _ALPayQr, value);
            }
        }
        public int PayTypeIndex
        {
            get
            {
                return _PayTypeIndex;
            }
            set
            {
                Set(() => PayTypeIndex, ref _PayTypeIndex, value);
            }
        }
        public bool IsInit { get; set; }
        /// <summary>
        /// Returns this so construction and initialisation can be chained; IsInit records whether
        /// InitPayInfo succeeded.
        /// </summary>
        public SvipPayViewModel Init()
        {
            IsInit = InitPayInfo();
            return this;
        }
        /// <summary>
        /// Runs the price request synchronously on the calling thread. It returns false on a non-OK
        /// code. On any exception it logs, closes PurchaseWin and returns false. It returns true
        /// only after the cards are built, the first WECHATPAY build is queued and the timer is
        /// running.
        /// </summary>
        public bool InitPayInfo()
        {
            try
            {
                // Clearing first keeps a repeated call from appending a second set of cards to the
                // same list.
                PayCardTypes.Clear();
                //获取vip价格列表
                NetVIPPrice netPrice = new NetVIPPrice(ViewModelLocator.UserLogInfo.UserInfo.Token);
                netPrice.Fire();
                if (netPrice.Code.Value == LocalModel.NetErrorCodeEnum.OK)
                {

                    PriceType = netPrice.VIPPriceList;
                    // Keeps only entries whose Tag list contains high_vip; each entry's dictionary
                    // key becomes the card's Months.
                    var keyValuePairs = netPrice.VIPPriceList.List.Where(x => x.Value.Tag.Exists(t => t == "high_vip")).ToList();
                    for (int i = 0; i < keyValuePairs.Count; i++)
                    {
                        KeyValuePair<string, briredor.BLL.Model.VIPPriceInfo> vipPrice = keyValuePairs[i];
                        var priceinfo = vipPrice.Value;
                        var prices = priceinfo.Price.Split('.');
                        // Mantissa formats Price with two decimals and group separators under the
                        // current culture, for example "1234.5" becomes "1,234.50" in an en-US
                        // culture. decimal.Parse throws on a non-numeric price, which lands in the
                        // catch below.
                        PayCardTypes?.Add(new PayCardModel
                        {
                            Day = priceinfo.High_Vip_Days,
                            Note = priceinfo.Note,
                            Minutes = priceinfo.Minutes,
                            Price = priceinfo.Price,
                            Months = vipPrice.Key,
                            Mantissa = String.Format("{0:N2}", decimal.Parse(priceinfo.Price)),
                            PayActivityTag = priceinfo.Tag,
                            Icon = priceinfo.Icon,
                            Time_Limit = priceinfo.Time_Limit,
                            Origin_Price = priceinfo.Origin_Price,
                            High_Vip_Days = priceinfo.High_Vip_Days,
                            DisplayPrice = priceinfo.Display_Price
                        });
                    }
                    // Indexing the first card means an empty high_vip list throws and closes the
                    // window through the catch. Only the WECHATPAY build starts here; an ALIPAY
                    // order is requested only when PayCardTypeChanged runs.
                    SelectCardType = PayCardTypes[0];
                    PayTypeIndex = 0;
                    WeChatQrBuilder(SelectCardType);
                    // 5000 ms with AutoReset false fires once per start. The Elapsed handler
                    // restarts it only while no order is paid, so polling stops once the finish
                    // page is chosen.
                    OrderConfirmTimer = new System.Timers.Timer(5000);

                    OrderConfirmTimer.AutoReset = false;
                    OrderConfirmTimer.Enabled = true;
                    OrderConfirmTimer.Disposed += delegate
                    {
                        OrderConfirmTimer = null;
                    };
                    OrderConfirmTimer.Elapsed += (o, s) =>
                    {
                        try
                        {
                            // ToArray takes a snapshot of each list so concurrent adds cannot
                            // disturb enumeration. Where is lazy, so the CheckOrder network
                            // queries run as Count and Union enumerate the results.
                            var WeChatResult = WeChatOrders?.ToArray().Where(order => CheckOrder(order.OrderID));
                            var ALPayResult = ALPayOrders?.ToArray().Where(order => CheckOrder(order.OrderID));

                            if ((WeChatResult != null && WeChatResult.Count() > 0) || (ALPayResult != null && ALPayResult.Count() > 0))
                            {
                                // PayFinish later removes any remaining duplicates by OrderID.
                                PayFinishOrders = WeChatResult.Union(ALPayResult).ToList();
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Page changes are marshalled to the UI thread because Elapsed
                                    // runs on a pool thread.
                                    MainPage = AccelerPages["finishpaypage"];
                                });
                            }
                            else
                            {
                                // No paid order yet, so the one-shot timer is restarted for
                                // another five seconds; ?. skips the restart after Cleanup has
                                // disposed it and the field was nulled.
                                OrderConfirmTimer?.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception here is logged and the timer is not restarted, so
                            // polling ends.
                            ErrorHelper.ErrorPutting(ex, nameof(OrderConfirmTimer), GlobalErrorType.Error);
                        }

                    };
                    OrderConfirmTimer?.Start();

                }
                else
                {
                    return false;
                }

            }
            catch (System.Exception ex)
            {
                // Any failure, including an empty card list or an unparsable price, closes the
                // purchase window.
                ErrorHelper.ErrorPutting(ex, "PurchaseGuidePage", GlobalErrorType.Error, true);
                WindowManagementHelper.WinClose(WindowsResources.PurchaseWin);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Synchronously queries one order and returns true only when the request returns OK and
        /// OrderStatus is 1; any other code or status gives false. Exceptions from Fire propagate
        /// to the caller, which is the timer's catch. Each call writes two lines to
        /// log\order_log.log, passing 5 * 1024 * 1024 = 5242880 as the size argument.
        /// </summary>
        public bool CheckOrder(string orderid)
        {
            LogHepler.WriteLog("select orderid:" + orderid, @"log\order_log.log", LogLevel.Info, 5 * 1024 * 1024);
            NetQueryPurchaseOrder recheckOrder = new NetQueryPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, orderid);
            recheckOrder.Fire();
            LogHepler.WriteLog($"select order status:{recheckOrder.Code.Value}", @"log\order_log.log", LogLevel.Info, 5 * 1024 * 1024);
            if (recheckOrder.Code.Value == LocalModel.NetErrorCodeEnum.OK)
            {
                if (recheckOrder.OrderStatus == 1)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Ignores null; otherwise starts both builds for the item. The as cast yields null for a
        /// non-PayCardModel item, and that null then fails inside each build's try block and is
        /// logged.
        /// </summary>
        public void PayCardTypeChanged(object item)
        {
            if (item == null)
            {
                return;
            }
            WeChatQrBuilder(item as PayCardModel);
            ALQrBuilder(item as PayCardModel);
        }


        /// <summary>
        /// Creates the ALIPAY order on a pool thread. On the UI thread it then clears the old
        /// ALPayQr, points the browser at the order's AlipayLink and records the order. The new QR
        /// appears only once the loaded page fires DocumentReadyCallback. A non-OK code leaves
        /// everything unchanged and logs nothing.
        /// </summary>
        public void ALQrBuilder(PayCardModel model)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    NetPurchaseOrder order = new NetPurchaseOrder(ViewModelLocator.UserLogInfo.UserInfo.Token, model.High_Vip_Days, PayMethod.ALIPAY, CarType.high_vip);
                    order.Fire();
                    if (order.Code.Value == LocalModel.NetErrorCodeEnum.OK)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ALPayQr = null;
                            webBrowser.Url = order.Order.AlipayLink;
                            // CardType is the plan the order was requested for, even if the
                            // selection changed in between.
                            ALPayOrders?.Add(new PayOderDetailsModel { OrderID = order.Order.OrderID, OrderTimestamp = DateTime.Now.Ticks, CardType = model.High_Vip_Days, PayType = PayMethod.ALIPAY, Price = model.Price });
                        });
                    }


                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, nameof(ALQrBuilder), GlobalErrorType.Error);
                }

            });
        }

        /// <summary>
        /// Finds the first input tag whose id or name attribute equals name, then returns its value
        /// attribute text up to the next double quote. Returns "" for blank html, no matching tag
        /// or no value attribute. For example, &lt;input name="qrCode" value="abc"&gt; with name
        /// qrCode yields abc. The name is concatenated into the pattern as is, so any regex
        /// metacharacters in it act as pattern syntax.
        /// </summary>
        public string RegInputValue(string html, string name)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return "";
            }
            var resultNode = Regex.Match(html, "<input[^>]*(?:id|name)=\"" + name + "\"[^>]*>").Value;

            if (resultNode != "")
            {
                return Regex.Match(resultNode, "(?<=value=\")[^\"]*").Value;
            }
            return "";
        }

        /// <summary>
        /// Clears WeChatQr at once, then chains the work. It waits for every earlier order task
        /// plus 2000 ms and creates one WECHATPAY order for the model's High_Vip_Days. It then
        /// waits for all tasks again and draws the newest order whose CardType matches
        /// SelectCardType at that moment, which may differ from the model passed in. Rapid card
        /// changes therefore create orders one after another, and only the current selection's
        /// latest link is drawn.
        /// </summary>
        public void WeChatQrBuilder(PayCardModel model)
        {
            WeChatQr = null;
            Task.Factory.StartNew(() =>
              {
                  // Each call's order request starts only after every task registered so far has
                  // finished, followed by a two-second pause.
                  Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                  System.Threading.Thread.Sleep(2000);
              }).ContinueWith(rest =>
            {
                var weixinBuilderTask = Task.Factory.StartNew(() =>
                {
                    try
                    {

                        NetPurchaseOrder order = new NetPurchaseOrder(
                            ViewModelLocator.UserLogInfo.UserInfo.Token, model.High_Vip_Days, PayMethod.WECHATPAY, CarType.high_vip);
                        order.Fire();
                        if (order.Code.Value == LocalModel.NetErrorCodeEnum.OK)
                        {
                            // Qrlink is stored on the order so the display step can look it up by
                            // card type later.
                            WeChatOrders?.Add(new PayOderDetailsModel { OrderID = order.Order.OrderID, Qrlink = order.Order.WeChatpayLink, OrderTimestamp = DateTime.Now.Ticks, CardType = model.High_Vip_Days, PayType = PayMethod.WECHATPAY, Price = model.Price });

                        }
                        else
                        {
                            // A non-OK code is logged with the server message, or with an empty
                            // message when Message is null.
                            ErrorHelper.ErrorPutting(new Exception(order.Message ?? ""), nameof(WeChatQrBuilder) + "Failed", GlobalErrorType.Error);
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.ErrorPutting(ex, nameof(WeChatQrBuilder), GlobalErrorType.Error);
                    }

                }
                );
                WeChatQrBuilderTasks?.Add(weixinBuilderTask);

                Task.Factory.StartNew(() =>
                {
                    Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                }).ContinueWith(task =>
                {
                    // Clears the image again before choosing an order, so nothing stale is left if
                    // no matching link is found.
                    WeChatQr = null;
                    if (WeChatOrders == null || WeChatOrders?.Count == 0)
                    {
                        return;
                    }
                    Task.WaitAll(WeChatQrBuilderTasks?.ToArray());
                    // Example: orders for 30 days at ticks 100 and 200 and one for 90 days; with a
                    // 30-day card selected, the tick-200 order is chosen. No match gives null, and
                    // the next line returns.
                    var order = WeChatOrders?.FindAll(x => x.CardType == SelectCardType?.High_Vip_Days)?.OrderByDescending(t => t.OrderTimestamp)?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(order?.Qrlink)) { return; }
                    var qrGenerator = new QRCodeGenerator();
                    var qrCodeData = qrGenerator.CreateQrCode(order.Qrlink, QRCodeGenerator.ECCLevel.Q);
                    var qrCode = new QRCoder.XamlQRCode(qrCodeData);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // The graphic is built and assigned inside the UI-thread callback, where
                        // the bound WeChatQr property is updated.
                        var qrCodeAsXaml = qrCode.GetGraphic(20);
                        WeChatQr = qrCodeAsXaml;
                    });
                });

            });



        }

        /// <summary>
        /// Removes duplicate OrderIDs, keeping the first occurrence, and posts a Normal status for
        /// each remaining order. It then closes PurchaseWin whether or not any orders were
        /// recorded.
        /// </summary>
        public void PayFinish()
        {
            if (PayFinishOrders != null && PayFinishOrders.Count > 0)
            {
                PayFinishOrders = PayFinishOrders.GroupBy(p => p.OrderID).Select(x => x.First()).ToList();
                PayFinishOrders?.ForEach(order =>
                {
                    KKLogServer.Instance.LogPost(new KKPurchaseStatus
                    {
                        OrderID = order.OrderID,
                        PayStatus = KKPayStatus.Normal,
                        PayMethod = order.PayType.Value
                    }, ViewModelLocator.UserLogInfo.UserInfo?.UID);
                });
            }

                WindowManagementHelper.WinClose(WindowsResources.PurchaseWin);
            }

            /// <summary>
            /// Always posts a Failed status first. It then disposes the timer, whose Disposed
            /// handler nulls the property, empties the order and task lists and disposes the
            /// browser. Tasks already running are not cancelled by this method.
            /// </summary>
            public override void Cleanup()
            {

                KKLogServer.Instance.LogPost(new KKPurchaseStatus
                {
                    PayStatus = KKPayStatus.Failed
                }, ViewModelLocator.UserLogInfo.UserInfo?.UID);

                OrderConfirmTimer?.Dispose();
                PayFinishOrders?.Clear();
                ALPayOrders?.Clear();
                WeChatOrders?.Clear();
                ALPayQrBuilderTasks?.Clear();
                WeChatQrBuilderTasks?.Clear();
                WeChatOrders?.Clear();
                webBrowser.Dispose();

            }
        }
    }
