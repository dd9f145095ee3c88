/*
 * Shows the order summary for one VIP tier and lets the user choose WeChat Pay or Alipay. The
 * constructor builds the display strings from the PurchaseInfo it receives. The confirm button
 * sends a purchase order request and, when the reply has code 200 and a link for the returned
 * method, opens the matching payment window. When that window closes, PayFinish copies the window
 * view model's IsFinish and the purchase window is closed. The back button raises BackPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace norlelio.WinPage
{
	/// <summary>
	/// PaymentType.xaml 的交互逻辑
	/// </summary>
	public partial class PaymentType : Page
	{
		public static readonly DependencyProperty CardTitleProperty = DependencyProperty.Register("CardTitle", typeof(string), typeof(PaymentType), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty UserNameProperty = DependencyProperty.Register("UserName", typeof(string), typeof(PaymentType), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty DayProperty = DependencyProperty.Register("Day", typeof(string), typeof(PaymentType), new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty PayCardTypeProperty = DependencyProperty.Register("PayCardType", typeof(string), typeof(PaymentType), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Shown until the constructor replaces it with the computed per-day figure.
		/// </summary>
		public static readonly DependencyProperty AveragePriceProperty = DependencyProperty.Register("AveragePrice", typeof(string), typeof(PaymentType), new PropertyMetadata("6"));

		public static readonly DependencyProperty PriceProperty = DependencyProperty.Register("Price", typeof(string), typeof(PaymentType), new PropertyMetadata(string.Empty));

		/// <summary>
		/// A plain delegate property rather than an event, so assigning it replaces any earlier
		/// handler.
		/// </summary>
		public EventHandler BackPage
		{
			get;
			set;
		}

		private briredor.BLL.Model.PurchaseInfo purchaseInfo
		{
			get;
			set;
		}

		public string CardTitle
		{
			get
			{
				return (string)GetValue(CardTitleProperty);
			}
			set
			{
				SetValue(CardTitleProperty, value);
			}
		}

		public string UserName
		{
			get
			{
				return (string)GetValue(UserNameProperty);
			}
			set
			{
				SetValue(UserNameProperty, value);
			}
		}

		public string Day
		{
			get
			{
				return (string)GetValue(DayProperty);
			}
			set
			{
				SetValue(DayProperty, value);
			}
		}

		public string PayCardType
		{
			get
			{
				return (string)GetValue(PayCardTypeProperty);
			}
			set
			{
				SetValue(PayCardTypeProperty, value);
			}
		}

		public string AveragePrice
		{
			get
			{
				return (string)GetValue(AveragePriceProperty);
			}
			set
			{
				SetValue(AveragePriceProperty, value);
			}
		}

		/// <summary>
		/// Set after a 200 reply to the method the server returned, not necessarily the one the
		/// user selected.
		/// </summary>
		public briredor.BLL.Model.PayMethod PayMethod
		{
			get;
			set;
		}

		/// <summary>
		/// Stays false until a payment window closes and its view model's IsFinish is copied here.
		/// </summary>
		public bool PayFinish
		{
			get;
			set;
		}

		public string Price
		{
			get
			{
				return (string)GetValue(PriceProperty);
			}
			set
			{
				SetValue(PriceProperty, value);
			}
		}

		/// <summary>
		/// Starts as WeChat to match the default radio state; each confirm click overwrites it.
		/// </summary>
		private briredor.BLL.Model.PayMethod payment = briredor.BLL.Model.PayMethod.WECHATPAY;

		private string orderID;

		public PaymentType(briredor.BLL.Model.PurchaseInfo info)
		{
			InitializeComponent();
			purchaseInfo = info;
			// With Note "N" and Days "30" this gives "高级会员N(30)天".
			CardTitle = "高级会员" + purchaseInfo.vipInfo.Note + "(" + purchaseInfo.vipInfo.Days + ")天";
			UserName = purchaseInfo.userInfo.Account;
			PayCardType = purchaseInfo.vipInfo.Note;
			Day = purchaseInfo.vipInfo.Days;
			Price = Convert.ToDouble(purchaseInfo.vipInfo.Price).ToString("0.00");
			double pricePerDay = Convert.ToDouble(purchaseInfo.vipInfo.Price) / Convert.ToDouble(Day);
			// This is the per-day price times 10, rounded. For example, 30 / 30 = 1.0 gives "10",
			// and 68 / 90 ≈ 0.7556 gives 7.556, which rounds to "8". Math.Round rounds midpoints
			// to even, so 2.5 gives "2".
			AveragePrice = Math.Round(pricePerDay * 10.0).ToString();
			// WeChat is preselected, which agrees with the initial value of the payment field.
			weixintype.IsChecked = true;
			zhifubaotype.IsChecked = false;
		}

		private void ImageTextButton_Click(object sender, RoutedEventArgs e)
		{
			// Copying to a local means the null check and the call use the same delegate.
			EventHandler backPage = BackPage;
			if (backPage != null)
			{
				backPage(this, null);
			}
		}

		private void DefaultButton_Click(object sender, RoutedEventArgs e)
		{
			bool? isChecked = weixintype.IsChecked;
			// Only an explicit true selects WeChat. False or null both fall through to Alipay.
			if (isChecked.GetValueOrDefault() == true && isChecked.HasValue)
			{
				payment = briredor.BLL.Model.PayMethod.WECHATPAY;
			}
			else
			{
				payment = briredor.BLL.Model.PayMethod.ALIPAY;
			}
			// Queued at Background priority, so the click handler returns first. The order request
			// still runs on the UI thread.
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
			{
				// The order uses the tier's months key and the selected payment method.
				briredor.BLL.NetService.NetPurchaseOrder netPurchaseOrder = new briredor.BLL.NetService.NetPurchaseOrder(purchaseInfo.userInfo.Token, purchaseInfo.months, payment, briredor.BLL.NetService.CarType.months);
				netPurchaseOrder.Fire();
				// Any other code does nothing: no window opens and PayMethod is unchanged.
				if ((int)netPurchaseOrder.Code.Value == 200)
				{
					// The branch follows the method in the returned order, not the local choice.
					// If that method's link is empty, no window opens, but PayMethod is still set
					// below.
					if (netPurchaseOrder.Order.PayMethod == briredor.BLL.Model.PayMethod.WECHATPAY && !string.IsNullOrEmpty(netPurchaseOrder.Order.WeChatpayLink))
					{
						orderID = netPurchaseOrder.Order.OrderID;
						// The payment window gets a view model holding the link, order ID,
						// account, tier Note and the amount with a " 元" suffix, for example "30.00
						// 元".
						Windows.WeChatPayWin win = briredor.Tools.WindowManagementHelper.WinShow<Windows.WeChatPayWin>(Windows.WindowsResources.WeChatPayWin, Windows.WindowsResources.PurchaseWin, true, new ViewModel.PurchaseOrderViewModel
						{
							Data = netPurchaseOrder.Order.WeChatpayLink,
							Method = briredor.BLL.Model.PayMethod.WECHATPAY,
							OrderID = orderID,
							OrderAccount = ViewModel.ViewModelLocator.UserLogInfo.UserInfo.Account,
							OrderType = purchaseInfo.vipInfo.Note,
							OrderAmount = Price + " 元"
						});
						// However the payment ended, closing this window closes the purchase
						// window too, after IsFinish is recorded.
						win.Closed += delegate(object o, EventArgs s)
						{
							PayFinish = (win.DataContext as ViewModel.PurchaseOrderViewModel).IsFinish;
							briredor.Tools.WindowManagementHelper.WinClose(Windows.WindowsResources.PurchaseWin);
						};
					}
					else if (netPurchaseOrder.Order.PayMethod == briredor.BLL.Model.PayMethod.ALIPAY && !string.IsNullOrEmpty(netPurchaseOrder.Order.AlipayLink))
					{
						orderID = netPurchaseOrder.Order.OrderID;
						// Same flow as the WeChat branch, using the Alipay link and window.
						Windows.ALPayWin win2 = briredor.Tools.WindowManagementHelper.WinShow<Windows.ALPayWin>(Windows.WindowsResources.AlpayWin, Windows.WindowsResources.PurchaseWin, true, new ViewModel.PurchaseOrderViewModel
						{
							Data = netPurchaseOrder.Order.AlipayLink,
							Method = briredor.BLL.Model.PayMethod.ALIPAY,
							OrderID = orderID,
							OrderAccount = ViewModel.ViewModelLocator.UserLogInfo.UserInfo.Account,
							OrderType = purchaseInfo.vipInfo.Note,
							OrderAmount = Price + " 元"
						});
						win2.Closed += delegate(object o, EventArgs s)
						{
							PayFinish = (win2.DataContext as ViewModel.PurchaseOrderViewModel).IsFinish;
							briredor.Tools.WindowManagementHelper.WinClose(Windows.WindowsResources.PurchaseWin);
						};
					}
					PayMethod = netPurchaseOrder.Order.PayMethod;
				}
			}));
		}
	}
}
