/*
 * Code-behind for a page that only loads its XAML layout.
 */
using System.Windows.Controls;
namespace norlelio.WinPage
{
	/// <summary>
	/// PayFinishPage.xaml 的交互逻辑
	/// </summary>
	public partial class PayFinishPage : Page
	{
		public PayFinishPage()
		{
			InitializeComponent();
		}
	}
}
