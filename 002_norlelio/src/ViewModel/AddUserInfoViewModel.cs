using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;

namespace norlelio.ViewModel
{
    /// <summary>
    /// The user's personal data (AddUserInfoPage): fetched by Init, edited in place and submitted;
    /// the result is shown on the user centre's feedback page.
    /// </summary>
    public class AddUserInfoViewModel : ViewModelBase
    {
        private PersonalInfo _PersonalInfo = new PersonalInfo { Contact_Address = new ContactAddress() };

        public PersonalInfo PersonalInfo
        {
            get { return _PersonalInfo; }
            set { Set(() => PersonalInfo, ref _PersonalInfo, value); }
        }

        public RelayCommand SubmitCommand { get; set; }

        public AddUserInfoViewModel()
        {
            SubmitCommand = new RelayCommand(Submit);
        }

        /// <summary>
        /// Reads the user's data from the server. When the server gives none, the form starts
        /// empty; the address object is always there for the form to write into.
        /// </summary>
        public void Init()
        {
            var info = new NetGetPersonalInfo(NetAccessToken.NetToken);
            info.Fire();
            var personal = info.PersonalInfo ?? new PersonalInfo();
            if (personal.Contact_Address == null)
            {
                personal.Contact_Address = new ContactAddress();
            }
            PersonalInfo = personal;
        }

        /// <summary>
        /// Sends the edited data; true with the server's message when it took them.
        /// </summary>
        public bool SubmitPersonalInfo(out string message)
        {
            var submit = new NetSubmitPersonalInfo(NetAccessToken.NetToken, PersonalInfo);
            submit.Fire();
            var ok = submit.Code.Value == NetCodeValue.Ok;
            message = !string.IsNullOrEmpty(submit.Message) ? submit.Message : ok ? "个人资料已保存" : "个人资料保存失败，请稍后重试";
            return ok;
        }

        private void Submit()
        {
            Task.Factory.StartNew(() =>
            {
                var ok = SubmitPersonalInfo(out string message);
                DispatcherHelper.CheckBeginInvokeOnUI(() => ViewModelLocator.UserInfoContent.FeedBackShow(ok, message));
            });
        }
    }
}
