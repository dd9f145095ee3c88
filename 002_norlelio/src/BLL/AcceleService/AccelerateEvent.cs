/*
 * Names the progress stages (such as Checking, Starting, Running, Stop) and the failure outcomes
 * of the acceleration service. Failures include members ending in Error, timeouts and failed
 * retries. No values are assigned, so each member's number is its position counted from zero.
 * Inserting or reordering members changes the number of every member after it.
 */
using briredor.Tools;

namespace norlelio.BLL.AcceleService
{
    public enum AccelerateEvent
    {
        Checking,
        Clearing,
        Starting,
        Running,
        Stop,
        HasOne,
        GameDetailNoneError,
        UnknowAcchelperRunningError,
        CheckBestNode,
        GameNodeNoneError,
        DefaultGatewayNoneError,
        DefaultInterfaceNoneError,
        InnerDNS,
        InnerDNSInvalid,
        AccelerateInit,
        GetNetRouteError,
        AccelerateNetInfoError,
        SetNetRoute,
        SetNetRouteError,
        AccelerateNetCardError,
        GameNodeInfo,
        GamePlatformID,
        GameDetailNotAnynoneError,
        ExceptionExitError,
        TimedOutError,
        UnknowError,
        L2TPTimeOut,
        CircuitBreakerError,
        AccelerateAgainTryOtherMode,
        AccelerateTryFailed,
        FlushDns,
        WPFDelCallOutsFailed,
        WPFAddCallOutsFailed,
        WPFMonitorFailed,
        DirverStatus,
        WFPSignatureError,
        WFPNotFoundDriversetup,
        ReassignNode,
    }
}
