/*
 * Holds the loading state for the game-list page: IsLoading, IsRefresh and LoadMessage, each of
 * which notifies bound views through the MvvmLight Set helper. Its one command puts the page back
 * into its loading state and then asks the shared game list held by ViewModelLocator to update.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace norlelio.ViewModel
{
    public class LoadGamePageViewModel : ViewModelBase
    {
        private bool _IsLoading = false;
        private bool _IsRefresh = false;
        private string _LoadMessage = "正在加载游戏列表...";
        public bool IsLoading
        {
            get { return this._IsLoading; }
            set { Set(() => IsLoading, ref _IsLoading, value); }
        }
        public bool IsRefresh
        {
            get { return this._IsRefresh; }
            set { Set(() => IsRefresh, ref _IsRefresh, value); }
        }
        public string LoadMessage
        {
            get { return this._LoadMessage; }
            set { Set(() => LoadMessage, ref _LoadMessage, value); }
        }

        public System.Windows.Input.ICommand RefreshGameListCommand { get; set; }

        public LoadGamePageViewModel()
        {
            RefreshGameListCommand = new RelayCommand(RefreshGameList);
        }

        private void RefreshGameList()
        {
            // The flags and message are reset before the update call is made, so the page is
            // already showing the loading text when the update starts.
            IsLoading = true;
            IsRefresh = false;
            LoadMessage = "正在加载游戏列表...";
            ViewModelLocator.GameListInfo.UpdateGameList();
        }
    }
}
