using briredor.BLL.NetService;

namespace norlelio.LocalModel
{
    /// <summary>
    /// Outcome of a server call as the time pay page compares it.
    /// </summary>
    public static class StateEnum
    {
        public const NetCodeValue Success = NetCodeValue.Ok;
    }
}
