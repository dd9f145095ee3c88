using briredor.BLL.NetService;

namespace norlelio.LocalModel
{
    /// <summary>
    /// Result code of the server's answer, as the Alipay window compares it.
    /// </summary>
    public static class NetStatusCode
    {
        public const NetCodeValue OK = NetCodeValue.Ok;
    }
}
