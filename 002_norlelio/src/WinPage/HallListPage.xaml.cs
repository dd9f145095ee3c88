/*
 * Turns keyword input on a hall list page into searches on the shared current-hall view model. The
 * keyword is a dependency property so XAML can bind to it. Two commands bound from XAML read that
 * keyword: the change command either filters locally or runs the combined query, depending on its
 * parameter, and the key-down command runs the combined query when Return is pressed.
 */
using GalaSoft.MvvmLight.Command;
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norlelio.WinPage
{
    /// <summary>
    /// HallListPage.xaml 的交互逻辑
    /// </summary>
    public partial class HallListPage : Page
    {
        public static readonly DependencyProperty HallKeywordProperty = DependencyProperty.Register("HallKeyword", typeof(string), typeof(HallListPage), new PropertyMetadata(""));
        public string HallKeyword
        {
            get { return (string)GetValue(HallKeywordProperty); }
            set { SetValue(HallKeywordProperty, value); }
        }

        public RelayCommand<object> HallKeywordChangedCommand { set; get; }
        public RelayCommand<object> HallKeyDownCommand { set; get; }

        public HallListPage()
        {
            HallKeywordChangedCommand = new RelayCommand<object>(HallKeywordChanged, false);
            HallKeyDownCommand = new RelayCommand<object>(HallKeyDown, false);
            InitializeComponent();
        }

        private void HallKeyDown(object e)
        {
            // Only Return triggers a search; any other key is ignored.
            if ((e as KeyEventArgs).Key == Key.Return)
                ViewModelLocator.CurrentHall.QueryBoth(HallKeyword);

        }

        private void HallKeywordChanged(object type)
        {
            // A parameter of "local" filters through SelectHall, and any other value, such as
            // "remote", runs QueryBoth.
            if (type.ToString() == "local")
            {
                ViewModelLocator.CurrentHall.SelectHall(HallKeyword);
            }
            else
            {
                ViewModelLocator.CurrentHall.QueryBoth(HallKeyword);
            }
        }
    }
}
