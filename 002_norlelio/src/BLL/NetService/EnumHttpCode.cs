using briredor.BLL.NetService;

namespace norlelio.BLL.NetService
{
    /// <summary>
    /// Result codes of the room calls, as the room dialog compares them.
    /// </summary>
    public static class EnumHttpCode
    {
        public const NetCodeValue OK = NetCodeValue.Ok;
    }
}
