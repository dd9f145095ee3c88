/*
 * Each time Loaded fires, the page gets a new RegisterViewModel as its DataContext, so the
 * previous view model is no longer bound.
 */
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;
namespace norlelio.WinPage
{
	/// <summary>
	/// Register.xaml 的交互逻辑
	/// </summary>
	public partial class Register : Page
	{
		public Register()
		{
			InitializeComponent();
			Loaded += Register_Loaded;
		}

		private void Register_Loaded(object sender, RoutedEventArgs e)
		{
			DataContext = new RegisterViewModel();
		}
	}
}
