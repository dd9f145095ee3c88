/*
 * Once the page is loaded, it takes the pay view model from the purchase window, runs its Init on
 * a background task, and moves the result back to the UI thread. If Init reports IsInit, that view
 * model becomes the page's DataContext and PayState changes from its default Loading to
 * Successful. If not, the first flag is cleared so the next Loaded event tries again. Exceptions
 * that come out of the task result are logged.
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
	/// PayPage.xaml 的交互逻辑
	/// </summary>
	public partial class PayPage : Page
	{
		public static readonly DependencyProperty PayStateProperty = DependencyProperty.Register("PayState", typeof(PayPageStatus), typeof(PayPage), new PropertyMetadata(PayPageStatus.Loading));

		/// <summary>
		/// Loaded can fire more than once for the same page, so this flag keeps a second
		/// initialization from starting while one is running or after one has succeeded.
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

		public PayPage()
		{
			InitializeComponent();
			Loaded += PayPage_Loaded;
		}

		private void PayPage_Loaded(object sender, RoutedEventArgs e)
		{
			if (!first)
			{
				first = true;
				ViewModel.PayViewModel vm = WindowManagementHelper.GetWin<PayWin>(WindowsResources.PurchaseWin).PayModelDataContext as ViewModel.PayViewModel;
				// Init runs off the UI thread. The continuation reads p.Result, which rethrows as
				// an AggregateException if Init threw, and the catch below logs it.
				Task.Factory.StartNew(() => vm.Init()).ContinueWith(delegate(Task<ViewModel.PayViewModel> p)
				{
					GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(delegate
					{
						try
						{
							if (p.Result.IsInit)
							{
								DataContext = p.Result;
								PayState = PayPageStatus.Successful;
							}
							else
							{
								// Clearing the flag lets the next Loaded event start Init again.
								// PayState stays Loading.
								first = false;
							}
						}
						catch (Exception ex)
						{
							ErrorHelper.ErrorPutting(ex, "timepay_load", GlobalErrorType.LogFile, true);
						}
					});
				});
			}
		}
	}
}
