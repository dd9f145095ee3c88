/*
 * Runs gwhost.exe as a helper process linked over a PipeServer named by a fresh GUID, and tracks
 * its startup in the State field. PipStart clears leftover gwhost processes, starts the pipe and
 * then the process, and polls State, which the pipe's connect and disconnect handlers set. On
 * connect the controller sends the redirector address, a port, the speed limit, the filter address
 * and the local address as lower-cased JSON. An "access" message sets the static IsAccess, raises
 * ClentAccess_Event and, in the background, records FilterAddress with a value from
 * NetworkHelper.getRemoteMac in last_console_info. Stop tears down both the pipe and the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using norlelio.LocalModel;
using briredor.Tools;
using Newtonsoft.Json;
using briredor.BLL.Model;

namespace norlelio.BLL.AcceleService
{

    public class NFSController
    {
        /// <summary>
        /// The name without its extension is what the process lookups below search for.
        /// </summary>
        const string NF_Filter = "gwhost.exe";
        static string netfilterlog = "log\\kkgwsetup.log";
        static string netsrfilterlog = "log\\kkgw.log";
        public Process Instance;
        public PipeServer Pipe;
        public State State;
        public int Limit_Speed { get; set; }
        public string RedirectorAddress { get; set; }
        public string FilterAddress { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance; the constructor, Stop and the access message
        /// all write it.
        /// </summary>
        public static bool IsAccess { get; set; }
        public static event ClentAccess ClentAccess_Event;

        /// <summary>
        /// Each new instance resets IsAccess and deletes the previous kkgw.log, ignoring a failed
        /// delete.
        /// </summary>
        public NFSController()
        {
            IsAccess = false;
            try
            {
                if (File.Exists(netsrfilterlog))
                {
                    File.Delete(netsrfilterlog);
                }
            }
            catch { }
        }

        /// <summary>
        /// 连接netfilter pipe 节点
        /// </summary>
        public bool PipStart(string remote_ip, string remote_port, string filter_address, int limit_speed = 0)
        {
            // Stored as "ip:port" and sent to the helper as Address when it connects.
            RedirectorAddress = remote_ip + ":" + remote_port;
            FilterAddress = filter_address;
            Limit_Speed = limit_speed;
            // Returns false when gwhost.exe is missing, the helper disconnects or does not connect
            // within the wait, or the start throws. It returns true once the pipe reports a
            // connection.
            if (!File.Exists(NF_Filter))
            {
                LogHepler.WriteLog("Not Found gwhost.exe", path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
                return false;
            }
            try
            {
                // Each running gwhost gets up to ten kill attempts, one second apart, stopping as
                // soon as none remain.
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(NF_Filter)))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch { }

                        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(NF_Filter)).Count() == 0) { break; }
                        Thread.Sleep(1000);
                    }
                }

                // Survivors raise an exception, which the catch below turns into a false return.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(NF_Filter)).Count() > 0)
                {
                    throw new Exception(Path.GetFileNameWithoutExtension(NF_Filter) + " 未能正确关闭.");
                }

                LogHepler.WriteLog($"limit speed:{Limit_Speed}", AppDomain.CurrentDomain.BaseDirectory + $@"\{netfilterlog}", LogLevel.Debug, 5242880, true, "nk", true, true);
                var pip_guid = Guid.NewGuid().ToString();

                Pipe = new PipeServer(pip_guid);
                Pipe.ClientConnectedEvent += Pipe_ClientConnectedEvent;
                Pipe.ClientDisconnectedEvent += Pipe_ClientDisconnectedEvent;
                Pipe.MessageReceivedEvent += Pipe_MessageReceivedEvent;
                Pipe.Start();

                Instance = Snippets.GetProcess();
                Instance.StartInfo.FileName = NF_Filter;
                // -g passes the pipe name; -d is 1 when EntryPoint.IsSuperMode is set, otherwise
                // 0.
                Instance.StartInfo.Arguments = $"-g {pip_guid} -d {(EntryPoint.IsSuperMode ? 1 : 0)}";
                Instance.StartInfo.Verb = "runas";
                Instance.StartInfo.RedirectStandardInput = false;
                Instance.StartInfo.RedirectStandardOutput = false;
                Instance.StartInfo.UseShellExecute = false;
                Instance.StartInfo.CreateNoWindow = true;
                Instance.ErrorDataReceived += (object s, DataReceivedEventArgs e) => {
                    LogHepler.WriteLog(e.Data, path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
                };
                // State is set before the process starts, so the loop below sees only changes made
                // by the pipe handlers.
                State = State.Starting;
                Instance.Start();

                // Polls every 10 ms for up to 1000 rounds, which is roughly ten seconds. Started
                // returns true. Stopped, meaning the helper disconnected, logs the failure, tears
                // down and returns false. A timeout tears down and falls through to false.
                for (int i = 0; i < 1000; i++)
                {
                    Thread.Sleep(10);
                    if (State == State.Started)
                    {
                        return true;
                    }

                    if (State == State.Stopped)
                    {
                        LogHepler.WriteLog($"GWNF 进程启动失败", AppDomain.CurrentDomain.BaseDirectory + $@"\{netfilterlog}", LogLevel.Debug, 5242880, true, "nk", true, true);
                        Stop();
                        return false;
                    }
                }
                LogHepler.WriteLog($"GWNF 进程启动超时", AppDomain.CurrentDomain.BaseDirectory + $@"\{netfilterlog}", LogLevel.Debug, 5242880, true, "nk", true, true);
                Stop();
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e.TargetSite?.Name);
            }
            return false;
        }

        /// <summary>
        /// Stops the pipe and detaches its handlers, then clears RedirectorAddress. It lets the
        /// helper exit on its own for up to 15 seconds before killing it. If Pipe or Instance is
        /// null, for example because PipStart returned early, the exception is logged and the
        /// remaining steps, including clearing IsAccess, are skipped.
        /// </summary>
        public void Stop()
        {
            try
            {
                Pipe.Stop();
                Pipe.ClientConnectedEvent -= Pipe_ClientConnectedEvent;
                Pipe.ClientDisconnectedEvent -= Pipe_ClientDisconnectedEvent;
                Pipe.MessageReceivedEvent -= Pipe_MessageReceivedEvent;
                RedirectorAddress = string.Empty;
                Instance.WaitForExit(15000);
                if (Instance != null && Instance.HasExited == false)
                {
                    Instance.Kill();
                }
                IsAccess = false;
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, e.TargetSite.Name);
            }
        }

        private void Pipe_ClientDisconnectedEvent(object sender, ClientDisconnectedEventArgs e)
        {
            LogHepler.WriteLog("pipe disconnected " + e.ClientId, path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
            // PipStart's wait loop treats this state as a failed start.
            State = State.Stopped;
        }

        private void Pipe_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            // Only the exact text "access" followed by a newline is acted on.
            if (e.Message == "access\n")
            {
                IsAccess = true;
                ClentAccess_Event?.Invoke();

                #region save console

                // Runs in the background so the pipe's message handler is not blocked by the
                // polling below.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        string console = "";
                        // Retries every five seconds until a non-empty value comes back, with no
                        // limit. The sleep also runs once after success, delaying the write by
                        // five seconds.
                        while (string.IsNullOrEmpty(console))
                        {
                            console = NetworkHelper.getRemoteMac(ComputerInfo.Instance.LocalIp, FilterAddress);
                            Thread.Sleep(5 * 1000);
                        }

                        if (!string.IsNullOrWhiteSpace(console))
                        {
                            // An existing record less than a day old, whose first comma-separated
                            // field matches FilterAddress, is kept unchanged. In every other case
                            // the file is rewritten as "FilterAddress,console".
                            if (File.Exists("last_console_info"))
                            {
                                //配置设置24小时
                                var fi = new FileInfo("last_console_info");
                                if (DateTime.Now.Subtract(fi.CreationTime).TotalDays < 1)
                                {
                                    var info = File.ReadAllText("last_console_info")?.Split(',');

                                    // The length check keeps a record without a comma from
                                    // matching.
                                    if (info.Length >= 2 && info[0] == FilterAddress)
                                    {
                                        LogHepler.WriteLog("the current ip is the same as the last configuration", path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
                                        return;
                                    }
                                }
                                else //24小时清除旧的记录
                                {
                                    LogHepler.WriteLog("config time > 1 days clear old config file", path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
                                }
                            }

                            File.WriteAllText("last_console_info", FilterAddress + "," + console);
                            LogHepler.WriteLog("found new success console", path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
                        }
                    }
                    catch { }
                });

                #endregion
            }
        }

        private void Pipe_ClientConnectedEvent(object sender, ClientConnectedEventArgs e)
        {
            LogHepler.WriteLog("pipe connected " + e.ClientId, path: netfilterlog, LogLevel.Debug, 5242880, true, "nk", true, true);
            // Setting Started is what lets PipStart return true.
            State = State.Started;
            // The whole JSON, including its address values, is lower-cased. TcpPort comes from
            // Snippets.GetPort called with 18788.
            string pip_start_value = JsonConvert.SerializeObject(new PipValusModel
            {
                Address = RedirectorAddress,
                TcpPort = Snippets.GetPort(18788),
                Status = PipStatus.Start,
                Limit_Speed = Limit_Speed,
                Filter_Address = FilterAddress,
                Local_Address = ComputerInfo.Instance.LocalIp
            }).ToLower();
            Pipe.SendMessage(Pipe.ServerId, pip_start_value);
        }

        #region 事件
        /// <summary>
        /// Parameterless signature for ClentAccess_Event, raised when the helper reports access.
        /// </summary>
        public delegate void ClentAccess();
        #endregion
    }
}
