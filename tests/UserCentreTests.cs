/*
 * Tests the user-centre view models and network services against a TestServer. Handlers keep their
 * state in concurrent dictionaries, which lets a test change the answers in the middle of a test
 * while the serve thread reads them. Form decodes a URL-encoded body into a dictionary for the
 * asserts. LoggedIn prepares the shared login view model that the task test needs, and that test's
 * finally logs it out again. Feedback catches the results that UserFeedBackViewModel sends through
 * the MvvmLight Messenger under the "feedbackpage" token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.NetService;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// The user centre against a listener standing for the account server: personal data, the
    /// message poll, tasks and rewards, feedback.
    /// </summary>
    public class UserCentreTests
    {
        /// <summary>
        /// A null body gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> Form(string body)
        {
            var form = HttpUtility.ParseQueryString(body ?? string.Empty);
            return form.AllKeys.ToDictionary(k => k, k => form[k]);
        }

        /// <summary>
        /// Builds one message's JSON, with status as a string and display_type as a number.
        /// </summary>
        private static string Message(string id, string status, int displayType, string category = "system")
        {
            return "{\"id\":\"" + id + "\",\"title\":\"标题" + id + "\",\"abstract\":\"摘要" + id + "\",\"content\":\"内容" + id
                + "\",\"category\":\"" + category + "\",\"display_type\":" + displayType + ",\"status\":\"" + status + "\",\"create_time\":\"2024-01-0" + id + " 10:00:00\"}";
        }

        [Fact]
        public void ProfileIsFetchedAndAChangedFieldIsSubmittedAsTheServerReadsIt()
        {
            // Assigned on the serve thread when the POST arrives, and read after
            // SubmitPersonalInfo returns.
            SeenRequest submitted = null;
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                // GET fetches the profile and POST submits it. Both use the same path and differ
                // only by method.
                if (r.Path == "/jsAPI/user/detail" && r.Method == "GET")
                    return TestServer.Answer(200, "ok", "{\"detail\":{\"uid\":\"u1\",\"realname\":\"张三\",\"gender\":\"1\",\"birthday\":\"1990-01-02\","
                        + "\"contact_address\":{\"name\":\"张三\",\"address\":\"老地址\"}}}");
                if (r.Path == "/jsAPI/user/detail" && r.Method == "POST")
                {
                    submitted = r;
                    return TestServer.Answer(200, "保存成功", null);
                }
                return TestServer.Answer(-2000, "none", null);
            })))
            {
                AddUserInfoViewModel vm = new AddUserInfoViewModel();
                vm.Init();
                Assert.Equal("张三", vm.PersonalInfo.RealName);
                Assert.Equal("老地址", vm.PersonalInfo.Contact_Address.Address);

                vm.PersonalInfo.RealName = "李四";
                // The address holds spaces and an ampersand, which would split the form field if
                // the value were not encoded.
                vm.PersonalInfo.Contact_Address.Address = "北京市 A&B 路 1 号";
                Assert.True(vm.SubmitPersonalInfo(out string message));
                Assert.Equal("保存成功", message);

                Dictionary<string, string> form = Form(submitted.Body);
                Assert.Equal("李四", form["realname"]);
                // The fields that were not changed still have to be sent with their fetched
                // values.
                Assert.Equal("1", form["gender"]);
                Assert.Equal("1990-01-02", form["birthday"]);
                // contact_address is sent as a JSON string inside the form, so it is parsed again
                // here.
                Assert.Equal("北京市 A&B 路 1 号", Newtonsoft.Json.Linq.JObject.Parse(form["contact_address"])["address"].ToString());
                // The header carries the access token that WithToken answered.
                Assert.Contains("access_token=acc", submitted.Headers["X-AUTHORIZATION"]);
            }
        }

        [Fact]
        public void ARefusedProfileSubmitKeepsTheServersMessage()
        {
            // The detail GET is refused as well, yet the test still sets Birthday, so it expects
            // PersonalInfo to exist after a failed Init.
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(-2000, "生日格式不正确", null))))
            {
                AddUserInfoViewModel vm = new AddUserInfoViewModel();
                vm.Init();
                vm.PersonalInfo.Birthday = "tomorrow";
                Assert.False(vm.SubmitPersonalInfo(out string message));
                Assert.Equal("生日格式不正确", message);
            }
        }

        /// <summary>
        /// UserMessageViewModel does not load under Mono (its context-menu field is a WPF type), so
        /// its poll's own rules (newest id kept, merge, unread flag, popup) are not reached here;
        /// what it calls is: a query sends the id it asks after and reads the page (messages with
        /// their status and display type, has_next, the online-display setting), and marking one
        /// read sends its id.
        /// </summary>
        [Fact]
        public void AMessageQuerySendsItsLastIdAndReadsThePageAndMarkingOneReadSendsItsId()
        {
            // Maps each message id to its read status, and the handler reads it on every query.
            ConcurrentDictionary<string, string> status = new ConcurrentDictionary<string, string>();
            status["1"] = "1";
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/jsAPI/msg/query")
                {
                    // Only messages with an id above max_id are returned. Sorting the id strings
                    // gives numeric order only because every id here has a single digit.
                    int maxid = int.Parse(HttpUtility.ParseQueryString(r.Query)["max_id"]);
                    string list = string.Join(",", status.Keys.Where(id => int.Parse(id) > maxid).OrderBy(id => id)
                        .Select(id => Message(id, status[id], id == "3" ? (int)MessageDisplayType.Popup : (int)MessageDisplayType.Message)));
                    return TestServer.Answer(200, "ok", "{\"list\":[" + list + "],\"has_next\":false,\"current_online_display\":1}");
                }
                return r.Path == "/jsAPI/msg/read" ? TestServer.Answer(200, "ok", null) : TestServer.Answer(-2000, "none", null);
            })))
            {
                // The last argument is sent as max_id. The query asserted below shows that the
                // poll's "1" arrives as max_id=1.
                NetMessage first = new NetMessage(null, 0, 99, 0, "0");
                first.Fire();
                Assert.Equal("1", first.MessageContents.Single().ID);
                Assert.False(first.Has_Next);
                Assert.Equal(1, first.Current_Online_Display);

                // Two unread messages are added between the first query and the poll.
                status["2"] = "0";
                status["3"] = "0";
                NetMessage poll = new NetMessage(null, 0, 99, 0, "1");
                poll.Fire();
                Assert.Equal("1", HttpUtility.ParseQueryString(server.Seen("/jsAPI/msg/query").Last().Query)["max_id"]);
                Assert.Equal(new[] { "2", "3" }, poll.MessageContents.Select(x => x.ID).ToArray());
                Assert.All(poll.MessageContents, x => Assert.Equal("0", x.Status));
                // Index 1 is message 3, the popup.
                Assert.Equal((int)MessageDisplayType.Popup, poll.MessageContents[1].DisplayType);

                NetMessageMarkRed mark = new NetMessageMarkRed(null, "2");
                mark.Fire();
                Assert.Equal(NetCodeValue.Ok, mark.Code.Value);
                SeenRequest read = server.Seen("/jsAPI/msg/read").Single();
                Assert.Equal("POST", read.Method);
                // The id is sent in the POST form, not in the query string.
                Assert.Equal("2", Form(read.Body)["id"]);
            }
        }

        /// <summary>
        /// Every test shares SimpleIoc.Default, so the login view model is only registered if it is
        /// not registered yet.
        /// </summary>
        private static void LoggedIn()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            DispatcherHelper.Initialize();
            if (!SimpleIoc.Default.IsRegistered<UserLoginInfoViewModel>()) SimpleIoc.Default.Register<UserLoginInfoViewModel>();
            ViewModelLocator.UserLogInfo.UserInfo = new UserInfo { UID = "u1" };
            ViewModelLocator.UserLogInfo.LoginState = LoginStatus.Login;
        }

        /// <summary>
        /// finished is "1" for a task whose reward can be claimed, "2" for one already claimed, and
        /// empty for one not done.
        /// </summary>
        private static string TaskJson(string id, string finished)
        {
            return "{\"id\":\"" + id + "\",\"title\":\"任务" + id + "\",\"game_id\":\"g" + id + "\",\"reward\":\"60\",\"finished\":\"" + finished + "\"}";
        }

        /// <summary>
        /// The task view model's refresh reads every page and pairs the labels with their tasks; a
        /// claim (its reward click, without the message window it opens after) sends the task's
        /// id and the refreshed list shows the new state, while a refused claim leaves the task as
        /// it was.
        /// </summary>
        [Fact]
        public void TasksAreListedARewardUpdatesTheTaskAndARefusedClaimLeavesIt()
        {
            ConcurrentDictionary<string, string> finished = new ConcurrentDictionary<string, string>();
            finished["1"] = "1";
            finished["2"] = "";
            finished["3"] = "";
            LoggedIn();
            try
            {
                using (TestServer server = new TestServer(TestServer.WithToken(r =>
                {
                    if (r.Path == "/jsAPI/task/query")
                    {
                        // Page "0" answers tasks 1 and 2 with has_next true; any other page
                        // answers task 3 with has_next false. Label 9 lists no tasks, and the test
                        // expects it to be left out.
                        bool firstPage = HttpUtility.ParseQueryString(r.Query)["page"] == "0";
                        string tasks = firstPage ? TaskJson("1", finished["1"]) + "," + TaskJson("2", finished["2"]) : TaskJson("3", finished["3"]);
                        return TestServer.Answer(200, "ok", "{\"tasks\":[" + tasks + "],\"has_next\":" + (firstPage ? "true" : "false")
                            + ",\"labels_all\":[{\"id\":\"1\",\"name\":\"日常\",\"tasks\":[\"1\",\"2\"]},{\"id\":\"2\",\"name\":\"新手\",\"tasks\":[\"3\"]},{\"id\":\"9\",\"name\":\"空\",\"tasks\":[]}]}");
                    }
                    if (r.Path == "/jsAPI/task/reward")
                    {
                        string id = Form(r.Body)["id"];
                        // Only a task whose state is "1" can be claimed. A successful claim sets
                        // it to "2", so claiming again is refused.
                        if (finished[id] != "1")
                            return TestServer.Answer(-2000, "任务尚未完成", null);
                        finished[id] = "2";
                        return TestServer.Answer(200, "领取成功，获得60分钟", null);
                    }
                    return TestServer.Answer(-2000, "none", null);
                })))
                {
                    // GetUninitializedObject creates the view model without running any
                    // constructor, so it has only what UpdateUserTasks sets up.
                    UserTaskVieModel vm = (UserTaskVieModel)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(UserTaskVieModel));
                    vm.UpdateUserTasks();
                    Assert.Equal(new[] { "1", "2", "3" }, vm.TaskDataConent.Select(x => x.ID).ToArray());
                    Assert.Equal(new[] { "日常", "新手" }, vm.TaskLabelDateConent.Select(x => x.TaskLabel.Name).ToArray());
                    Assert.Equal(new[] { "1", "2" }, vm.TaskLabelDateConent[0].Tasks.Select(x => x.ID).ToArray());
                    // NewTask is expected to be true while task 1 is waiting to be claimed.
                    Assert.True(vm.NewTask);

                    MethodInfo claim = typeof(UserTaskVieModel).GetMethod("UserTaskRewardClick", BindingFlags.NonPublic | BindingFlags.Instance);
                    claim.Invoke(vm, new object[] { vm.TaskDataConent[0] });
                    // The claim finishes asynchronously, so the test waits up to 10 seconds for
                    // the refreshed list to show task 1 as "2".
                    Assert.True(SpinWait.SpinUntil(() => vm.TaskDataConent.Single(x => x.ID == "1").Finished == "2", 10000));
                    Assert.Equal("1", Form(server.Seen("/jsAPI/task/reward").Single().Body)["id"]);

                    // Counts the queries made so far, so the test can tell when the refresh after
                    // the refused claim has finished.
                    int queries = server.Seen("/jsAPI/task/query").Count;
                    claim.Invoke(vm, new object[] { vm.TaskDataConent.Single(x => x.ID == "2") });
                    // A refresh reads both pages, so two more queries mean the list has been
                    // reloaded.
                    Assert.True(SpinWait.SpinUntil(() => server.Seen("/jsAPI/task/query").Count >= queries + 2, 10000));
                    Assert.Equal("2", Form(server.Seen("/jsAPI/task/reward").Last().Body)["id"]);
                    Assert.Equal("", vm.TaskDataConent.Single(x => x.ID == "2").Finished);
                }
            }
            finally
            {
                // Restores the logged-out state on the shared view model, so later tests do not
                // see this user.
                ViewModelLocator.UserLogInfo.LoginState = LoginStatus.UnLogin;
                ViewModelLocator.UserLogInfo.UserInfo = null;
            }
        }

        /// <summary>
        /// The results are read right after SubmitFeedBack returns, so only messages sent during
        /// that call are counted. Unregistering in finally keeps later tests from adding to this
        /// list.
        /// </summary>
        private static List<FeedbackPageResult> Feedback(UserFeedBackViewModel vm)
        {
            List<FeedbackPageResult> results = new List<FeedbackPageResult>();
            object recipient = new object();
            Messenger.Default.Register<FeedbackPageResult>(recipient, "feedbackpage", r => results.Add(r));
            try
            {
                vm.SubmitFeedBack();
            }
            finally
            {
                Messenger.Default.Unregister<FeedbackPageResult>(recipient, "feedbackpage");
            }
            return results;
        }

        [Fact]
        public void EmptyFeedbackIsRefusedLocallyWithNoRequest()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(200, "ok", null))))
            {
                // Content made only of spaces counts as empty.
                FeedbackPageResult result = Feedback(new UserFeedBackViewModel { Content = "   ", GameName = "Legends" }).Single();
                Assert.Equal(LocalCheckStatues.Failed, result.LocalCheck);
                Assert.Equal("反馈内容不能为空", result.Message);

                // Game feedback that has content but no GameName is refused as well.
                result = Feedback(new UserFeedBackViewModel { GameFeedBack = true, Content = "请加入这个游戏" }).Single();
                Assert.Equal(LocalCheckStatues.Failed, result.LocalCheck);
                // No request reaches the server at all, not even the token call.
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void SentFeedbackReachesTheServerWithItsFieldsAndEndsOnTheSuccessPage()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
                r.Path == "/jsAPI/user/feedback" ? TestServer.Answer(200, "感谢反馈", null) : TestServer.Answer(-2000, "none", null))))
            {
                // The spaces and the ampersand check that the form encoding keeps the text intact.
                UserFeedBackViewModel vm = new UserFeedBackViewModel { Content = "加速后 掉线&卡顿", GameName = "Legends" };
                FeedbackPageResult result = Feedback(vm).Single();

                SeenRequest sent = server.Seen("/jsAPI/user/feedback").Single();
                Assert.Equal("POST", sent.Method);
                Dictionary<string, string> form = Form(sent.Body);
                Assert.Equal("加速后 掉线&卡顿", form["comment"]);
                Assert.Equal("Legends", form["game_name"]);
                Assert.Equal(PageStatues.Switch, result.PageState);
                Assert.Equal(LocalCheckStatues.Successful, result.LocalCheck);
                Assert.Equal("感谢反馈", result.Message);
                Assert.Same(vm, result.PageDataContext);
                // On success the content is cleared, so the form starts empty next time.
                Assert.Equal(string.Empty, vm.Content);
            }
        }

        [Fact]
        public void FeedbackTheServerRefusesEndsOnTheFailurePageWithItsMessage()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(-2000, "提交过于频繁", null))))
            {
                UserFeedBackViewModel vm = new UserFeedBackViewModel { Content = "无法连接" };
                FeedbackPageResult result = Feedback(vm).Single();
                // On a refusal the page state is Unknow, the server's message is kept in
                // ResultMessage, and the content stays for the user to retry.
                Assert.Equal(PageStatues.Unknow, result.PageState);
                Assert.Equal("提交过于频繁", vm.ResultMessage);
                Assert.Equal("无法连接", vm.Content);
            }
        }
    }
}
