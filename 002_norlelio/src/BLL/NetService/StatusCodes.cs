using briredor.BLL.NetService;

namespace norlelio.BLL.NetService
{
    /// <summary>
    /// Result codes of the server's answers, as the client compares them.
    /// </summary>
    public static class StatusCodes
    {
        public const NetCodeValue OK = NetCodeValue.Ok;
    }
}
