/*
 * Keeps the shared current-hall filter in step with a query result page. Loading the page resets
 * the filter to show everything and selects the first option in the type list. Unloading restores
 * the default filter. A command bound to the type list maps the chosen item's type string to a
 * filter value.
 */
using GalaSoft.MvvmLight.Command;
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.WinPage
{
    /// <summary>
    /// HallQueryDisplayPage.xaml 的交互逻辑
    /// </summary>
    public partial class HallQueryDisplayPage : Page
    {
        public RelayCommand<object> HallQueryTypeChangedCommand { set; get; }
        public HallQueryDisplayPage()
        {
            HallQueryTypeChangedCommand = new RelayCommand<object>(HallQueryTypeChanged, false);
            InitializeComponent();
            this.Unloaded += HallQueryDisplayPage_Unloaded;
            this.Loaded += HallQueryDisplayPage_Loaded;
        }

        private void HallQueryDisplayPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load, so each visit starts with the all filter and the first list
            // option, which match each other.
            ViewModelLocator.CurrentHall.HallFilterType = LocalModel.LocalHallFilterType.all_filter;
            HallSelelctType.SelectedIndex = 0;
        }

        private void HallQueryDisplayPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting the default filter on unload keeps other users of the shared hall view model
            // from staying on this page's filter.
            ViewModelLocator.CurrentHall.HallFilterType = LocalModel.LocalHallFilterType.default_filter;
        }

        private void HallQueryTypeChanged(object item)
        {
            // A null item, or a type string other than "all", "room" or "hall", leaves the filter
            // unchanged.
            if (item != null)
            {
                switch ((item as UI.ListBox.RadioBottonListItem).GameType)
                {
                    case "all":
                        ViewModelLocator.CurrentHall.HallFilterType = LocalModel.LocalHallFilterType.all_filter;
                        break;
                    case "room":
                        ViewModelLocator.CurrentHall.HallFilterType = LocalModel.LocalHallFilterType.room_filter;
                        break;
                    case "hall":
                        ViewModelLocator.CurrentHall.HallFilterType = LocalModel.LocalHallFilterType.hall_filter;
                        break;
                }
            }
        }
    }
}
