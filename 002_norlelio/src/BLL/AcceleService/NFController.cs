/*
 * Launches and supervises the redirector process that sends chosen processes' traffic to a proxy
 * address. Each start path checks for the executable and installs the netfilter2 driver through
 * driversetup.exe. It starts the service when sc query does not report it running, kills any
 * redirector already running, launches a new one, and then polls State every 10 ms for about 10
 * seconds. Start passes its settings on the command line and reads the outcome from process
 * output. PipStart passes a pipe name, sends the settings as JSON once the redirector connects,
 * and reads the outcome from pipe events.
 */
using norlelio.LocalModel;
using briredor.Tools;
using NamedPipeWrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

namespace norlelio.BLL.AcceleService
{
    public class NFController
    {
        /// <summary>
        /// The most recently launched redirector process; Stop kills it.
        /// </summary>
        public Process Instance;

        /// <summary>
        /// Created by PipStart. The redirector connects to it by the name passed in -g.
        /// </summary>
        public PipeServer Pipe;

        /// <summary>
        /// Set to Starting before launch and to Started or Stopped by the output or pipe handlers
        /// on other threads. The start loops return once it leaves Starting.
        /// </summary>
        public State State;

        private const string kkredirectorname = "kkredirector.exe";

        private const string oldkkredirectorname = "kkredirector.exe";

        /// <summary>
        /// NF日志
        /// </summary>
        private static string netfilterlog = "log\\kkwfp.log";

        /// <summary>
        /// 需要加速游戏的进程
        /// </summary>
        public string Processes { get; set; }

        /// <summary>
        /// 需要限速的游戏
        /// </summary>
        public string Limit_Processes { get; set; }

        /// <summary>
        /// 要限制的网速
        /// </summary>
        public int Limit_Speed { get; set; }

        public string RedirectorAddress { get; set; }

        public string Default_Gateway { get; set; }

        public string DNS { get; set; }

        /// <summary>
        /// 代理返回的DNS地址
        /// </summary>
        public string DNS_Server { get; set; }

        /// <summary>
        /// 本地DNS解析模式
        /// </summary>
        public bool ByPassDNS { get; set; }

        /// <summary>
        /// 代理返回的开启icmp表明
        /// </summary>
        public bool OpenICMP { get; set; }

        /// <summary>
        /// 代理返回的icmp地址
        /// </summary>
        public string ICMP_Address { get; set; }
        /// <summary>
        /// 代理返回入口IP地址
        /// </summary>
        public string Ingress_Address { get; set; }

