using briredor.BLL.Model;

namespace norlelio.ViewModel
{
    /// <summary>
    /// An entry of the mode choice: the name shown and the mode it stands for.
    /// </summary>
    public class LocalAccelerModel
    {
        public string ModeName { get; set; }

        public NetModeType ModeType { get; set; }
    }
}
