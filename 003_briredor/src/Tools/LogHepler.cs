/*
 * Writes text log entries to files, either directly on the calling thread or through a static
 * queue drained by a timer. The instance and static WriteLog, WriteError and WriteErrorLog
 * overloads format the message and choose a path, then pass everything to WriteLogBasicAsyn. That
 * method drops entries below OutLogLevel, then either calls WriteLogBasic at once or enqueues the
 * entry into LogPool and makes sure a one-shot 500 ms timer exists to drain it. WriteLogBasic
 * turns a directory into that day's yyMMdd.log, continues in the highest numbered part file and
 * rolls over to the next part once maxLength is reached. LogPool, logTimer, logtimerlock and
 * OutLogLevel are shared by all instances; only Path belongs to an instance.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using Timer = System.Timers.Timer;
namespace briredor.Tools
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public class LogHepler
    {

        /// <summary>
        /// 日志文件目录
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// 日志等级
        /// </summary>
        public static LogLevel OutLogLevel
        {
            // Entries whose level compares lower than this are discarded in WriteLogBasicAsyn
            // before queueing. It also decides whether Info entries get the caller's file and
            // line.
            get;
            private set;
        } = LogLevel.Debug;

        /// <summary>
        /// 记录器
        /// </summary>
        static ConcurrentQueue<LogStatus> LogPool = new ConcurrentQueue<LogStatus>();

        /// <summary>
        /// 设置log的等级(此方法不会阻塞其他线程)
        /// </summary>
        /// <param name="level"></param>
        public static void SetLogLevel(LogLevel level)
        {
            // A plain assignment with no locking. It affects only later calls, because queued
            // entries were already filtered when they were enqueued.
            OutLogLevel = level;
        }

        /// <summary>
        /// 日志构造实例
        /// </summary>
        /// <param name="path">日志路径 </param>
        public LogHepler(string path)
        {
            // Path is used in two ways. WriteLog passes it on as a directory or file, while
            // WriteErrorLog appends yyMMdd.log to it with no separator, so a directory Path needs
            // a trailing separator for the error file to land inside it.
            Path = path;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Path stays null here and must be set before the instance write methods are used.
        /// </summary>
        public LogHepler()
        {
        }

        /// <summary>
        /// 错误写入(实例化方法)
        /// </summary>
        /// <param name="error"></param>
        /// <param name="level"></param>
        /// <param name="maxLength"></param>
        /// <param name="isExtension"></param>
        /// <param name="extension"></param>
        /// <param name="errorPath"></param>
        /// <param name="asyn"></param>
        public void WriteError(Exception error, LogLevel level = LogLevel.Error, long maxLength = 5242880, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true)
        {
            // A null error gives empty fields in the message. The default level is Error, unlike
            // the Debug default of the string WriteErrorLog.
            WriteErrorLog($"msg:{error?.Message},source:{error?.Source},stack_trace:{error?.StackTrace},tartget_site:{error?.TargetSite}", level, maxLength, isExtension, extension, errorPath, asyn);
        }
        /// <summary>
        /// 异常错误写入
        /// </summary>
        /// <param name="log"></param>
        /// <param name="level"></param>
        /// <param name="maxLength"></param>
        /// <param name="isExtension"></param>
        /// <param name="extension"></param>
        /// <param name="errorPath"></param>
        public void WriteErrorLog(string log, LogLevel level = LogLevel.Debug, long maxLength = 5242880, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true)
        {
            // A non-blank errorPath replaces Path as the prefix, and timestamps are always on for
            // this overload.
            WriteLogBasicAsyn($"{log}", $"{(!string.IsNullOrWhiteSpace(errorPath) ? errorPath : Path)}{DateTime.Now.ToString("yyMMdd")}.log", level, maxLength, isExtension, extension, istimestamp_p: true, asyn: asyn);
        }

        /// <summary>
        /// 异常错误写入
        /// </summary>
        /// <param name="error"></param>
        /// <param name="maxLength"></param>
        /// <param name="isExtension"></param>
        /// <param name="extension"></param>
        /// <param name="errorPath"></param>
        /// <param name="asyn"></param>
        public static void WriteErrorLog(Exception error, LogLevel level = LogLevel.Error, long maxLength = 5242880, bool isExtension = true, string extension = "nk", string errorPath = "", bool asyn = true)
        {
            // errorPath is the target file or directory. There is no instance Path to fall back
            // on, so an empty errorPath names the application's folder, where the entry goes into
            // the day's yyMMdd.log as for any directory.
            WriteLogBasicAsyn($"msg:{error?.Message},source:{error?.Source},stack_trace:{error?.StackTrace},tartget_site:{error?.TargetSite}", !string.IsNullOrWhiteSpace(errorPath) ? errorPath : AppDomain.CurrentDomain.BaseDirectory, level, maxLength, isExtension, extension, true, asyn);
        }
        /// <summary>
        /// 日志输出
        /// </summary>
        /// <param name="log"></param>
        /// <param name="level"></param>
        /// <param name="maxLength"></param>
        /// <param name="isExtension"></param>
        /// <param name="extension"></param>
        /// <param name="istimestamp"></param>
        /// <param name="asyn"></param>
        public void WriteLog(string log, LogLevel level = LogLevel.Debug, long maxLength = 5242880, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            var st = new StackTrace(true).GetFrame(1);
            string filename = $"file:{System.IO.Path.GetFileName(st.GetFileName())},line:{st.GetFileLineNumber()}";
            // The file:line suffix is left off only for Info entries when OutLogLevel is not
            // Debug.
            bool islog = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
            WriteLogBasicAsyn($"{log} {(islog ? filename : "")}", Path, level, maxLength, isExtension, extension, istimestamp, asyn);
        }
        /// <summary>
        /// 日志输出(静态方法)
        /// </summary>
        /// <param name="log"></param>
        /// <param name="level"></param>
        /// <param name="maxLength"></param>
        /// <param name="isExtension"></param>
        /// <param name="extension"></param>
        /// <param name="istimestamp"></param>
        /// <param name="asyn"></param>
        public static void WriteLog(string log, string path, LogLevel level = LogLevel.Debug, long maxLength = 5242880, bool isExtension = true, string extension = "nk", bool istimestamp = true, bool asyn = true)
        {
            var st = new StackTrace(true).GetFrame(1);
            string filename = $"file:{System.IO.Path.GetFileName(st.GetFileName())},line:{st.GetFileLineNumber()}";
            bool islog = level == LogLevel.Info && OutLogLevel != LogLevel.Debug ? false : true;
            WriteLogBasicAsyn($"{log} {(islog ? filename : "")}", path, level, maxLength, isExtension, extension, istimestamp, asyn);
        }
        /// <summary>
        /// 基础日志写入
        /// </summary>
        /// <param name="meg_p">消息</param>
        /// <param name="level_p">等级</param>
        /// <param name="path_p">路径</param>
        /// <param name="maxLength_p">最大容量</param>
        /// <param name="isExtension_p">是否启用后缀</param>
        /// <param name="extension_p">后缀类型</param>
        /// <param name="istimestamp_p">是否显示时间戳</param>
        static void WriteLogBasic(string meg_p, string path_p, LogLevel level_p = LogLevel.Debug, long maxLength_p = 5242880, bool isExtension_p = true, string extension_p = "nk", bool istimestamp_p = true)
        {
            string meg = meg_p;
            string path = path_p;
            LogLevel level = level_p;
            long maxLength = maxLength_p;
            bool isExtension = isExtension_p;
            string extension = extension_p;
            bool istimestamp = istimestamp_p;
            string partNumber = "";
            if (File.Exists(path))
            {
                if (isExtension)
                {
                    // Lists the names, without extension, of every file in the same folder that
                    // has the same extension. Part selection runs only when there is more than one
                    // such file.
                    var filelist = Directory.GetFiles(System.IO.Path.GetDirectoryName(path) + @"\", "*" + System.IO.Path.GetExtension(path), SearchOption.TopDirectoryOnly).ToList().Select(System.IO.Path.GetFileNameWithoutExtension).ToList();
                    if (filelist.Count() > 1)
                    {
                        string tempName = System.IO.Path.GetFileNameWithoutExtension(path);
                        // Parts sort by the number after the extension marker; the base file with
                        // no number, or a name with no number there (the marker's letters inside
                        // the base name), sorts as -1. Example: a, ank1, ank2 gives ank2 last, so
                        // writing continues in ank2.log with partNumber "2".
                        var orderfilelist = filelist.Where(x => x.StartsWith(tempName)).OrderBy(elog =>
                        {
                            var arr = Regex.Split(elog, extension, RegexOptions.RightToLeft);
                            if (arr.Length > 1)
                            {
                                return int.TryParse(arr[1], out var part) ? part : -1;
                            }
                            return -1;
                        }).ToList();
                        // path moves to the last file after sorting, so writing continues in the
                        // highest numbered part.
                        path = System.IO.Path.GetDirectoryName(path) + @"\" + orderfilelist.Last() + System.IO.Path.GetExtension(path);
                        var res = Regex.Split(orderfilelist.Last(), extension, RegexOptions.RightToLeft);
                        // partNumber keeps only a positive number; the base file leaves it empty.
                        partNumber = (res.Length > 1 && int.TryParse(res[1], out var last) && last > 0) ? res[1] : "";

                    }
                }
            }
            else
            {
                // A path that does not exist and has no extension is treated as a directory. It is
                // created if needed, and the call recurses with that directory's day file, which
                // then goes through the branches above.
                if (string.IsNullOrWhiteSpace(System.IO.Path.GetExtension(path)))
                {
                    if (!new DirectoryInfo(path).Exists)
                        Directory.CreateDirectory(new DirectoryInfo(path).FullName + @"\");
                    WriteLogBasic(meg_p, $"{path}\\" + $"{DateTime.Now.ToString("yyMMdd")}.log", level_p, maxLength_p, isExtension_p, extension_p, istimestamp_p);
                    return;
                }
                else
                {
                    // A file path with an extension only needs its parent folder created; the open
                    // below creates the file itself.
                    DirectoryInfo di = new FileInfo(path).Directory;
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                }
            }
            var fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // Rollover: when the chosen file has reached maxLength (default 5242880 bytes, 5 MiB),
            // the entry goes to the next part instead, built from the name before the last
            // extension marker. Example: a full a.log with an empty partNumber opens ank1.log, and
            // a full ank2.log opens ank3.log. extension is used as a regex pattern in these
            // splits.
            if (isExtension && fs.Length >= maxLength)
            {
                fs.Close();
                var result = Regex.Split(System.IO.Path.GetFileNameWithoutExtension(path), extension, RegexOptions.RightToLeft);
                fs = File.Open(System.IO.Path.GetDirectoryName(path) + @"\" + (result[0] + extension) + (string.IsNullOrWhiteSpace(partNumber) ? "1" : (int.Parse(partNumber) + 1).ToString()) + System.IO.Path.GetExtension(path), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            }

            // Writes always append at the current end of the file.
            fs.Position = fs.Length;
            var sw = new StreamWriter(fs);

            // Each entry is an optional timestamp with seven fractional-second digits, then
            // [LevelName], the message, a line break and a dashed separator line.
            if (istimestamp)
                sw.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fffffff") + " ");
            sw.Write("[" + Enum.GetName(typeof(LogLevel), level) + "]");
            sw.Write(meg);
            sw.WriteLine("\r\n------------------------");
            sw.Close();
            sw.Dispose();
            fs.Close();
            fs.Dispose();
        }

        /// <summary>
        /// A named mutex that is recreated on every queued write. It is used only for its
        /// createdNew flag; nothing in this class waits on it.
        /// </summary>
        static Mutex logtimerlock;
        /// <summary>
        /// Non-null while a drain is scheduled or running. The Elapsed handler sets it back to null
        /// once the queue is empty.
        /// </summary>
        static Timer logTimer { get; set; }

        /// <summary>
        /// 日志异步写入
        /// </summary>
        static void WriteLogBasicAsyn(string meg_p, string path_p, LogLevel level_p = LogLevel.Debug, long maxLength_p = 5242880, bool isExtension_p = true, string extension_p = "nk", bool istimestamp_p = true,bool asyn=true)
        {
            try
            {
                // Filtering happens here for both the queued and the direct path, so dropped
                // entries never enter LogPool.
                if (level_p < OutLogLevel)
                    return;
                if (asyn)
                {
                    LogPool.Enqueue(new LogStatus()
                    {
                        meg = meg_p,
                        path = path_p,
                        level = level_p,
                        maxLength = maxLength_p,
                        isExtension = isExtension_p,
                        extension = extension_p,
                        istimestamp = istimestamp_p,
                    });
                }
                else
                {
                    // Synchronous writes run on the calling thread. Any exception is caught by the
                    // outer catch, and the entry is lost.
                    LogHepler.WriteLogBasic(meg_p, path_p, level_p, maxLength_p, isExtension_p, extension_p, istimestamp_p);
                    return;
                }
                bool createdNew;
                logtimerlock = new Mutex(false, "logtimer", out createdNew);
                // A new timer is created only when none exists. If a timer already exists, the new
                // entry is left for it to drain.
                if (createdNew || logTimer==null)
                {
                    if (logTimer == null)
                    {
                        // With AutoReset false, the handler fires once per Start, and the handler
                        // restarts the timer itself while entries remain.
                        logTimer = new Timer(500) { AutoReset = false };
                        logTimer.Elapsed += new System.Timers.ElapsedEventHandler((object o, System.Timers.ElapsedEventArgs s) =>
                        {
                            try
                            {
                                // Each entry is written inside its own try, so one failing entry
                                // does not stop the rest; failed entries are dropped.
                                while (LogPool.TryDequeue(out var log))
                                {
                                    try
                                    {
                                        var msg = log.meg;
                                        var stpath = log.path;
                                        var level = log.level;
                                        var maxLength = log.maxLength;
                                        var isExtension = log.isExtension;
                                        var extension = log.extension;
                                        var istimestamp = log.istimestamp;
                                        LogHepler.WriteLogBasic(msg, stpath, level, maxLength, isExtension, extension, istimestamp);
                                    }
                                    catch (Exception) { }
                                }
                                // An empty queue disposes the timer and clears the field, so the
                                // next queued entry creates a fresh timer. Otherwise the timer is
                                // started for another 500 ms round.
                                if (LogPool.Count <= 0)
                                {
                                    logTimer?.Dispose();
                                    logTimer = null;
                                }
                                else
                                    logTimer.Start();
                            }
                            catch (Exception)
                            {
                                // Any error in the drain loop schedules another attempt.
                                logTimer.Start();
                            }
                        });
                        logTimer.Start();
                    }
                    logtimerlock?.Close();
                }
            }
            catch (Exception)
            {
                // On failure, the mutex handle is closed and the timer reference dropped, so the
                // next queued write creates a new timer.
                logtimerlock?.Close();
                logTimer = null;
            }
        }
        /// <summary>
        /// 观察日志写入队列完成(如果异步log没有写完则阻塞线程) 此方法不推荐使用
        /// </summary>
        public static void WatiLogWriteEnd()
        {
            try 
            {
                // Polls every 500 ms until LogPool is empty. An entry already dequeued but still
                // being written is not counted, so returning does not mean it has reached the
                // file.
                while (LogPool.Any())
                {
                    Thread.Sleep(500);
                }
            }
            catch { }
        }


    }
}
