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
using briredor.Tools;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.Config;
using norlelio.LocalModel;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// Log-in, sign-up and WeChat log-in against a listener that knows one account. The view
    /// models' constructors name WPF types (KeyEventArgs commands), so they are made without their
    /// constructor and their own methods are run.
    /// </summary>
    public class LoginTests : IDisposable
    {
        private const string Phone = "13800000000";
        private const string Password = "abc12345";
        private readonly string storeFile = Path.Combine(ConfigHelper.CreateConfigDirectory(""), "accounts.json");

        public LoginTests()
        {
            File.Delete(storeFile);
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
        /// The account server: log-in knows one pair, user info answers the account, everything
        /// else is taken.
        /// </summary>
        private static TestServer AccountServer()
        {
            return new TestServer(TestServer.WithToken(r =>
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
                    default:
                        return TestServer.Answer(200, "ok", null);
                }
            }));
        }

        private static T Blank<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        /// <summary>
        /// Runs the view model's private method through Take.
        /// </summary>
        private static LoginPageResult Run(object vm, Type declaring, string method, string token, bool wait = true)
        {
            return Take(() => declaring.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null), token, wait);
        }

        /// <summary>
        /// Runs run and returns the results it sends under token at once; with wait, the first
        /// final result (the "logging in" notice is skipped), or null when none comes.
        /// </summary>
        private static LoginPageResult Take(Action run, string token, bool wait = true)
        {
            BlockingCollection<LoginPageResult> results = new BlockingCollection<LoginPageResult>();
            object recipient = new object();
            Messenger.Default.Register<LoginPageResult>(recipient, token, r => results.Add(r));
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                run();
                DateTime end = DateTime.Now.AddSeconds(wait ? 15 : 0);
                do
                {
                    if (results.TryTake(out LoginPageResult r, wait ? 200 : 0) && (r.LoginState != LoginStatues.Logining || !wait))
                        return r;
                }
                while (DateTime.Now < end);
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
            return SpinWait.SpinUntil(done, 10000);
        }

        /// <summary>
        /// Runs on this thread the step (the lambda returning returns) that the declaring type's
        /// method hands to its worker: on value when the step is the type's own, else on the
        /// method's closure holding value in its captured field.
        /// </summary>
        private static object RunStep(Type declaring, string method, Type returns, string field, object value)
        {
            MethodInfo step = declaring.GetNestedTypes(BindingFlags.NonPublic).Append(declaring).SelectMany(t => t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Single(m => m.Name.StartsWith("<" + method + ">") && m.ReturnType == returns);
            if (step.DeclaringType == declaring)
                return step.Invoke(value, null);
            object closure = Activator.CreateInstance(step.DeclaringType);
            step.DeclaringType.GetField(field).SetValue(closure, value);
            return step.Invoke(closure, null);
        }

        /// <summary>
        /// With auto log-in the password is stored protected, and the next page (InitAccount, run
        /// by its constructor) fills the form from the store and submits it.
        /// </summary>
        [Fact]
        public void RightPairSignsInStoresThePasswordAndAutoLogInSubmitsItAgain()
        {
            using (TestServer server = AccountServer())
            {
                LoginPageResult result = Run(LoginForm(Phone, Password, true), typeof(PasswordLoginViewMode), "SubmitLogin", "passwordloginpage");

                Assert.Equal(LoginStatues.Successful, result.LoginState);
                Assert.Equal("u1", result.ResultData.UID);
                Assert.Contains("access_token=acc", server.Seen("/jsAPI/user/login").Single().Headers["X-AUTHORIZATION"]);
                Assert.DoesNotContain(Password, File.ReadAllText(storeFile));
                Assert.True(WaitFor(() => server.Seen("/tracelog/").Any(r => r.Body.Contains("\"account\":\"" + Phone + "\""))));

                PasswordLoginViewMode next = LoginForm(null, null, true);
                result = Run(next, typeof(PasswordLoginViewMode), "InitAccount", "passwordloginpage");
                Assert.Equal(Phone, next.AccountString);
                Assert.Equal(Password, next.PasswordString);
                Assert.Equal(LoginStatues.Successful, result.LoginState);
                Assert.Equal(2, server.Seen("/jsAPI/user/login").Count);
            }
        }

        [Fact]
        public void WithoutAutoLogInOnlyTheAccountIsStoredAndNothingIsSubmitted()
        {
            using (TestServer server = AccountServer())
            {
                Assert.Equal(LoginStatues.Successful, Run(LoginForm(Phone, Password, false), typeof(PasswordLoginViewMode), "SubmitLogin", "passwordloginpage").LoginState);
                Assert.Equal(Phone, PasswordLoginViewMode.GetAccountStore());

                PasswordLoginViewMode next = LoginForm(null, null, true);
                Assert.Null(Run(next, typeof(PasswordLoginViewMode), "InitAccount", "passwordloginpage", false));
                Assert.Equal(Phone, next.AccountString);
                Assert.True(string.IsNullOrEmpty(next.PasswordString));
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
        /// SubmitLogin's worker sends the refusal through DispatcherHelper, which under Mono can't
        /// post from a worker to the UI thread; one level down, the worker runs on this thread as
        /// the UI thread, where DispatcherHelper sends it at once. The page's token gets the
        /// server's message, the try's record carries it, no user info is asked, nothing is stored.
        /// </summary>
        [Fact]
        public void WrongPasswordShowsTheServersMessageOnThePageAndNothingIsStored()
        {
            using (TestServer server = AccountServer())
            {
                DispatcherHelper.Reset();
                DispatcherHelper.Initialize();
                LoginPageResult result = Take(() => RunStep(typeof(PasswordLoginViewMode), "SubmitLogin", typeof(NetUserInfo), null, LoginForm(Phone, "wrong1234", true)), "passwordloginpage");

                Assert.Equal(LoginStatues.Failed, result.LoginState);
                Assert.Equal("账号或密码错误", result.Message);
                Assert.True(WaitFor(() => server.Seen("/tracelog/").Any(r => r.Body.Contains("账号或密码错误"))));
                Assert.Equal("wrong1234", HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/login").Single().Body)["password"]);
                Assert.Empty(server.Seen("/jsAPI/user/info"));
                Assert.Null(AccountStore.Get());
            }
        }

        /// <summary>
        /// RegisterViewModel.SubCode (发送验证码) starts its countdown on WPF's Application, so Mono
        /// can't run it; one level down, the request SubCode hands to its worker runs on SubCode's
        /// closure. The sign-up itself runs through RegisterViewModel.
        /// </summary>
        [Fact]
        public void SignUpSendsTheFormsFieldsAndSignsIn()
        {
            using (TestServer server = AccountServer())
            {
                RegisterViewModel vm = Blank<RegisterViewModel>();
                vm.AccountString = Phone;
                RunStep(typeof(RegisterViewModel), "SubCode", typeof(NetSMSCode), "<>4__this", vm);
                var smsForm = HttpUtility.ParseQueryString(server.Seen("/jsAPI/user/send_verify").Single().Body);
                Assert.Equal(Phone, smsForm["mobile"]);
                Assert.Equal("reg", smsForm["type"]);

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

                LoginPageResult result = Run(vm, typeof(RegisterViewModel), "Register", "registerpage");
                Assert.Equal(LoginStatues.Failed, result.LoginState);
                Assert.Equal("error：" + StringResources.CryptographicCheckString, result.Message);
                Assert.Empty(server.Requests);
            }
        }

        /// <summary>
        /// UserLoginInfoViewModel's log-out (LogOut, ClearLogin, NetLogout) names the message box
        /// result and view models with WPF-typed fields (voice, WeChat log-in), so Mono can't run
        /// it, nor see the state or the cached token change; one level down, the server's log-out
        /// call that NetLogout hands to its worker runs on NetLogout's closure with the session's token.
        /// </summary>
        [Fact]
        public void LogOutTellsTheServerWithTheSessionsToken()
        {
            using (TestServer server = AccountServer())
            {
                RunStep(typeof(UserLoginInfoViewModel), "NetLogout", typeof(void), "token", new TokenInfo { Access = "user", Secret = "s" });
                Assert.Contains("access_token=user", server.Seen("/jsAPI/user/logout").Single().Headers["X-AUTHORIZATION"]);
            }
        }

        /// <summary>
        /// The WeChat view models hold WPF-typed fields, and the scan is read from the page the
        /// browser control shows, so the log-in is followed through its services: NetWeChatLogin
        /// gives the QR page and the token, and NetUserInfo with that token signs in.
        /// </summary>
        [Fact]
        public void WeChatLogInGivesTheQrPageAndItsTokenSignsIn()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/jsAPI/user/weixin_login")
                    return TestServer.Answer(200, "ok", "{\"weixin_qrcode\":\"https://open.weixin.qq.com/connect/qrconnect?state=1\"}");
                if (r.Path == "/jsAPI/user/info")
                    return TestServer.Answer(200, "ok", UserData("w1"));
                return TestServer.Answer(200, "ok", null);
            })))
            {
                NetWeChatLogin wechat = new NetWeChatLogin("ch");
                wechat.Fire();
                Assert.Equal(NetCodeValue.Ok, wechat.Code.Value);
                Assert.Contains("weixin.qq.com", wechat.WeChatQRCode);
                Assert.Equal("?from=ch", server.Seen("/jsAPI/user/weixin_login").Single().Query);

                NetUserInfo info = new NetUserInfo(wechat.Token);
                info.Fire();
                Assert.Equal("w1", info.User.UID);
                Assert.Contains("access_token=" + wechat.Token.Access, server.Seen("/jsAPI/user/info").Single().Headers["X-AUTHORIZATION"]);
            }
        }
    }
}
