/*
 * Starts the program as a single copy. If the named mutex check reports another copy, it posts a
 * show message to every thread of the other process named "norlelio" and exits. Otherwise it
 * clears old logs, sets up error reporting and logging, initializes the view models, applies the
 * server's software settings and logs a start action. It then runs the update check and the WPF
 * App only when there are no command-line arguments. Errors that ErrorHelper reports as timeouts
 * are passed on to OutTimeEvent subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlelio.BLL.NetService;
using norlelio.Windows.WinControl;
using norlelio.ViewModel;
using briredor.NetService;
using briredor.Tools;
using System.Diagnostics;
using briredor.KKLog;

namespace norlelio
{
    class EntryPoint
    {
        /// <summary>
        /// Used as the single-instance mutex name and also passed to UpdateVersion.
        /// </summary>
        const string Unique = "{F9D151AE-C085-4D54-BDD7-A59978907AAD}";
        public static bool IsDebug { get; set; } = true;
        public static bool IsSuperMode { get; set; }

        [STAThread]
        public static void Main(string[] args)
        {
            // Set before anything reads it, so the setup below always takes the non-debug
            // branches, and the log level becomes LogLevel.Error.
            IsDebug = false;
            if (MutexHelper.SingletonPattern(Unique))
            {
                Process current = Process.GetCurrentProcess();
                var allProcsWithThisName = Process.GetProcessesByName("norlelio");
                // The other copy is found by process name, leaving out this process by Id; only
                // the first match is notified.
                List<Process> eqlProcList = allProcsWithThisName.Where((x) =>
                {
                    return x.Id != current.Id;
                }).ToList();
                if (eqlProcList != null && eqlProcList.Count > 0)
                {
                    var process = eqlProcList[0];
                    if (process?.Threads.Count > 0)
                    {
                        // The message is posted to each thread of that process. AccelerMainWin
                        // picks up KK_Show through ComponentDispatcher.ThreadPreprocessMessage and
                        // shows itself.
                        for (var i = 0; i < process.Threads.Count; i++)
                        {
                            WinMessagerHelper.PostThreadMessage(process.Threads[i].Id, AccelerMainWin.KK_Show, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
                }
                return;
            }
            // Runs before ErrorHelper and logging are set up, so logs from the last run are
            // deleted before new ones are written.
            LogClear();
            new ErrorHelper(!IsDebug, true, 5 * 1024 * 1024, true, "nk", false);
            LogHepler.SetLogLevel(IsDebug ? LogLevel.Debug : LogLevel.Error);
            ErrorHelper.EventDllErrorInform += ErrorHelper_EventDllErrorInform;
            Snippets.SetClinetType("norlelio");
            ViewModelLocator.Initialize();
            // Must follow ViewModelLocator.Initialize, because CheckSoftware writes to
            // ViewModelLocator.WinView.
            CheckSoftware();
            KKLogServer.Instance.LogPost(new KKAppAction() { Status = AppStatus.Start }, "0");
            // With any command-line argument, Main returns after logging the start, and no window
            // is opened.
            if (args == null || args.Length == 0)
            {
                // When UpdateVersion returns true, the App is never created.
                if (Snippets.UpdateVersion("poster", "release", Unique)) return;
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }
        /// <summary>
        /// 检查软件版本-包括取IM开关
        /// </summary>
        public static void CheckSoftware()
        {
            // Any failure is swallowed so that startup goes on. KKVoiceEnble is set from IMSwitch
            // only when the reply code is OK; otherwise it keeps its value.
            try
            {
                NetSoftware netSoftware = new NetSoftware();
                netSoftware.Fire();
                if (netSoftware.Code.Value == StatusCodes.OK)
                {
                    ViewModelLocator.WinView.KKVoiceEnble = netSoftware.IMSwitch;
                }
            }
            catch { }
        }
        protected static EventHandler<EventArgs> outTimeEventHandler;
        /// <summary>
        /// Custom accessors keep the delegate in outTimeEventHandler, so it can be raised from
        /// ErrorHelper_EventDllErrorInform.
        /// </summary>
        public static event EventHandler<EventArgs> OutTimeEvent
        {
            add { outTimeEventHandler += value; }
            remove { outTimeEventHandler -= value; }
        }
        /// <summary>
        /// 日志清理
        /// </summary>
        static void LogClear()
        {
            // Deletes the log folder under the base directory, files included.
            DirectoryHelper.DeleteFolder(AppDomain.CurrentDomain.BaseDirectory + "\\log\\", includeFiles: true);
        }
        static void ErrorHelper_EventDllErrorInform(Exception error, string name, GlobalErrorType errorType)
        {
            try
            {
                // Only TimeOut errors are forwarded. Handlers get a null sender and null args, and
                // exceptions they throw are swallowed.
                if (errorType == GlobalErrorType.TimeOut)
                {
                    outTimeEventHandler?.Invoke(null, null);
                }
            }
            catch { }
        }
    }
}
