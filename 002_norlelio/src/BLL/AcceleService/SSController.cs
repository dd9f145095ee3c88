/*
 * Runs kkproxy.exe as a local proxy process and reports whether it came up. Start first kills any
 * running kkproxy processes and builds a command line from the server config and listen port. It
 * sends both output streams to OnOutputDataReceived and sets State to Starting. It then polls
 * State every 10 ms until the handler moves it to Started or Stopped, or about ten seconds pass.
 * The handler decides from the process's text output, so Start's result depends on those lines.
 * Stop kills the process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using briredor.BLL.Model;
using briredor.Tools;

namespace norlelio.BLL.AcceleService
{
    public class SSController
    {
        /// <summary>
        /// The process from the last Start call, or null before any call.
        /// </summary>
        public Process Instance;
        /// <summary>
        /// Written by both Start and the output handler, which runs on a different thread while
        /// Start polls it.
        /// </summary>
        public State State;
        /// <summary>
        /// 启动本地ss代理进程
        /// </summary>
        /// <param name="port"></param>
        public bool Start(SSconfig config,bool isTcpNodelay,bool proxy = true, int port = 19728,string aclfile="data.db")
        {
            // The executable path depends on OS bitness (x64 or x86). If it is missing, Start
            // returns false without launching anything.
            if (!File.Exists($"wfp\\runtime\\{(Snippets.Is64BitOS() ? "x64" : "x86")}\\kkproxy.exe")) return false;
            if (Directory.Exists("log"))
            {
                try
                {
                    if (File.Exists("log\\kksocks.log")) File.Delete("log\\kksocks.log");
                }
                catch
                {

                }
            }
            try
            {

                // Up to five rounds of killing every kkproxy process, with a 500 ms wait after
                // each round that leaves some running. Processes that still remain raise an
                // exception, which the outer catch logs before Start returns false.
                for (int i = 0; i < 5; i++)
                {
                    foreach (var p in Process.GetProcessesByName("kkproxy"))
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                    }
                    if (Process.GetProcessesByName("kkproxy").Count() == 0)
                        break;
                    Thread.Sleep(500);
                }
                if (Process.GetProcessesByName("kkproxy").Count() > 0) throw new Exception("kkproxy 未能正确关闭.");
                LogHepler.WriteLog($"ss local listening port is {port}", System.AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                Instance = Snippets.GetProcess();
                Instance.StartInfo.FileName = $"wfp\\runtime\\{(Snippets.Is64BitOS() ? "x64" : "x86")}\\kkproxy.exe";
                if (isTcpNodelay)
                    Instance.StartInfo.Arguments = string.Format("-s {0} -p {1} -b {5} -l {4} -m {2} -k\"{3}\" -u --no-delay",
                         config.Proxy, config.Port,  "m2", "mm", port, "0.0.0.0");
                else
                    Instance.StartInfo.Arguments = string.Format("-s {0} -p {1} -b {5} -l {4} -m {2} -k\"{3}\" -u",
                         config.Proxy, config.Port, "m2", "mm", port, "0.0.0.0");
                if (proxy)
                    Instance.StartInfo.Arguments += $" --acl {aclfile}";
                // Standard error uses the same handler, so an error message on either stream can
                // end the wait.
                Instance.OutputDataReceived += OnOutputDataReceived;
                Instance.ErrorDataReceived += OnOutputDataReceived;
                Instance.StartInfo.Verb = "runas";
                State = State.Starting;
                Instance.Start();
                Instance.BeginOutputReadLine();
                Instance.BeginErrorReadLine();
              
                // 1000 checks 10 ms apart give about ten seconds. Started returns true. Stopped
                // logs, kills the process and returns false.
                for (int i = 0; i < 1000; i++)
                {
                    Thread.Sleep(10);
                    if (State == State.Started)
                        return true;
                    else if (State == State.Stopped)
                    {
                        LogHepler.WriteLog($"SS 进程启动失败", System.AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                        Stop();
                        return false;
                    }
                }
                // Reached only after every check saw Starting. The process is killed and Start
                // returns false.
                LogHepler.WriteLog($"SS 进程启动超时", System.AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                Stop();
            }
            catch (Exception ex) {
                ErrorHelper.ErrorPutting(ex, ex?.TargetSite?.Name);
            }
            return false;
        }

        public void Stop()
        {
            try
            {
                if (Instance != null && !Instance.HasExited)
                    Instance.Kill();
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }
        }

        /// <summary>
        /// Relative path joined to the application base directory in Start's log calls.
        /// </summary>
        static string netfilterlog = "log\\kkwfp.log";
        /// <summary>
        /// Lines only change State while it is Starting. An exited process means Stopped. A
        /// "listening at" line means Started. An "Invalid config path" or "usage" line means
        /// Stopped. In super mode every non-empty line is also appended to log\kksocks.log.
        /// </summary>
        public void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (EntryPoint.IsSuperMode)
                {
                    LogHepler.WriteLog(e.Data, $@"log\kksocks.log");
                }
                if (State == State.Starting)
                {
                    if (Instance.HasExited)
                    {
                        State = State.Stopped;
                        return;
                    }
                    if (e.Data.Contains("listening at"))
                    {
                        State = State.Started;
                        // After Started, standard output is no longer read, but standard error
                        // lines still arrive here and can only be logged.
                        Instance.OutputDataReceived -= OnOutputDataReceived;
                        Instance.CancelOutputRead();
                    }
                    else if (e.Data.Contains("Invalid config path") || e.Data.Contains("usage"))
                    {
                        State = State.Stopped;
                    }
                }
            }
        }
    }
}
