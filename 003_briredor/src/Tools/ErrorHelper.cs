/*
 * Routes exceptions to subscribers and, when enabled, to a log file. Callers report errors through
 * the static ErrorPutting and SqlErrorPutting methods, which raise static events. Constructing an
 * instance sets the log, dump and size settings that are shared by every caller. It also attaches
 * process-wide handlers for AppDomain, unobserved-task and WPF dispatcher exceptions, and each of
 * those handlers logs the error and raises both the static event and this instance's event. Until
 * some constructor runs, ErrorPutting uses the default LogHepler, and IsWriteLog stays false, so
 * nothing is logged.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace briredor.Tools
{
    public class ErrorHelper:IDisposable
    {
        public delegate void ErrorInform(Exception error,string name,GlobalErrorType errorType);
        static event  ErrorInform _eventDllErrorInform;

        /// <summary>
        /// A null handler is ignored when subscribing, and removing a handler when there are no
        /// subscribers does nothing.
        /// </summary>
        public static event ErrorInform EventDllErrorInform
        {
            add
            {
                if (value != null)
                {
                    _eventDllErrorInform += value;
                }
            }
            remove
            {
                if (_eventDllErrorInform == null)
                    return;
                if (value != null)
                {
                    _eventDllErrorInform -= value;
                }
            }
        }

        public delegate void SqlErrorInform(Exception error, object commandParameters);
        static SqlErrorInform _eventSqllErrorInform;

        /// <summary>
        /// Subscribers are notified before the log is written, and each step can be turned off
        /// separately through isPutError and IsWriteLog.
        /// </summary>
        public static void ErrorPutting(Exception error,string name,GlobalErrorType errorType=GlobalErrorType.warning, bool isPutError = true)
        {
            if (isPutError)
            {
                _eventDllErrorInform?.Invoke(error, name, errorType);
            }
            if (IsWriteLog)
            {
                // The parts are joined with no separators, so a name of "Load" and a message of
                // "bad" give text that starts "Loadbad". A warning maps to LogLevel.Warn and every
                // other type maps to Error.
                ErrorLog.WriteError(new Exception(string.Format("{0}{1}{2}{3}{4}{5}",  name, error.Message,  error.GetType().Name,
                    error?.StackTrace, error.TargetSite?.Attributes, error.InnerException)),
                    errorType == GlobalErrorType.warning ? LogLevel.Warn : LogLevel.Error, LogMax, IsExtension, Extension);
            }
        }

        public static event SqlErrorInform EventSqllErrorInform
        {
            add
            {
                if (value != null)
                {
                    _eventSqllErrorInform += value;
                }
            }
            remove
            {
                if (_eventSqllErrorInform == null)
                    return;
                if (value != null)
                {
                    _eventSqllErrorInform -= value;
                }
                
            }
        }
        /// <summary>
        /// Carries the data for the instance event. The global handlers unwrap the exception to its
        /// InnerException when one is present.
        /// </summary>
        public class ErrorArgs : EventArgs
        {
            public Exception Error { get; set; }
            public string MethodName { get; set; }
            public GlobalErrorType ErrorType { get; set; }
        }

        /// <summary>
        /// This is raised only by this instance's global handlers, never by the static methods.
        /// </summary>
        protected EventHandler<ErrorArgs> _eventErrorInform;

        public event EventHandler<ErrorArgs> EventErrorInform
        {
            add
            {
                _eventErrorInform += value;
            }
            remove
            {
                _eventErrorInform -= value;
            }
        }

        /// <summary>
        /// This only notifies subscribers and writes no log, whatever IsWriteLog is set to.
        /// </summary>
        public static void SqlErrorPutting( Exception error, object commandParameters)
        {
            
             _eventSqllErrorInform?.Invoke(error, commandParameters);
        }

        /// <summary>
        /// These static settings are shared by all instances, so the last constructor to run
        /// decides them for the whole process.
        /// </summary>
        static LogHepler ErrorLog { get; set; }= new LogHepler();
        /// <summary>
        /// This default is passed as the max-length argument of WriteError.
        /// </summary>
        static int LogMax { get; set; } = 5242880;

        public static bool IsWriteLog { get; set; }
        static bool IsExtension { get; set; } = true;
        static string Extension { get; set; } = "nk";

        private static string DumpLog { get; set; }
        /// <summary>
        /// Log files go to an "error" folder under the current directory. The dump folder is
        /// created if it is missing; if it already exists, its contents are handed to
        /// DirectoryHelper.DeleteFolder in a background task, so the constructor does not wait for
        /// that deletion.
        /// </summary>
        public ErrorHelper(bool clearlog=false,bool islog=false,int logMax=5242880,bool isExtension=true,string extension="nk",bool ischeckruntime=false)
        {
            ErrorLog = new LogHepler(System.IO.Directory.GetCurrentDirectory() +"\\error\\");
            DumpLog= System.IO.Directory.GetCurrentDirectory() + "\\dump\\";
            if (clearlog)
            {
                Task.Factory.StartNew(() => 
                {
                    DirectoryHelper.DeleteFolder(ErrorLog.Path, false);
                });
                
            }
            if (!System.IO.Directory.Exists(DumpLog))
            {
                System.IO.Directory.CreateDirectory(DumpLog);
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    DirectoryHelper.DeleteFolder(DumpLog, false);
                });
            }
                IsWriteLog = islog;
            LogMax = logMax;
            IsExtension = isExtension;
            Extension = extension;
            // When the exe's config file has an empty runtime section, the
            // legacyUnhandledExceptionPolicy element is written into it and the file is saved.
            // RefreshSection then makes the next read load the section from disk again.
            if (ischeckruntime) 
            {
                var configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);


                if (string.IsNullOrEmpty(configFile.GetSection("runtime").SectionInformation.GetRawXml()))
                {
                    configFile.GetSection("runtime").SectionInformation.SetRawXml("<runtime >\r\n <legacyUnhandledExceptionPolicy enabled =\"true\"/>\r\n</runtime>");

                    configFile.Save();
                }

                System.Configuration.ConfigurationManager.RefreshSection("runtime");

            }
            // Handlers are added again on every construction. Dispose detaches the AppDomain,
            // unobserved-task and dispatcher handlers.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            }

        }
        /// <summary>
        /// Frame 0 is GetMethodName itself, so frame 1 is its caller. Called inside a method named
        /// Load, it returns "Load".
        /// </summary>
        public static string GetMethodName()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

           return sf.GetMethod().Name;

        }
        /// <summary>
        /// The chained constructor runs first, with the default extension settings. This body then
        /// swaps the log writer for one that writes under logPath.
        /// </summary>
        public ErrorHelper( string logPath, bool clearlog, bool islog = false, int logMax = 5242880) : this(clearlog, islog, logMax, true, "nk", false)
        {
            ErrorLog = new LogHepler(logPath);  
        }

        /// <summary>
        /// This writes at Error level with its own size and extension arguments. It does not check
        /// IsWriteLog or use the configured LogMax.
        /// </summary>
        public static void ErrorWrite(Exception ex, long maxLength= 5242880, bool isExtension = true, string extension = "nk", string errorPath=null)
        {
            ErrorLog.WriteError(ex, LogLevel.Error, maxLength, isExtension, extension, errorPath, true);
        }

        private void ApplicationWinform_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {


            if (IsWriteLog) { ErrorLog.WriteError(e.Exception, LogLevel.Error, LogMax, IsExtension, Extension, "", true); }
            _eventDllErrorInform?.Invoke(e.Exception, System.Reflection.MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this,
                new ErrorArgs()
                {
                    Error = e.Exception.InnerException == null ? e.Exception : e.Exception.InnerException,
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ErrorType = GlobalErrorType.error
                });


        }

 

        /// <summary>
        /// A dump is written first. Then, for each inner exception, the item is logged and both
        /// events are raised, so an aggregate of three exceptions produces three notifications.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            WriteDump();
            foreach (var item in e.Exception.InnerExceptions)
            {
                if (IsWriteLog) { ErrorLog.WriteError(item, LogLevel.Error, LogMax, IsExtension, Extension, ErrorLog.Path, false); }
                _eventDllErrorInform?.Invoke(e.Exception, System.Reflection.MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
                _eventErrorInform?.Invoke(this,
                new ErrorArgs()
                {
                    Error = e.Exception.InnerException == null ? e.Exception : e.Exception.InnerException,
                    MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ErrorType = GlobalErrorType.error
                });
            }

        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps WPF from ending the application after the dispatcher
            // exception. The error is still dumped, logged when enabled, and reported.
            e.Handled = true;
            WriteDump();
            if (IsWriteLog) { ErrorLog.WriteError(e.Exception, LogLevel.Error, LogMax, IsExtension, Extension, ErrorLog.Path, false); }
            _eventDllErrorInform?.Invoke(e.Exception, System.Reflection.MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this,
                             new ErrorArgs()
                             {
                                 Error = e.Exception.InnerException == null ? e.Exception : e.Exception.InnerException,
                                 MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 ErrorType = GlobalErrorType.error
                             });

        }

        /// <summary>
        /// A dump is written only when the log level is Debug. The file name has one-second
        /// resolution, so two dumps within the same second get the same name.
        /// </summary>
        private static void WriteDump()
        {
                if (LogHepler.OutLogLevel == LogLevel.Debug)
                {
                    MiniDump.Write(DumpLog+"\\"+DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".dmp");
                }
         
            
        }

        /// <summary>
        /// ExceptionObject is typed as object, so its ToString text is wrapped in a new Exception.
        /// This handler logs without checking IsWriteLog.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            WriteDump();
            ErrorLog.WriteError(new Exception(e.ExceptionObject?.ToString()), LogLevel.Error, LogMax, IsExtension, Extension, ErrorLog.Path, false);
            _eventDllErrorInform?.Invoke(new Exception(e.ExceptionObject?.ToString()), System.Reflection.MethodBase.GetCurrentMethod().Name, GlobalErrorType.error);
            _eventErrorInform?.Invoke(this,
                              new ErrorArgs()
                              {
                                  Error = new Exception(e.ExceptionObject?.ToString()) ,
                                  MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name,
                                  ErrorType = GlobalErrorType.error
                              });
        }
        /// <summary>
        /// disposedValue makes a second call do nothing. Only the global handlers are detached;
        /// static event subscribers stay attached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                    TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
                    }
                }

 

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private bool disposedValue;
    }

    /// <summary>
    /// ErrorHelper.ErrorPutting called on the exception itself (ex.ErrorPutting(name, ...)), the
    /// form several of the client's files use.
    /// </summary>
    public static class ErrorHelperExtension
    {
        public static void ErrorPutting(this Exception error, string name, GlobalErrorType errorType = GlobalErrorType.warning, bool isPutError = true)
        {
            ErrorHelper.ErrorPutting(error, name, errorType, isPutError);
        }
    }
}
