/*
 * Tests that run the client's signed HTTP services, its file logger, its action queue and its TCP
 * relay against local servers. TestServer records each request and answers it through a handler,
 * and WithToken adds the answer to the token request. Each test builds the object, runs it once,
 * and then checks both what the server saw and what the object reports. LogHepler's output level
 * is static and shared, so the test that changes it restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using briredor.BLL.NetService;
using briredor.Tools;
using Xunit;

namespace tests
{
    public class SignedRequestTests
    {
        [Fact]
        public void UserInfoIsAskedWithTokenAndSignatureAndItsAnswerLands()
        {
            // The asserts below expect the token that WithToken hands out to be access "acc" with
            // secret "sec"; the handler answers every other path with the same user record.
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
                TestServer.Answer(200, "fine", "{\"uid\":\"42\",\"nickname\":\"\",\"mobile\":\"13800000000\",\"is_vip\":true,\"kcoin\":\"7\"}"))))
            {
                // With no token given, Fire first asks /site/token, as the Contains check on the
                // paths expects, and only then asks for the user info.
                NetUserInfo info = new NetUserInfo(null);
                info.Fire();

                var paths = server.Requests.Select(x => x.Path).ToList();
                Assert.Equal("/jsAPI/user/info", paths.Last());
                Assert.Contains("/site/token", paths);
                SeenRequest request = server.Seen("/jsAPI/user/info").Single();
                // The header is "key=value;key=value"; each pair is split on '=' and only its
                // first two parts are kept, so a repeated key would make ToDictionary throw.
                var auth = request.Headers["X-AUTHORIZATION"].Split(';').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);
                Assert.Equal("acc", auth["access_token"]);
                // The signature is recomputed from the path, an empty second argument, GET, the
                // header's own timestamp and the secret "sec", so the check does not depend on the
                // clock.
                Assert.Equal(NetBase.GenerateSignature("/jsAPI/user/info", "", "GET", auth["timestamp"], "sec"), auth["signature"]);

                Assert.Equal(NetCodeValue.Ok, info.Code.Value);
                Assert.Equal("fine", info.Message);
                Assert.Equal("42", info.User.UID);
                Assert.True(info.User.Is_Vip);
                // The answer's nickname is empty, and NickName is expected to hold the mobile
                // number instead.
                Assert.Equal("13800000000", info.User.NickName);
            }
        }

        [Fact]
        public void AnHttpErrorOrNoServerIsReportedWithoutThrowing()
        {
            // Every request, the token request included, gets status 500 with an empty JSON body.
            using (TestServer server = new TestServer(r => "{}") { StatusCode = 500 })
            {
                NetUserInfo info = new NetUserInfo(null);
                info.Fire();
                // The HTTP error is expected in WebExceptionStatusCode, with no exception leaving
                // Fire.
                Assert.Equal(WebExceptionStatus.ProtocolError, info.WebExceptionStatusCode);
                Assert.NotEqual(NetCodeValue.Ok, info.Code.Value);
                Assert.Null(info.User);
            }
            // The server was disposed with the using block, so nothing listens and the same call
            // must end in ConnectFailure.
            NetUserInfo nobody = new NetUserInfo(null);
            nobody.Fire();
            Assert.Equal(WebExceptionStatus.ConnectFailure, nobody.WebExceptionStatusCode);
            Assert.NotEqual(NetCodeValue.Ok, nobody.Code.Value);
        }
    }

    public class LogHeplerTests
    {
        [Fact]
        public void EntriesBelowTheOutputLevelAreDroppedAndOthersReachTheFile()
        {
            // The GUID folder does not exist yet, so the first write below must also create the
            // folder.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "test.log");
            // OutLogLevel is static and shared by every test, so it is restored in the finally
            // block.
            LogLevel kept = LogHepler.OutLogLevel;
            try
            {
                LogHepler.SetLogLevel(LogLevel.Warn);
                // Info is below the Warn level set above, so with asyn false nothing, not even the
                // file, may exist when WriteLog returns.
                LogHepler.WriteLog("quiet entry", path, LogLevel.Info, asyn: false);
                Assert.False(File.Exists(path));
                LogHepler.WriteLog("loud entry", path, LogLevel.Error, asyn: false);
                string text = File.ReadAllText(path);
                Assert.Contains("loud entry", text);
                Assert.Contains("[Error]", text);
                Assert.DoesNotContain("quiet entry", text);
            }
            finally
            {
                LogHepler.SetLogLevel(kept);
            }
        }

        [Fact]
        public void TheStaticExceptionLoggerWritesAtOnceWhenAskedWithTimestampAndWithoutAPath()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "error.log");
            LogHepler.WriteErrorLog(new Exception("given path"), errorPath: path, asyn: false);
            // The expected line is a date, a time with a millisecond part after a third colon,
            // then "[Error]msg:" and the exception's message.
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d+ \[Error\]msg:given path"), File.ReadAllText(path));

            // With no path the entry goes to the day's file in the application's folder.
            string daily = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DateTime.Now.ToString("yyMMdd") + ".log");
            // Deleting the day's file first means the later Contains check can only pass on this
            // call's entry.
            File.Delete(daily);
            try
            {
                LogHepler.WriteErrorLog(new Exception("no path"), asyn: false);
                Assert.Contains("msg:no path", File.ReadAllText(daily));
            }
            finally
            {
                File.Delete(daily);
            }
        }

        [Fact]
        public void ALogWhoseNameHoldsTheMarkerLettersIsStillWrittenBesideOtherLogs()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The log already holds "first" and sits beside another .log file; the new entry must
            // be appended after it, not overwrite it.
            string path = Path.Combine(dir, "drink.log");
            File.WriteAllText(path, "first\n");
            File.WriteAllText(Path.Combine(dir, "other.log"), "");
            LogHepler.WriteLog("second entry", path, LogLevel.Error, asyn: false);
            string text = File.ReadAllText(path);
            Assert.StartsWith("first", text);
            Assert.Contains("second entry", text);
        }
    }

    public class QueueAppendableTests
    {
        [Fact]
        public void AnActionsInvalidOperationDoesNotStopTheQueue()
        {
            // The first action throws; the second must still run, which the 10-second wait on ran
            // proves.
            var queue = new QueueAppendable();
            var ran = new ManualResetEventSlim();
            queue.Append(() => throw new InvalidOperationException("action failed"));
            queue.Append(() => ran.Set());
            Assert.True(ran.Wait(10000));
            // Wait(0) is false while the queue is alive, and after Dispose Wait is expected to
            // return true within 10 seconds.
            Assert.False(queue.Wait(0));
            queue.Dispose();
            Assert.True(queue.Wait(10000));
        }
    }

    public class TcpRelayTests
    {
        [Fact]
        public void DelaysAreMinusOneWithoutAttemptsAndTheMinimumLeavesLostOnesOut()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var relay = new TcpRelay("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            {
                // With no pings yet, both the maximum and the minimum are -1.
                Assert.Equal(-1, relay.GetMaximum());
                Assert.Equal(-1, relay.GetMinimun());

                // The first ping reaches the listener; after Stop the second one fails, so the
                // loss is 1 of 2 = 50, and the minimum and maximum both come from the single
                // reply.
                relay.Ping(1, 0);
                listener.Stop();
                relay.Ping(1, 0);
                Assert.Equal(50, relay.GetLoss());
                Assert.InRange(relay.GetMinimun(), 0, 999);
                Assert.Equal(relay.GetMaximum(), relay.GetMinimun());
            }
        }
    }
}
