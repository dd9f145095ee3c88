/*
 * Installs and starts a kernel network-filter driver and routes traffic through it, either
 * straight to a remote address or through a local proxy controller. Init compares the bundled
 * driver file with the one in the Windows drivers folder by MD5. When they differ or the service
 * is stopped, it copies the file over and runs the setup tool to reinstall the service. A Start
 * overload then picks a filter address, either reused from a recent cache file or found by pinging
 * candidates on the gateway's subnet, and hands it to nFSController. Stop and Dispose shut down
 * both controllers.
 */
using briredor.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace norlelio.BLL.AcceleService
{
    public class NFSrFilter : IDisposable
    {
        /// <summary>
        /// Relative log path: some calls prefix it with the base directory, others leave it
        /// relative to the current directory.
        /// </summary>
        static string netsrfilterinitlog = "log\\kkgwsetup.log";
        static string dirverSetup = "gwds.exe";
        static string dirverDir = "gwdirver";
        static string NF_DirverName = "nfsrvfilter";
        /// <summary>
        /// Forwards the chosen filter address and remote endpoint; Stop also stops it.
        /// </summary>
        public NFSController nFSController = new NFSController();
        /// <summary>
        /// Used only by the proxy Start overload, which starts it on a local port before the filter
        /// is pointed there.
        /// </summary>
        public SSController pSSController = new SSController();

        /// <summary>
        /// Makes sure the log folder under the base directory exists before any log is written.
        /// </summary>
        public NFSrFilter()
        {
            string logpath = AppDomain.CurrentDomain.BaseDirectory + @"\log\";
            if (!Directory.Exists(logpath))
                Directory.CreateDirectory(logpath);
        }
        /// <summary>
        /// Runs the command through cmd.exe and returns its standard output followed by its
        /// standard error.
        /// </summary>
        private static string excuteCmd(string cmd)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";//确定程序名
            p.StartInfo.UseShellExecute = false;//不使用系统外壳程序启动
            p.StartInfo.RedirectStandardInput = false;//不重定向输入
            p.StartInfo.RedirectStandardOutput = true;//重定向输出
            p.StartInfo.RedirectStandardError = true;//重定向输出
            p.StartInfo.CreateNoWindow = true;	//创建不可见窗口
            p.StartInfo.Arguments = "/c " + cmd;   //"/C"表示执行完命令后直接退出
            p.Start();//启动程序
            p.WaitForExit();//等待程序执行完退出进程
            return p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd(); ;
        }

        /// <summary>
        /// The service counts as running when the lower-cased "sc query" output contains "running"
        /// anywhere.
        /// </summary>
        static bool CheackServiceRun()
        {
            if (excuteCmd($"sc query {NF_DirverName}").ToLower().IndexOf("running") != -1)
                return true;
            else
                return false;
        }

        static void StopService()
        {
            excuteCmd($"sc stop {NF_DirverName}");
        }

        /// <summary>
        /// Returns true only when the setup tool prints one of the accepted codes; a missing tool
        /// or any exception yields false.
        /// </summary>
        static bool RunDirverSetup(string arguments)
        {
            try
            {
                string dirverpath = AppDomain.CurrentDomain.BaseDirectory + "\\" + dirverSetup;
                if (File.Exists(dirverSetup))
                {
                    try
                    {
                        // Kills any running instance of the setup tool first, trying each process
                        // up to ten times one second apart and moving on as soon as none remain.
                        foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(dirverSetup)))
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                try
                                {
                                    process.Kill();
                                }
                                catch
                                {

                                }
                                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(dirverSetup)).Count() == 0)
                                    break;
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch
                    {

                    }

                }
                if (!File.Exists(dirverpath))
                {
                    LogHepler.WriteLog("driversetup no found", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                    ErrorHelper.ErrorPutting(new Exception($"driversetup no found"), "NFSetupDriver");
                    return false;
                }
                bool result = false;
                Process pro = new Process();
                pro.StartInfo.Verb = "runas";
                pro.StartInfo.FileName = dirverpath;
                pro.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
                pro.StartInfo.RedirectStandardError = true;   //重定向错误输出
                pro.StartInfo.Arguments = arguments;
                pro.StartInfo.CreateNoWindow = true;        //不显示程序窗口
                pro.Start();
                // Reads all of standard output before the bounded wait, so the tool cannot stall
                // on a full output pipe.
                string output = pro.StandardOutput.ReadToEnd();
                // The setup prints its result code: 0, or 1056 when the service already runs.
                if (output.Trim() == "0" || output.Trim() == "1056")
                {
                    result = true;
                    LogHepler.WriteLog($"driversetup succeed", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                }
                else
                {
                    LogHepler.WriteLog($"driversetup error " + output, AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                }
                pro.WaitForExit(5000);
                return result;
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(new Exception($"{e.Message}"), "NFSetupDriver");
                return false;
            }
        }

        /// <summary>
        /// "-r" with the service name installs it, and "-u" uninstalls it; both go through
        /// RunDirverSetup.
        /// </summary>
        public static bool InstallDirver()
        {
            return RunDirverSetup($"-r {NF_DirverName}");
        }
        public static bool UnInstallDirver()
        {
            return RunDirverSetup($"-u {NF_DirverName}");
        }

        /// <summary>
        /// Equal MD5 digests of the installed and bundled driver mean the installed copy is already
        /// current.
        /// </summary>
        static bool isValidFileContent(string localFile, string clientFile)
        {
            string md5local = HashHelper.MD5File(localFile);
            string md5client = HashHelper.MD5File(clientFile);
            LogHepler.WriteLog($"driver md5 local {md5local}", netsrfilterinitlog, LogLevel.Warning);
            LogHepler.WriteLog($"driver md5 client {md5client}", netsrfilterinitlog, LogLevel.Warning);
            return md5local.Equals(md5client);
        }
        /// <summary>
        /// Returns early only when the hashes match and the service runs. A matching file with a
        /// stopped service still gets copied over and reinstalled.
        /// </summary>
        public static bool Init()
        {
            try
            {
                if (File.Exists(netsrfilterinitlog))
                {
                    File.Delete(netsrfilterinitlog);
                }
            }
            catch { }
            // The bundled driver comes from gwdirver\x64 or gwdirver\x86 under the current
            // directory, chosen by OS bitness.
            var folder = Snippets.Is64BitOS() ? "x64" : "x86";
            string driverFile = System.IO.Directory.GetCurrentDirectory() + "\\" + dirverDir + @"\" + folder + "\\gwfilter.sys";
            // Sysnative exists only for a 32-bit process on a 64-bit OS; otherwise System32 is the
            // real folder.
            string dstDriverFile = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + (Snippets.Is64BitOS() && !Environment.Is64BitProcess ? @"\Sysnative" : @"\System32") + @"\drivers\" + NF_DirverName + ".sys";
            if (isValidFileContent(dstDriverFile, driverFile))
            {
                LogHepler.WriteLog($"driver is latest version", netsrfilterinitlog, LogLevel.Info);
                if (CheackServiceRun())
                    return true;
            }
            else
                LogHepler.WriteLog($"version inconsistency detected", netsrfilterinitlog, LogLevel.Info);
            // A running service is stopped and uninstalled before its .sys file is overwritten.
            if (CheackServiceRun())
            {
                StopService();
                UnInstallDirver();
            }
            File.Copy(driverFile, dstDriverFile, true);

            LogHepler.WriteLog($"sys copy succeed", netsrfilterinitlog, LogLevel.Info);

            // The result of Init is the setup tool's install result after the copy.
            return InstallDirver();
        }
        /// <summary>
        /// A null gateway fails at once with an empty filteraddress. Otherwise the address comes
        /// from the cache file or from GetavailableIP, and PipStart's result is returned.
        /// </summary>
        public bool Start(out string filteraddress, string gateway, string remote_ip, string remote_port, int limit = 0)
        {
            filteraddress = "";
            if (gateway == null)
            {
                LogHepler.WriteLog($"get defauletgateway failed", netsrfilterinitlog, LogLevel.Error);
                return false;
            }
            try
            {
                if (File.Exists("last_console_info"))
                {
                    LogHepler.WriteLog($"found last console info", netsrfilterinitlog, LogLevel.Warning);
                    string[] lastip = File.ReadAllText("last_console_info")?.Split(',');
                    if (lastip != null && lastip.Length == 2)
                    {
                        FileInfo fileInfo = new FileInfo("last_console_info");
                        // A cache file created less than a day ago is reused; an older one is
                        // deleted, so a fresh address gets picked.
                        if (DateTime.Now.Subtract(fileInfo.CreationTime).TotalDays < 1)
                        {
                            filteraddress = lastip[0];
                            LogHepler.WriteLog($"last ip is {filteraddress}", netsrfilterinitlog, LogLevel.Warning);
                        }
                        else
                        {
                            File.Delete("last_console_info");
                            LogHepler.WriteLog($"time > 1 days clear old config file", netsrfilterinitlog, LogLevel.Warning);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "check last console info");
            }
            if (string.IsNullOrEmpty(filteraddress))
                filteraddress = GetavailableIP(gateway, remote_ip, int.Parse(remote_port));
            return nFSController.PipStart(remote_ip, remote_port, filteraddress, limit);
        }
        public bool Start(out string filteraddress, string gateway, bool isTcpNoDelay, SSconfig ss_config, int limit = 0, string acl = "wd.db")
        {
            // The port comes from Snippets.GetPort, which is given 19728; its return value is both
            // logged and used as the proxy port.
            int redsocks_port = Snippets.GetPort(19728);
            filteraddress = string.Empty;
            LogHepler.WriteLog($"red set port is {redsocks_port}", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
            // Brings the ACL file up to date before the controller is given its name.
            CheckConsoleAclFile(acl);
            if (!pSSController.Start(ss_config, isTcpNoDelay, true, redsocks_port,acl))
            {
                LogHepler.WriteLog($"start sscontroller failed", netsrfilterinitlog, LogLevel.Warning);
                return false;
            }
            return Start(out filteraddress, gateway, "127.0.0.1", redsocks_port.ToString(), limit);
        }

        /// <summary>
        /// Compares only byte lengths, not content. A missing local file is always downloaded. An
        /// existing file is replaced only when the remote length is positive and differs.
        /// </summary>
        private void CheckConsoleAclFile(string acl)
        {
            bool isNeedDownload = false;
            if (File.Exists(acl))
            {
                FileStream fs = File.OpenRead(acl);
                double filelength = fs.Length;
                fs.Close();
                double remote_filelength = Snippets.GetUrlFileLength("http://dl.acl-mirror.example/acl/" + acl);
                if (filelength != remote_filelength)
                {
                    // A remote length of zero or less is taken as the remote file being absent, so
                    // the local copy is kept.
                    if (remote_filelength <= 0)
                        LogHepler.WriteLog($"not found remote file {acl}", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                    else
                    {
                        isNeedDownload = true;
                        LogHepler.WriteLog($"local {acl} file not match", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                    }
                }
            }
            else
            {
                isNeedDownload = true;
                LogHepler.WriteLog($"local not found wd file {acl}", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
            }
            if (isNeedDownload)
            {

                WebClient webClient = new WebClient();
                byte[] file = webClient.DownloadData("http://dl.acl-mirror.example/acl/" + acl);
                // File.Create truncates any existing file, so the download fully replaces the old
                // copy.
                FileStream stream = File.Create(acl);//在本地创建文件  
                stream.Seek(0, SeekOrigin.Begin);//设置当前流的位置  
                stream.Write(file, 0, file.Length);//把于byte写入文件中  
                stream.Close();
            }
        }

        private string GetavailableIP(string gatewayip, string remoteip, int remoteport)
        {
            string localip = Snippets.GetLocalIP(remoteip, remoteport);
            string[] gws = gatewayip.Split('.');
            int lastsubip = 254;
            for (int i = 10; i > 0; i--)
            {
                lastsubip--;
                // Compared as text, so the local IP must have at least four dot-separated parts.
                if (lastsubip.ToString() == localip.Split('.')[3])
                {
                    LogHepler.WriteLog($"bypass current pc ip", AppDomain.CurrentDomain.BaseDirectory + "\\" + netsrfilterinitlog, LogLevel.Warning);
                    continue;
                }
                var pingresult = Snippets.GetAveragePing($"{gws[0]}.{gws[1]}.{gws[2]}.{lastsubip}", 1, 2);
                if (pingresult.Item2 < 0)
                {
                    return $"{gws[0]}.{gws[1]}.{gws[2]}.{lastsubip}";
                }
            }
            return $"{gws[0]}.{gws[1]}.{gws[2]}.{lastsubip}";
        }
        /// <summary>
        /// The finalizer reaches Stop through Dispose, so both controllers are stopped even when
        /// Dispose is never called.
        /// </summary>
        ~NFSrFilter()
        {
            Dispose();
        }

        public void Dispose()
        {
            this.Stop();
        }
        /// <summary>
        /// Stops the proxy controller first, then the filter controller.
        /// </summary>
        public void Stop()
        {
            pSSController.Stop();
            nFSController.Stop();
        }
    }
}
