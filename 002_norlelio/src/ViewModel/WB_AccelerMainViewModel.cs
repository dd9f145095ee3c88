/*
 * Sets up the accelerator's main window for the device-login client. Init registers the add-game,
 * user-game-list and loading pages once each, then opens the add-game page. It shows a loading
 * page in the game list slot while the game list updates. The device then logs in with a hash of
 * its MAC address and serial number, logging the result and loading the user's info on success. A
 * failure message is shown otherwise.
 */
using GalaSoft.MvvmLight.Threading;
using briredor.KKLog;
using briredor.Tools;
using norlelio.Windows;
using norlelio.WinPage;
using briredor.NetService;
using briredor.BLL.NetService;
using briredor.NetLog;
using System.Threading.Tasks;

namespace norlelio.ViewModel
{
    public class WB_AccelerMainViewModel : AccelerMainViewModel
    {
        public override void Init()
        {
            // Each page is added only when its key is missing, so calling Init again reuses the
            // pages already built.
            if (!AccelerPages.ContainsKey("AddGame"))
            {
                AccelerPages.Add("AddGame", new AddGame());
            }

            if (!AccelerPages.ContainsKey("UserGameList"))
            {
                AccelerPages.Add("UserGameList", new UserGameList());
            }

            if (!AccelerPages.ContainsKey("GameLoading"))
            {
                AccelerPages.Add("GameLoading", new GameLoadPage() { DataContext = new LoadGamePageViewModel() { IsLoading = true } });
            }

            AccelerCurrentPage = AccelerPages["AddGame"];
            TabIndex = 1;

            this.AllGamePage = AccelerPages["GameLoading"];

            ViewModelLocator.GameListInfo.UpdateGameList();

            var mac = new ComputerInfo().MAC;
            var sn = new ComputerInfo().SerialNumber;

            // The device id is the MAC and serial joined as strings, and its MD5 hash is what the
            // login request sends.
            var devid = mac + sn;

            Task.Factory.StartNew(() => {
                var loginresult = new WB_NetDeviceLogin(Snippets.CreateMD5(devid) ?? "");
                loginresult.Fire();

                return loginresult;
            }).ContinueWith((task) => {
                var login = task.Result;
                // User info is requested only after a successful device login, using the token
                // that login returned.
                if (login.Code.Value == NetCodeValue.Ok)
                {
                    KKLogServer.Instance.LogPost(new KKLoginAction()
                    {
                        client = "wb",
                        Account = devid,
                        Msg = login.Message,
                        StatusCode = login.Code.Value.ToString(),
                    }, login.UID);

                    var userinfomodel = new NetUserInfo(login.Token);
                    userinfomodel.Fire();

                    if (userinfomodel.Code.Value == NetCodeValue.Ok)
                    {
                        ViewModelLocator.UserLogInfo.SetUserInfo(userinfomodel.User);
                    }
                }
                else
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => WindowManagementHelper.MessageBox<MessageWin>(WindowsResources.MessageWin, new MessageWinViewModel() { Message = string.IsNullOrWhiteSpace(login.Message) ? "登录失败" : login.Message??"" }));
                }
            });

            // Queued on the UI dispatcher apart from the login task, so the game list page
            // replaces the loading page whether the login has finished or not.
            DispatcherHelper.CheckBeginInvokeOnUI(() => { this.AllGamePage = new GameListPage();});
        }
    }
}
