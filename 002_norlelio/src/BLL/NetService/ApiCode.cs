using briredor.BLL.NetService;

namespace norlelio.BLL.NetService
{
    /// <summary>
    /// Result codes of the voice hall calls, as the hall screens compare them.
    /// </summary>
    public static class ApiCode
    {
        public const NetCodeValue 成功 = NetCodeValue.Ok;
    }
}
