using briredor.BLL.NetService;

namespace norlelio.LocalModel
{
    /// <summary>
    /// Result code of the server's answer, as the SVIP pay page compares it.
    /// </summary>
    public static class NetErrorCodeEnum
    {
        public const NetCodeValue OK = NetCodeValue.Ok;
    }
}
