/*
 * Launches the external kk_eyes.exe helper and talks to it over a named pipe whose name is a fresh
 * GUID passed on the command line. Once the helper connects, the controller sends it the game,
 * node, server and timing options. Each reading the helper sends back is raised through
 * KKEyesDataChanged and posted to the log server. All state lives in static fields set by
 * StartKKEyes, so it must run before SetKKeyesTimes or any pipe callback. While the interval
 * differs from kk_time, readings are buffered and only the worst of each batch is posted.
 */
using norlelio.ViewModel;
using briredor.Tools;
using briredor.Log;
using NamedPipeWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using briredor.KKLog;
using briredor.Model;

namespace norlelio.BLL.AcceleService
{
    public class KKEyeController
    {
        static Process Instance;
        static briredor.BLL.Mode.GameInfo game_info;
        static string game_node;
        static string kk_server;
        static int max_delaycount;
        static int current_time_space;
        public static int kk_port;
        public static int kk_time;
        public static int kk_count;
        static NamedPipeServer<object> kkeyes_pipe;

        public static bool IsRun { get; set; }

        public static event EventHandler<KKEventArs> KKEyesDataChanged;

        public static void StartKKEyes(briredor.BLL.Model.LocalGameInfo game, string server, string port, int time = 60000, int count = 4)
        {
            IsRun = true;
            game_info = game;
            game_node = game.IP;
            kk_server = server;
            kk_port = int.Parse(port);
            kk_time = time;
            current_time_space = kk_time;
            kk_count = count;
            int seconds = kk_time / 1000;
            // Batch size for the buffering in Kkeyes_pipe_ClientMessage: one reading per second of
            // the interval, at least one. For example, 60000 ms gives 60, and 500 ms gives 0,
            // which is raised to 1.
            max_delaycount = seconds < 1 ? 1 : seconds;
            // Drops any partial batch left from an earlier run so it cannot mix with the new one.
            delays.Clear();
            if (Directory.Exists("log"))
            {
                try
                {
                    // Removes the previous run's helper log; a failed delete is ignored.
                    if (File.Exists("log\\kk_eyes.log"))
                    {
                        File.Delete("log\\kk_eyes.log");
                    }
                }
                catch { }
            }

            try
            {
                // Up to five kill rounds, 500 ms apart, ending early once no kk_eyes process
                // remains; if some survive all five rounds, startup continues anyway.
                for (int i = 0; i < 5; i++)
                {
                    foreach (var p in Process.GetProcessesByName("kk_eyes"))
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                    }

                    if (Process.GetProcessesByName("kk_eyes").Count() == 0) { break; }
                    Thread.Sleep(500);
                }

                // The pipe name is unique per start and reaches the helper through the -e
                // argument, so the helper connects to this server only.
                string pipeguid = Guid.NewGuid().ToString();
                kkeyes_pipe = new NamedPipeServer<object>(pipeguid);
                // Handlers are attached before Start so that a client connecting at once still
                // triggers them.
                kkeyes_pipe.ClientMessage += Kkeyes_pipe_ClientMessage;
                kkeyes_pipe.ClientConnected += Kkeyes_pipe_ClientConnected;
                kkeyes_pipe.Error += Kkeyes_pipe_Error;
                kkeyes_pipe.Start();

                Instance = Snippets.GetProcess();
                Instance.StartInfo.FileName = "kk_eyes.exe";
                Instance.StartInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory();
                // -e passes the pipe name and -l passes the current log level as its integer
                // value.
                Instance.StartInfo.Arguments = $"-e \"{pipeguid}\" -l {(int)LogHepler.OutLogLevel}";
                Instance.ErrorDataReceived += Instance_ErrorDataReceived;
                Instance.StartInfo.Verb = "runas";
                Instance.Start();
                Instance.BeginErrorReadLine();
            }
            catch (Exception e)
            {
                // A failure here is only logged; IsRun stays true.
                ErrorHelper.ErrorPutting(e, e?.TargetSite?.Name);
            }

        }

