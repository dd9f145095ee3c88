using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace norlelio.ViewModel
{
    /// <summary>
    /// The home page's adverts: Init fetches them from the server after sign-in; a failed fetch
    /// keeps the ones shown before.
    /// </summary>
    public class AdvViewModel : ViewModelBase
    {
        private AdvList _AdvInfos;

        public AdvList AdvInfos
        {
            get { return _AdvInfos; }
            set { Set(() => AdvInfos, ref _AdvInfos, value); }
        }

        /// <summary>
        /// Opens an advert's address in the default browser; a failure is logged.
        /// </summary>
        public RelayCommand<string> OpenAdvCommand { get; } = new RelayCommand<string>(url =>
        {
            try
            {
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "OpenAdv", GlobalErrorType.File, true);
            }
        });

        public void Init()
        {
            Task.Factory.StartNew(() =>
            {
                var net = new NetAdvInfo(ViewModelLocator.UserLogInfo.UserInfo?.Token);
                net.Fire();
                return net;
            }).ContinueWith(rest =>
            {
                if (rest.Result.Code.Value == NetCodeValue.Ok && rest.Result.AdvInfos != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => AdvInfos = rest.Result.AdvInfos);
                }
            });
        }
    }
}
