/*
 * Works like the regular pay page, but takes the SVIP view model from the purchase window's
 * SvipPayModelDataContext. After a background Init whose result is checked on the UI thread, the
 * view model is bound to the svip_page element only. A successful Init sets PayState to
 * Successful. A failed one clears first so the next Loaded event retries, and exceptions are
 * logged.
 */
using norlelio.LocalModel;
using norlelio.Windows;
using briredor.Tools;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace norlelio.WinPage
{
	/// <summary>
	/// SvipPayPage.xaml 的交互逻辑
	/// </summary>
	public partial class SvipPayPage : Page
	{
		public static readonly DependencyProperty PayStateProperty = DependencyProperty.Register("PayState", typeof(PayPageStatus), typeof(SvipPayPage), new PropertyMetadata(PayPageStatus.Loading));

		/// <summary>
		/// Defaults to true and is not changed in this class, so its value comes from the default
		/// or from outside callers.
		/// </summary>
		public static readonly DependencyProperty RightPageButtonProperty = DependencyProperty.Register("RightPageButton", typeof(bool), typeof(SvipPayPage), new PropertyMetadata(true));

		/// <summary>
		/// Stops repeated Loaded events from starting another Init while one is running or after
		/// one has succeeded.
		/// </summary>
		private bool first;

		public PayPageStatus PayState
		{
			get
			{
				return (PayPageStatus)GetValue(PayStateProperty);
			}
			set
			{
				SetValue(PayStateProperty, value);
			}
		}

		public bool RightPageButton
		{
			get
			{
				return (bool)GetValue(RightPageButtonProperty);
			}
			set
			{
				SetValue(RightPageButtonProperty, value);
			}
		}

		public SvipPayPage()
		{
			InitializeComponent();
			Loaded += PayPage_Loaded;
		}

		private void PayPage_Loaded(object sender, RoutedEventArgs e)
		{
			if (!first)
			{
				first = true;
				ViewModel.SvipPayViewModel vm = WindowManagementHelper.GetWin<PayWin>(WindowsResources.PurchaseWin).SvipPayModelDataContext as ViewModel.SvipPayViewModel;
				// If Init throws, p.Result rethrows the exception inside the UI callback, and it
				// is logged there.
				Task.Factory.StartNew(() => vm.Init()).ContinueWith(delegate(Task<ViewModel.SvipPayViewModel> p)
				{
					GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						try
						{
							if (p.Result.IsInit)
							{
								// Only svip_page receives the view model. The page's own
								// DataContext is left unchanged.
								svip_page.DataContext = p.Result;
								PayState = PayPageStatus.Successful;
							}
							else
							{
								// Clearing the flag lets a later Loaded event retry. PayState
								// stays Loading.
								first = false;
							}
						}
						catch (Exception ex)
						{
							// This uses the same log tag as the regular pay page, so failures from
							// both pages share it.
							ErrorHelper.ErrorPutting(ex, "timepay_load", GlobalErrorType.LogFile, true);
						}
					});
				});
			}
		}
	}
}
