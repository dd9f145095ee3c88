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
		public UserInfo PurcheaseUserInfo
		{
			get;
			set;
		}

		public event EventHandler SelectCadTypeHandler;

		public event EventHandler NetWorkTimeOutHandler;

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
			// Records that the purchase page opened; UID is null when no user info is set.
			KKLogServer.Instance.LogPost(new KKPurchaseStatus
			{
				PayStatus = KKPayStatus.Opened
			}, ViewModel.ViewModelLocator.UserLogInfo.UserInfo?.UID);
			PurcheaseUserInfo = userInfo;
			try
			{
				NetVIPPrice netVIPPrice = new NetVIPPrice(userInfo.Token);
				netVIPPrice.Fire();
				if ((int)netVIPPrice.Code.Value == 200)
				{
					VIPPriceList = netVIPPrice.VIPPriceList;
					// Keys are month counts matching the months values sent by the click handlers.
					// A tier missing from the list leaves its card unchanged.
					if (VIPPriceList.List.ContainsKey("12"))
					{
						VIPPriceInfo vIPPriceInfo = VIPPriceList.List["12"];
						year.Day = vIPPriceInfo.Days;
						year.Note = vIPPriceInfo.Note;
						// Splits the price into whole and fraction parts: "199.5" gives "199" and
						// ".5"; "30" gives "30" and ".00".
						string[] array = vIPPriceInfo.Price.Split('.');
						year.Price = array[0];
						year.Mantissa = ((array.Count() > 1) ? ("." + array[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("3"))
					{
						VIPPriceInfo vIPPriceInfo2 = VIPPriceList.List["3"];
						season.Day = vIPPriceInfo2.Days;
						season.Note = vIPPriceInfo2.Note;
						string[] array2 = vIPPriceInfo2.Price.Split('.');
						season.Price = array2[0];
						season.Mantissa = ((array2.Count() > 1) ? ("." + array2[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("6"))
					{
						VIPPriceInfo vIPPriceInfo3 = VIPPriceList.List["6"];
						halfyear.Note = vIPPriceInfo3.Note;
						halfyear.Day = vIPPriceInfo3.Days;
						string[] array3 = vIPPriceInfo3.Price.Split('.');
						halfyear.Price = array3[0];
						halfyear.Mantissa = ((array3.Count() > 1) ? ("." + array3[1]) : ".00");
					}
					if (VIPPriceList.List.ContainsKey("1"))
					{
						VIPPriceInfo vIPPriceInfo4 = VIPPriceList.List["1"];
						month.Note = vIPPriceInfo4.Note;
						month.Day = vIPPriceInfo4.Days;
						string[] array4 = vIPPriceInfo4.Price.Split('.');
						month.Price = array4[0];
						month.Mantissa = ((array4.Count() > 1) ? ("." + array4[1]) : ".00");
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
			if (VIPPriceList?.List.ContainsKey("3") == false)
			{
				return;
			}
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
	/// Carries the chosen tier, its month count and the buying user to SelectCadTypeHandler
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