        /// <summary>
        /// Records the new interval and tells the helper about it. Once current_time_space differs
        /// from kk_time, incoming readings are batched. If StartKKEyes has not run, kkeyes_pipe is
        /// null and the exception is caught and logged.
        /// </summary>
        public static void SetKKeyesTimes(int time)
        {
            try
            {
                current_time_space = time;
                kkeyes_pipe.PushMessage(new KKEyesOptions
                {
                    optionStatus = OptionStatus.TimeChanged,
                    time_space = time
                });
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e?.TargetSite?.Name);
            }
        }

        private static void Kkeyes_pipe_ClientConnected(NamedPipeConnection<object, object> connection)
        {
            try
            {
                if (!connection.IsConnected)
                {
                    return;
                }

                LogHepler.WriteLog(log: $"kkeyes is connected", path: "log\\kk_eyes.log", LogLevel.Debug, 5242880, true, "nk", true, true);

                // A host name is resolved to its first DNS address, and the result overwrites
                // kk_server, so later connections skip the lookup. On a lookup failure the name is
                // kept and the error is logged.
                if (!IPAddress.TryParse(kk_server, out _))
                {
                    try
                    {
                        var dns = Dns.GetHostEntry(kk_server);
                        if (dns.AddressList.Any())
                        {
                            kk_server = dns.AddressList[0]?.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorHelper.ErrorPutting(e, e?.TargetSite?.Name,errorType:GlobalErrorType.Controller);
                    }

                }
                // time_space carries the interval given at start (kk_time), not one changed later
                // by SetKKeyesTimes.
                kkeyes_pipe.PushMessage(new KKEyesOptions
                {
                    gameid = game_info.ID,
                    gamename = game_info.Name,
                    game_node = game_node,
                    game_detection_port = 22583,
                    log_mode = (int)LogHepler.OutLogLevel,
                    server = kk_server,
                    server_port = kk_port,
                    time_space = kk_time,
                    kk_count = kk_count,
                    defaultgateway = AccelerateHeleper.Instance.DefaultGateway?.ToString()
                });


            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e?.TargetSite?.Name);
            }
        }

        private static void Kkeyes_pipe_Error(Exception exception)
        {
            // Pipe errors are reported only when the log level is Debug.
            if (LogHepler.OutLogLevel == LogLevel.Debug)
            {
                ErrorHelper.ErrorPutting(exception, exception?.TargetSite?.Name);
            }
        }

        /// <summary>
        /// Buffer for readings awaiting a batch decision; it is shared across calls and cleared by
        /// StartKKEyes and after each batch.
        /// </summary>
        static List<KKeyesData> delays = new List<KKeyesData>();

        private static void Kkeyes_pipe_ClientMessage(NamedPipeConnection<object, object> connection, object message)
        {
            try
            {
                // A message that is not a KKeyesData throws here and is logged by the catch below.
                var reading = (KKeyesData)message;
                // Subscribers get every reading, before any batching, with the pipe connection as
                // sender.
                KKEyesDataChanged?.Invoke(connection, new KKEventArs
                {
                    Data = reading
                });
                // For example, with kk_time 60000 (batch size 60) and SetKKeyesTimes(1000),
                // readings 1 to 59 are only buffered. The 60th causes the one with the highest
                // avg_delay to be posted and the buffer to be cleared. When the interval equals
                // kk_time, every reading is posted directly.
                if (current_time_space != kk_time)
                {
                    delays.Add(reading);
                    if (delays.Count < max_delaycount)
                    {
                        return;
                    }
                    else
                    {
                        reading = delays.OrderByDescending(x => x.avg_delay).FirstOrDefault();
                        delays.Clear();
                    }
                }

                // Delay and loss are sent as strings. uid is null when no user info is loaded.
                KKLogServer.Instance.LogPost(new KKEyesDataAction
                {
                    GameID = game_info.ID,
                    NodeIP = game_node,
                    Delay = reading.avg_delay.ToString(),
                    Loss = reading.loss.ToString(),
                    Mode = ViewModelLocator.LocalNode.CurrentAccelerGamenNodeSource.Mode
                }, uid: ViewModelLocator.UserLogInfo?.UserInfo?.UID);
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e?.TargetSite?.Name);
            }
        }

        private static void Instance_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Blank stderr lines are skipped; each other line is logged as an error.
                if (!string.IsNullOrEmpty(e.Data))
                {
                    ErrorHelper.ErrorPutting(new Exception(e.Data), $"kk_eyes error");
                }
            }
            catch
            {

            }
        }

        public static void Stop()
        {
            try
            {
                // The pipe is stopped whether or not the process was still running. IsRun is
                // cleared even when stopping throws.
                if (Instance != null && Instance.HasExited == false)
                {
                    // Waits after the kill so the process has fully exited before the pipe is
                    // stopped.
                    Instance.Kill();
                    Instance.WaitForExit();
                }
                kkeyes_pipe?.Stop();
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e.TargetSite.Name);
            }
            IsRun = false;
        }
    }
}
