/*
 * Lists the VIP price tiers, keyed by the month-count strings "1", "3", "6" and "12". When a
 * tier's pay button is clicked, it raises SelectCadTypeHandler with a PurchaseInfo. The
 * constructor logs an Opened purchase status and then requests the price list synchronously with
 * the user's token. It fills the month, season, halfyear and year controls, splitting each price
 * string into an integer part and a fractional part for display.
 */
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.KKLog;
using briredor.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace norlelio.WinPage
{
	/// <summary>
	/// PurchaseGuidePage.xaml 的交互逻辑
	/// </summary>
	public partial class PurchaseGuidePage : Page
	{
		/// <summary>
		/// Every PurchaseInfo built by the click handlers carries this user.
		/// </summary>
		public UserInfo PurcheaseUserInfo
		{
			get;
			set;
		}

		/// <summary>
		/// Raised with a PurchaseEventArgs that describes the chosen tier.
		/// </summary>
		public event EventHandler SelectCadTypeHandler;

		public event EventHandler NetWorkTimeOutHandler;

		/// <summary>
		/// Stays null unless the price request returns 200. Tiers missing from List keep whatever
		/// their controls show by default.
		/// </summary>
		public VIPPriceList VIPPriceList
		{
			get;
			set;
		}

		/// <summary>
		/// Prices are requested here in the constructor. A request that throws is logged and shown
		/// to the user. Any failure is reported through NetWorkTimeOutHandler once the constructor
		/// has returned, so the creator has subscribed by then.
		/// </summary>
		public PurchaseGuidePage(UserInfo userInfo)
		{
			InitializeComponent();
			// The UID is null when the locator has no user info yet, because of the ?. operator.
			KKLogServer.Instance.LogPost(new KKPurchaseStatus
			{
				PayStatus = KKPayStatus.Opened
			}, ViewModel.ViewModelLocator.UserLogInfo.UserInfo?.UID);
			PurcheaseUserInfo = userInfo;
			try
			{
				NetVIPPrice netVIPPrice = new NetVIPPrice(userInfo.Token);
				netVIPPrice.Fire();
				// On any other code VIPPriceList stays null.
				if ((int)netVIPPrice.Code.Value == 200)
				{
					VIPPriceList = netVIPPrice.VIPPriceList;
					if (VIPPriceList.List.ContainsKey("12"))
					{
						VIPPriceInfo priceInfo = VIPPriceList.List["12"];
						year.Day = priceInfo.Days;
						year.Note = priceInfo.Note;
						// "68.5" gives Price "68" and Mantissa ".5", and "68.50" gives ".50". With
						// no dot the mantissa becomes ".00". Any part after a second dot is
						// ignored.
						string[] priceParts = priceInfo.Price.Split('.');
						year.Price = priceParts[0];
						year.Mantissa = ((priceParts.Count() > 1) ? ("." + priceParts[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("3"))
					{
						VIPPriceInfo priceInfo = VIPPriceList.List["3"];
						season.Day = priceInfo.Days;
						season.Note = priceInfo.Note;
						string[] priceParts = priceInfo.Price.Split('.');
						season.Price = priceParts[0];
						season.Mantissa = ((priceParts.Count() > 1) ? ("." + priceParts[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("6"))
					{
						VIPPriceInfo priceInfo = VIPPriceList.List["6"];
						halfyear.Note = priceInfo.Note;
						halfyear.Day = priceInfo.Days;
						string[] priceParts = priceInfo.Price.Split('.');
						halfyear.Price = priceParts[0];
						halfyear.Mantissa = ((priceParts.Count() > 1) ? ("." + priceParts[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("1"))
					{
						VIPPriceInfo priceInfo = VIPPriceList.List["1"];
						month.Note = priceInfo.Note;
						month.Day = priceInfo.Days;
						string[] priceParts = priceInfo.Price.Split('.');
						month.Price = priceParts[0];
						month.Mantissa = ((priceParts.Count() > 1) ? ("." + priceParts[1]) : ".00");
					}
				}
				else
				{
					Dispatcher.BeginInvoke(new Action(() => NetWorkTimeOutHandler?.Invoke(this, null)));
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.ErrorPutting(ex, "PurchaseGuidePage", GlobalErrorType.LogFile, true);
				Dispatcher.BeginInvoke(new Action(() => NetWorkTimeOutHandler?.Invoke(this, null)));
			}
		}

		private void Year_OnPayClick(object sender, RoutedEventArgs e)
		{
			// Needs a subscriber. With no list loaded, vipInfo is null; a loaded list without "12"
			// has no such tier for sale, so the click does nothing.
			if (VIPPriceList?.List.ContainsKey("12") == false)
			{
				return;
			}
			SelectCadTypeHandler.Invoke(this, new PurchaseEventArgs
			{
				PurchaseInfo = new PurchaseInfo
				{
					months = "12",
					vipInfo = VIPPriceList?.List["12"],
					userInfo = PurcheaseUserInfo
				}
			});
		}

		private void Season_OnPayClick(object sender, RoutedEventArgs e)
		{
			// The ?. makes this a bool?. With no list it is null, which does not equal false, so
			// only a loaded list that lacks "3" returns early.
			if (VIPPriceList?.List.ContainsKey("3") == false)
			{
				return;
			}
			// Invoke is called directly, so the event must have a subscriber.
			SelectCadTypeHandler.Invoke(this, new PurchaseEventArgs
			{
				PurchaseInfo = new PurchaseInfo
				{
					months = "3",
					vipInfo = VIPPriceList?.List["3"],
					userInfo = PurcheaseUserInfo
				}
			});
		}

		private void Halfyear_OnPayClick(object sender, RoutedEventArgs e)
		{
			// Same test as the other tiers, for the "6" key.
			if (VIPPriceList?.List.ContainsKey("6") == false)
			{
				return;
			}
			SelectCadTypeHandler.Invoke(this, new PurchaseEventArgs
			{
				PurchaseInfo = new PurchaseInfo
				{
					months = "6",
					vipInfo = VIPPriceList?.List["6"],
					userInfo = PurcheaseUserInfo
				}
			});
		}

		private void Month_OnPayClick(object sender, RoutedEventArgs e)
		{
			// Same test as the other tiers, for the "1" key.
			if (VIPPriceList?.List.ContainsKey("1") == false)
			{
				return;
			}
			SelectCadTypeHandler.Invoke(this, new PurchaseEventArgs
			{
				PurchaseInfo = new PurchaseInfo
				{
					months = "1",
					vipInfo = VIPPriceList?.List["1"],
					userInfo = PurcheaseUserInfo
				}
			});
		}
	}

	/// <summary>
	/// Carries the selected tier's months key, price info and user to SelectCadTypeHandler
	/// subscribers.
	/// </summary>
	public class PurchaseEventArgs : EventArgs
	{
		public PurchaseInfo PurchaseInfo
		{
			get;
			set;
		}
	}
}
