using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using briredor;
using briredor.BLL.NetService;
using briredor.NetLog;
using briredor.Tools;
using GalaSoft.MvvmLight.Messaging;
using norlelio.Config;
using norlelio.LocalModel;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Log-in, sign-up and WeChat log-in against a listener that knows one account. The view
    /// models' constructors name WPF types (KeyEventArgs commands), so they are made without their
    /// constructor and their own submit methods are run; steps that need the WPF dispatcher from a
    /// worker thread are tested one level down, through the services the view model calls.
    /// </summary>
    public class LoginTests : IDisposable
    {
        private const string Phone = "13800000000";
        private const string Password = "abc12345";
        private readonly string storeFile = Path.Combine(Path.GetTempPath(), "login-tests-" + Guid.NewGuid().ToString("N") + ".json");

        public LoginTests()
        {
            AccountStore.FilePath = storeFile;
        }

        public void Dispose()
        {
            File.Delete(storeFile);
        }

        private static string UserData(string uid)
        {
            return "{\"uid\":\"" + uid + "\",\"mobile\":\"" + Phone + "\",\"nickname\":\"nick\"}";
        }

        /// <summary>
        /// The account server: log-in knows one pair, sign-up and SMS take anything, user info
        /// answers the account, the log server takes the records.
        /// </summary>
        private static TestServer AccountServer()
        {
            TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                var form = HttpUtility.ParseQueryString(r.Body ?? string.Empty);
                switch (r.Path)
                {
                    case "/jsAPI/user/login":
                        return form["mobile"] == Phone && form["password"] == Password
                            ? TestServer.Answer(200, "ok", "{\"uid\":\"u1\"}")
                            : TestServer.Answer(-2001, "账号或密码错误", null);
                    case "/jsAPI/user/info":
                        return TestServer.Answer(200, "ok", UserData("u1"));
                    case "/jsAPI/user/send_verify":
                    case "/jsAPI/user/reg":
                        return TestServer.Answer(200, "ok", null);
                    default:
                        return TestServer.Answer(200, "ok", null);
                }
            }));
            LogServer.ServerAddress = server.Url;
            return server;
        }

        private static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        /// <summary>
        /// Runs the view model's private method and returns the first final result it sends under
        /// token (the "logging in" notice is skipped), or null when none comes.
        /// </summary>
        private static LoginPageResult Run(object vm, Type declaring, string method, string token)
        {
            BlockingCollection<LoginPageResult> results = new BlockingCollection<LoginPageResult>();
            object recipient = new object();
            Messenger.Default.Register<LoginPageResult>(recipient, token, r => results.Add(r));
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                declaring.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);
                DateTime end = DateTime.Now.AddSeconds(15);
                while (DateTime.Now < end)
                {
                    if (results.TryTake(out LoginPageResult r, 200) && r.LoginState != LoginStatues.Logining)
                        return r;
                }
                return null;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
                Messenger.Default.Unregister<LoginPageResult>(recipient, token);
            }
        }

        private static PasswordLoginViewMode LoginForm(string account, string password, bool autoLogin)
        {
            PasswordLoginViewMode vm = Blank<PasswordLoginViewMode>();
            vm.AccountString = account;
            vm.PasswordString = password;
            typeof(PasswordLoginViewMode).GetField("_AutoLogin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, autoLogin);
            return vm;
        }

        private static bool WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                if (done())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void RightPairSignsInWithTheUserStoresTheAccountAndLogsTheTry()
        {
            using (TestServer server = AccountServer())
            {
                LoginPageResult result = Run(LoginForm(Phone, Password, true), typeof(PasswordLoginViewMode), "SubmitLogin", "passwordloginpage");

                Assert.NotNull(result);
                Assert.Equal(LoginStatues.Successful, result.LoginState);
                Assert.Equal("u1", result.ResultData.UID);
                SeenRequest login = server.Seen("/jsAPI/user/login").Single();
                Assert.Contains("access_token=acc", login.Headers["X-AUTHORIZATION"]);
                AccountItem stored = AccountStore.Get().Instances[0];
                Assert.Equal(Phone, stored.Account);
                Assert.NotEqual(Password, stored.Password);
                Assert.Equal(Password, PasswordProtect.DecryptPassword(stored.Password));
                Assert.True(WaitFor(() => server.Seen("/tracelog/").Any(r => r.Body.Contains("\"account\":\"" + Phone + "\""))));
            }
        }

        [Fact]
        public void EmptyFieldFailsLocallyWithNoRequest()
        {
            using (TestServer server = AccountServer())
            {
                LoginPageResult result = Run(LoginForm(Phone, "  ", false), typeof(PasswordLoginViewMode), "SubmitLogin", "passwordloginpage");

                Assert.Equal(LocalCheckStatues.Failed, result.LocalCheck);
                Assert.Equal("账号密码不能为空", result.Message);
                Assert.Empty(server.Requests);
            }
        }

        /// <summary>
        /// The view model sends a failure through the WPF dispatcher from its worker, which Mono
        /// lacks; this follows its steps: NetLogin answers the server's message and no user info is
        /// asked, nothing is stored.
        /// </summary>
        [Fact]
        public void WrongPasswordEndsInTheServersMessage()
        {
            using (TestServer server = AccountServer())
            {
                NetLogin login = new NetLogin(Phone, "wrong1234");
                login.Fire();

                Assert.NotEqual(NetCodeValue.Ok, login.Code.Value);
                Assert.Equal("账号或密码错误", login.Message);
                Assert.Equal("wrong1234", HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/login").Single().Body)["password"]);
                Assert.Empty(server.Seen("/jsAPI/user/info"));
                Assert.Null(AccountStore.Get());
            }
        }

        [Fact]
        public void StoredAccountKeepsThePasswordOnlyWithAutoLogIn()
        {
            AccountStore.Store(Phone, PasswordProtect.EncryptPassword(Password));
            Assert.DoesNotContain(Password, File.ReadAllText(storeFile));
            Assert.Equal(Password, PasswordProtect.DecryptPassword(AccountStore.Get().Instances[0].Password));

            AccountStore.Store(Phone, string.Empty);
            AccountStore store = AccountStore.Get();
            Assert.Single(store.Instances);
            Assert.Equal(string.Empty, PasswordProtect.DecryptPassword(store.Instances[0].Password));
            Assert.Equal(Phone, PasswordLoginViewMode.GetAccountStore());
        }

        [Fact]
        public void DamagedProtectedPasswordOpensEmpty()
        {
            string sealedText = PasswordProtect.EncryptPassword(Password);
            Assert.NotEqual(PasswordProtect.EncryptPassword(Password), sealedText);
            Assert.Equal(string.Empty, PasswordProtect.DecryptPassword("not base64!"));
            Assert.Equal(string.Empty, PasswordProtect.DecryptPassword(Convert.ToBase64String(new byte[8])));
        }

        /// <summary>
        /// The SMS step's countdown is a WPF DispatcherTimer, so its request is made as the view
        /// model makes it; the sign-up itself runs through RegisterViewModel.
        /// </summary>
        [Fact]
        public void SignUpSendsTheFormsFieldsAndSignsIn()
        {
            using (TestServer server = AccountServer())
            {
                NetSMSCode sms = new NetSMSCode(Phone, NetSMSCodeType.REG);
                sms.Fire();
                var smsForm = HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/send_verify").Single().Body);
                Assert.Equal(Phone, smsForm["mobile"]);
                Assert.Equal("reg", smsForm["type"]);

                RegisterViewModel vm = Blank<RegisterViewModel>();
                vm.AccountString = Phone;
                vm.PasswordString = Password;
                vm.RegisterCode = "123456";
                vm.InvitationCode = "INV1";
                LoginPageResult result = Run(vm, typeof(RegisterViewModel), "Register", "registerpage");

                Assert.Equal(LoginStatues.Successful, result.LoginState);
                Assert.Equal("u1", result.ResultData.UID);
                var form = HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/reg").Single().Body);
                Assert.Equal(Phone, form["mobile"]);
                Assert.Equal(Password, form["password"]);
                Assert.Equal("123456", form["verify_code"]);
                Assert.Equal("INV1", form["inviter"]);
            }
        }

        [Fact]
        public void WeakPasswordIsRefusedByTheRuleWithNoRequest()
        {
            using (TestServer server = AccountServer())
            {
                RegisterViewModel vm = Blank<RegisterViewModel>();
                vm.AccountString = Phone;
                vm.PasswordString = "12345678";
                vm.RegisterCode = "123456";

                Assert.False(vm.AccountCheck(out string msg));
                Assert.Equal(StringResources.CryptographicCheckString, msg);
                LoginPageResult result = Run(vm, typeof(RegisterViewModel), "Register", "registerpage");
                Assert.Equal(LoginStatues.Failed, result.LoginState);
                Assert.Empty(server.Requests);

                vm.PasswordString = "abcdefgh";
                Assert.False(vm.AccountCheck(out msg));
                vm.PasswordString = Password;
                Assert.True(vm.AccountCheck(out msg));
            }
        }

        /// <summary>
        /// The WeChat page's view model holds the browser control (a WPF element), so the poll is
        /// followed through the services it calls: NetWeChatLogin gives the QR page and the token,
        /// the uid shows once the scan is reported, and NetUserInfo with that token signs in.
        /// </summary>
        [Fact]
        public void WeChatPollWaitsUntilTheScanThenSignsIn()
        {
            bool scanned = false;
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/jsAPI/user/weixin_login")
                    return TestServer.Answer(200, "ok", "{\"weixin_qrcode\":\"https://open.weixin.qq.com/connect/qrconnect?state=1\"" + (scanned ? ",\"uid\":\"w1\"" : "") + "}");
                if (r.Path == "/jsAPI/user/info")
                    return TestServer.Answer(200, "ok", UserData("w1"));
                return TestServer.Answer(200, "ok", null);
            })))
            {
                LogServer.ServerAddress = server.Url;
                NetWeChatLogin waiting = new NetWeChatLogin("ch");
                waiting.Fire();
                Assert.Equal(NetCodeValue.Ok, waiting.Code.Value);
                Assert.Contains("weixin.qq.com", waiting.WeChatQRCode);
                Assert.True(string.IsNullOrEmpty(waiting.UID));
                Assert.Equal("?from=ch", server.Seen("/jsAPI/user/weixin_login").Single().Query);

                scanned = true;
                NetWeChatLogin poll = new NetWeChatLogin("ch");
                poll.Fire();
                Assert.Equal("w1", poll.UID);
                NetUserInfo info = new NetUserInfo(poll.Token);
                info.Fire();
                Assert.Equal(NetCodeValue.Ok, info.Code.Value);
                Assert.Equal("w1", info.User.UID);
                Assert.Contains("access_token=" + waiting.Token.Access, server.Seen("/jsAPI/user/info").Single().Headers["X-AUTHORIZATION"]);
            }
        }
    }
}
