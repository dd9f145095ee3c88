namespace briredor.Tools
{
    /// <summary>
    /// 日志等级. LogHepler drops entries whose level is below OutLogLevel; names that mean the same
    /// level share its value.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        DEBUG = Debug,
        Info = 2,
        INFO = Info,
        Warn = 3,
        WARN = Warn,
        Warning = Warn,
        Error = 4,
        ERROR = Error,
        Vital = 5,
        Assembly = 6
    }

    /// <summary>
    /// An entry queued for the asynchronous log writer.
    /// </summary>
    public class LogStatus
    {
        public string meg;
        public string path;
        public LogLevel level;
        public long maxLength;
        public bool isExtension;
        public string extension;
        public bool istimestamp;
    }

    /// <summary>
    /// The kind of an error handed to ErrorHelper.ErrorPutting. Only warning is logged as a
    /// warning; every other kind is logged as an error.
    /// </summary>
    public enum GlobalErrorType
    {
        warning,
        error,
        Waning,
        Warning,
        Error,
        Throw,
        TimeOut,
        File,
        LogFile,
        Netpay,
        Win,
        Controller,
        CrossThread
    }

    public enum PortType
    {
        None,
        Tcp,
        Udp
    }
}