        /// <summary>
        /// Command-line launch. It returns true only if the redirector prints a line containing
        /// "Started" within about 10 seconds; otherwise it stops the process and returns false.
        /// </summary>
        public bool Start(List<string> procs, string localIp = "127.0.0.1", string localPort = "19728", string ingress_adress = "")
        {
            Ingress_Address = ingress_adress;
            string redirectorname = localIp == "127.0.0.1" ? oldkkredirectorname : kkredirectorname;

            //本地启动模式
            //kkredirector.exe重定向至新localnode地址
            string kkredirectorexePath =
            @"wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\" +
            redirectorname;

            // Relative paths here resolve against the current working directory, while several log
            // paths below are built from BaseDirectory.
            if (!File.Exists(kkredirectorexePath))
            {
                LogHepler.WriteLog("Not Found redirector EXE", netfilterlog, LogLevel.INFO);
                return false;
            }
            else
            {
                // Removes the previous redirector log; a failed delete is ignored.
                if (File.Exists("log\\redirector.log"))
                {
                    try
                    {
                        File.Delete("log\\redirector.log");
                    }
                    catch { }
                }
            }

            {
                // Driver setup must succeed before anything is launched. On failure, the setup log
                // is reported through PutWFPSetupLog.
                if (SetupDriver() == false)
                {
                    PutWFPSetupLog();
                    return false;
                }
            }

            // Searches the lowercased sc query output for "running". If it is absent, runs net
            // start and logs that command's output as one line.
            if (excuteCmd("sc query netfilter2").ToLower().IndexOf("running") == -1)
            {
                LogHepler.WriteLog(excuteCmd("net start netfilter2").Replace("\r\n", ""), netfilterlog, LogLevel.INFO);
            }

            //启动n个redirector
            try
            {
                //清理正在运行的redidrector.
                foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)))
                {
                    // Each leftover process gets up to 10 kill attempts one second apart, stopping
                    // once no process of that name remains. This can block about 10 seconds per
                    // process.
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)).Count() == 0)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }



                // Any survivor aborts the start: the catch below logs the exception and the method
                // returns false.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)).Count() > 0)
                {
                    throw new Exception(Path.GetFileNameWithoutExtension(redirectorname) + " 未能正确关闭.");
                }

                string proc = "";
                foreach (string pro in procs)
                {
                    proc += pro;
                    proc += ",";
                }
                // Drops the trailing comma, so [a.exe, b.exe] gives "a.exe,b.exe". An empty procs
                // list makes Substring(0, -1) throw, which the catch turns into false.
                proc = proc.Substring(0, proc.Length - 1);

                LogHepler.WriteLog("proxy proc:" + proc, AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);

                #region 创建新进程
                this.Instance = Snippets.GetProcess();
                this.Instance.StartInfo.FileName = @"wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\" +
                   redirectorname;

                this.Instance.StartInfo.Arguments =
                 string.Format("-r {0}:{1} -t {3} -p \"{2}\"",
                 new object[]{
                    localIp,
                    localPort,
                    proc,
                    Snippets.GetPort(8788)
                 });
                // Both streams go to the same handler, so a status word on either stream changes
                // State.
                this.Instance.OutputDataReceived += this.OnOutputDataReceived;
                this.Instance.ErrorDataReceived += this.OnOutputDataReceived;
                //允许用户提升
                this.Instance.StartInfo.Verb = "runas";
                this.State = State.Starting;
                this.Instance.Start();
                // Lines start flowing to OnOutputDataReceived only after these calls.
                this.Instance.BeginOutputReadLine();
                this.Instance.BeginErrorReadLine();
                // 1000 polls of 10 ms give a limit of about 10 seconds.
                for (int i = 0; i < 1000; ++i)
                {
                    Thread.Sleep(10);
                    if (this.State == State.Started)
                    {
                        return true;
                    }
                    if (this.State == State.Stopped)
                    {
                        LogHepler.WriteLog("NF 进程启动失败", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                        this.Stop();
                        return false;
                    }
                }
                // Timeout path: the process is killed and the method falls through to return
                // false.
                LogHepler.WriteLog("NF 进程启动超时", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                this.Stop();
                #endregion
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }

            return false;
        }

        /// <summary>
        /// Pipe launch. Stores every setting on the object, starts a pipe under a new name and
        /// launches the redirector with that name. Returns true once the connect event sets State
        /// to Started within about 10 seconds.
        /// </summary>
        public bool PipStart(List<string> procs, string localIp = "127.0.0.1", string localPort = "19728", List<string> limit_procs = null, int limit_speed = 0, bool bypassdns = false, bool open_icmp = false, string dns_server = "", string icmp_address = "", string ingress_address = "")
        {
            string redirectorname = localIp == "127.0.0.1" ? oldkkredirectorname : kkredirectorname;
            Ingress_Address = ingress_address;
            ByPassDNS = bypassdns;
            OpenICMP = open_icmp;
            ICMP_Address = icmp_address;
            DNS_Server = dns_server;
            try
            {
                // These lookups are best effort: an exception is logged and the start goes on with
                // whatever values were already set.
                Default_Gateway = Snippets.GetGatewayForDestination(IPAddress.Any)?.ToString();
                // Takes the first IPv4 DNS server among interfaces that are up, in the order the
                // system lists them, or null if there is none.
                DNS = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up).SelectMany(x => x.GetIPProperties().DnsAddresses).FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString();
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }

            RedirectorAddress = localIp + ":" + localPort;
            //本地启动模式
            //kkredirector.exe重定向至新localnode地址
            string kkredirectorexePath =
            @"wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\" +
            redirectorname;

            if (!File.Exists(kkredirectorexePath))
            {
                LogHepler.WriteLog("Not Found redirector EXE", netfilterlog, LogLevel.INFO);
                return false;
            }
            else
            {
                if (File.Exists("log\\redirector.log"))
                {
                    try
                    {
                        File.Delete("log\\redirector.log");
                    }
                    catch { }
                }
            }

            {
                // Same driver, service and leftover-process preparation as Start.
                if (SetupDriver() == false)
                {
                    PutWFPSetupLog();
                    return false;
                }
            }

            if (excuteCmd("sc query netfilter2").ToLower().IndexOf("running") == -1)
            {
                LogHepler.WriteLog(excuteCmd("net start netfilter2").Replace("\r\n", ""), netfilterlog, LogLevel.INFO);
            }

            //启动n个redirector
            try
            {
                //清理正在运行的redidrector.
                foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)).Count() == 0)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }



                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(redirectorname)).Count() > 0)
                {
                    throw new Exception(Path.GetFileNameWithoutExtension(redirectorname) + " 未能正确关闭.");
                }

                // Unlike Start, a null or empty list is allowed here and leaves Processes as an
                // empty string.
                this.Processes = "";
                if (procs != null && procs.Count > 0)
                {
                    foreach (string pro in procs)
                    {
                        this.Processes += pro;
                        this.Processes += ",";
                    }
                    this.Processes = this.Processes.Substring(0, this.Processes.Length - 1);
                }
                LogHepler.WriteLog("proxy proc:" + this.Processes, AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);

                // Limit_Processes is joined the same way; limit_speed is stored unchanged.
                this.Limit_Processes = "";
                if (limit_procs != null && limit_procs.Count > 0)
                {
                    foreach (string pro in limit_procs)
                    {
                        this.Limit_Processes += pro;
                        this.Limit_Processes += ",";
                    }
                    this.Limit_Processes = this.Limit_Processes.Substring(0, this.Limit_Processes.Length - 1);
                }
                LogHepler.WriteLog("limit proc:" + this.Limit_Processes, AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                this.Limit_Speed = limit_speed;
                LogHepler.WriteLog(string.Format("limit speed:{0}", this.Limit_Speed), AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);

                #region 创建命名管道并启动新进程 需kkredirector最新版支持 重大改造
                // A fresh GUID per launch gives each run its own pipe name, which reaches the
                // redirector through -g.
                string pipename = Guid.NewGuid().ToString();
                this.Pipe = new PipeServer(pipename);
                this.Pipe.ClientConnectedEvent += Pipe_ClientConnectedEvent;
                this.Pipe.ClientDisconnectedEvent += Pipe_ClientDisconnectedEvent;
                this.Pipe.MessageReceivedEvent += Pipe_MessageReceivedEvent;
                // The pipe starts listening before the process launches, so the redirector can
                // connect as soon as it runs.
                this.Pipe.Start();
                this.Instance = Snippets.GetProcess();
                this.Instance.StartInfo.FileName = @"wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86") + @"\" +
                   redirectorname;

                // -d is 1 in super mode and 0 otherwise, giving for example -g <guid> -d 0.
                this.Instance.StartInfo.Arguments =
                 string.Format("-g {0} -d {1}",
                 new object[]{
                    pipename,
                    EntryPoint.IsSuperMode ? 1 : 0            
                 });

                this.Instance.StartInfo.Verb = "runas";
                this.Instance.StartInfo.RedirectStandardInput = false;
                this.Instance.StartInfo.RedirectStandardOutput = false;
                //不能为true，首先在重定向输出流时必须为false，其次如果设置了CreateNoWin他会自动设置为false 
                this.Instance.StartInfo.UseShellExecute = false;
                this.Instance.StartInfo.CreateNoWindow = true;
                this.Instance.ErrorDataReceived += Instance_ErrorDataReceived;
                this.State = State.Starting;
                this.Instance.Start();
                // Here State changes only through the pipe events: Started on connect, Stopped on
                // disconnect.
                for (int i = 0; i < 1000; ++i)
                {
                    Thread.Sleep(10);
                    if (this.State == State.Started)
                    {
                        return true;
                    }
                    if (this.State == State.Stopped)
                    {
                        LogHepler.WriteLog("NF 进程启动失败", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                        this.Stop();
                        return false;
                    }
                }
                LogHepler.WriteLog("NF 进程启动超时", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                this.Stop();
                #endregion
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }

            return false;
        }

        private void Instance_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            LogHepler.WriteLog(e.Data, "log\\kkwfp.log");
        }

        private void Pipe_MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
        }

        private void Pipe_ClientDisconnectedEvent(object sender, ClientDisconnectedEventArgs e)
        {
            LogHepler.WriteLog("pipe disconnected " + e.ClientId, netfilterlog, LogLevel.INFO);
            // A disconnect during startup makes the PipStart loop stop the process and return
            // false.
            this.State = State.Stopped;
        }

        private void Pipe_ClientConnectedEvent(object sender, ClientConnectedEventArgs e)
        {
            LogHepler.WriteLog("pipe connected " + e.ClientId, netfilterlog, LogLevel.INFO);
            // State is set before the settings are sent, so PipStart may return true before the
            // redirector has them.
            this.State = State.Started;
            PipValusModel pipValus = new PipValusModel() { Address = this.RedirectorAddress, TcpPort = Snippets.GetPort(8788), Status = PipStatus.Start, ProcessNames = this.Processes, Limit_ProcessNames = this.Limit_Processes, Limit_Speed = this.Limit_Speed, Default_Gateway = this.Default_Gateway, Dns = this.DNS, ByPassDns = this.ByPassDNS, OpenICMP = this.OpenICMP, DnsServer = this.DNS_Server, ICMP_Address = this.ICMP_Address, Ingress_Address = this.Ingress_Address };
            // The whole JSON text, property names and values alike, is lowercased, so a process
            // name "Game.exe" arrives as "game.exe".
            string msg = JsonConvert.SerializeObject(pipValus).ToLower();
            // The message is addressed by the pipe's own ServerId.
            this.Pipe.SendMessage(this.Pipe.ServerId, msg);
        }

        /// <summary>
        /// 输出drversetup log
        /// </summary>
        private void PutWFPSetupLog()
        {
            // Reads in 1 KB chunks with FileShare.ReadWrite, so a writer still holding the log
            // open does not block the read. The text is reported as a warning.
            try
            {
                if (System.IO.File.Exists("log\\kksetupwfp.log"))
                {
                    string tmp = "";

                    using (FileStream fs = new FileStream("log\\kksetupwfp.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        while (true)
                        {
                            byte[] buf = new byte[1024];
                            if (fs.Read(buf, 0, buf.Length) == 0)
                            {
                                break;
                            }
                            tmp += Encoding.UTF8.GetString(buf);
                        }
                    }

                    ErrorHelper.ErrorPutting(new Exception(tmp), "wpfsetup error", GlobalErrorType.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "PutWFPSetupLog");
            }
        }

        /// <summary>
        /// 过滤器安装
        /// </summary>
        /// <returns></returns>
        private bool SetupDriver()
        {
            //编写安装日志文件
            bool setupstatus = false;
            // Builds the arguments setup "<BaseDirectory>\log\kksetupwfp.log" <level>, where level
            // is the numeric value of LogHepler.OutLogLevel.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("setup");
            strBuilder.Append(" ");
            strBuilder.Append("\"");
            strBuilder.Append(System.AppDomain.CurrentDomain.BaseDirectory + @"\log\kksetupwfp.log");
            strBuilder.Append("\"");
            strBuilder.Append(" ");
            strBuilder.Append((int)LogHepler.OutLogLevel);

            string ResourceFilePath =
            AppDomain.CurrentDomain.BaseDirectory + @"\wfp\runtime\" + (Snippets.Is64BitOS() ? "x64" : "x86");
            string exePath = ResourceFilePath + "\\driversetup.exe";

            try
            {
                // Running driversetup processes are killed only when the old setup log exists and
                // was deleted. Any failure in this cleanup is ignored.
                if (System.IO.File.Exists("log\\kksetupwfp.log"))
                {
                    try
                    {
                        System.IO.File.Delete("log\\kksetupwfp.log");

                        //清理正在运行的应用.
                        foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("driversetup.exe")))
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch
                                {
                                }
                                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension("driversetup.exe")).Count() == 0)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (!File.Exists(exePath))
                {
                    LogHepler.WriteLog("driversetup no found", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                    ErrorHelper.ErrorPutting(new Exception("driversetup no found"), "SetupDriver");
                    return false;
                }

                Process Proc = new Process();
                //允许用户进行提升
                Proc.StartInfo.Verb = "runas";
                // Runs from its own folder so the setup program finds files beside it.
                Proc.StartInfo.FileName = exePath;
                //提供进程的工作目录  
                Proc.StartInfo.WorkingDirectory = ResourceFilePath;
                //重定向输出 
                Proc.StartInfo.UseShellExecute = false;
                Proc.StartInfo.RedirectStandardOutput = true;
                Proc.StartInfo.RedirectStandardError = true;
                Proc.StartInfo.Arguments = strBuilder.ToString();
                //允许窗体隐藏
                Proc.StartInfo.CreateNoWindow = true;
                // Each line is parsed as {code, errormessage}, whether or not the process has
                // exited yet. Code 0 means success.
                Proc.OutputDataReceived += (object o, DataReceivedEventArgs e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        var def = new { code = 0, errormessage = "" };
                        var ret = JsonConvert.DeserializeAnonymousType(e.Data.ToString(), def);
                        // Each non-empty line overwrites setupstatus, so the last parsed line
                        // decides. For example, {"code":0} sets true, and a later
                        // {"code":5,"errormessage":"x"} sets false and reports x.
                        setupstatus = ret.code == 0 ? true : false;
                        if (ret.code != 0)
                        {
                            ErrorHelper.ErrorPutting(new Exception(ret.errormessage), "Setupdirver", GlobalErrorType.Error);
                        }
                        LogHepler.WriteLog(ret.errormessage, AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                    }
                };
                Proc.ErrorDataReceived += (object o, DataReceivedEventArgs e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        ErrorHelper.ErrorPutting(new Exception(e.Data), "Setupdirver", GlobalErrorType.Error);
                    }
                    Proc.Close();
                };
                Proc.Start();
                Proc.BeginOutputReadLine();
                // Waits at most 60 seconds for the setup process.
                Proc.WaitForExit(60 * 1000);
                // If the sc qc output mentions netfilter2, returns true whatever setupstatus
                // holds.
                if (excuteCmd("sc qc netfilter2").ToLower().IndexOf("netfilter2") != -1)
                {
                    return true;
                }
                return setupstatus;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(new Exception(ex.Message + ",driversetup_path " + exePath), "SetupDriver", GlobalErrorType.Warning);
                return false;
            }
        }

        /// <summary>
        /// 执行cmd命令
        /// </summary>
        /// <param name="cmd">命令语句</param>
        /// <returns>返回窗口输出信息</returns>
        private static string excuteCmd(string cmd)
        {
            // Runs cmd /c with the command and returns stdout followed by stderr. If an exception
            // occurs, its message is returned instead, and callers search that text like normal
            // output.
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.CreateNoWindow = true;       //允许窗体隐藏
                proc.StartInfo.Arguments = "/c " + cmd;

                proc.Start();
                proc.WaitForExit(60 * 1000);
                return proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Kills the redirector if it is still running and waits up to 5 seconds; errors are
        /// logged.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (this.Instance != null && !this.Instance.HasExited)
                {
                    this.Instance.Kill();
                }
                this.Instance.WaitForExit(5000);
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }
        }

        public void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // The null that ends a stream before any status word means the redirector has
                // gone.
                if (e.Data == null && this.State == State.Starting)
                {
                    this.State = State.Stopped;
                }
                else if (!String.IsNullOrEmpty(e.Data))
                {
                    // Output is copied to the redirector log only in super mode.
                    if (EntryPoint.IsSuperMode)
                    {
                        LogHepler.WriteLog(e.Data, "log\\redirector.log");
                    }
                    if (this.State == State.Starting)
                    {
                        // A line that arrives after the process has exited marks the start as
                        // failed.
                        if (this.Instance.HasExited == true)
                        {
                            this.State = State.Stopped;
                        }
                        else if (e.Data.Contains("Started"))
                        {
                            this.State = State.Started;
                            // After Started, output reading is cancelled, so later lines are
                            // neither parsed nor logged.
                            this.Instance.OutputDataReceived -= this.OnOutputDataReceived;
                            this.Instance.CancelOutputRead();
                        }
                        else if (e.Data.Contains("Failed") || e.Data.Contains("Unable"))
                        {
                            // Contains is case-sensitive, so only "Failed" or "Unable" in this
                            // exact casing count as failure.
                            this.State = State.Stopped;
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
