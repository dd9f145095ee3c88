using System;
using briredor.Log;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// One round of the kk_eyes probe, as KKEyeController received it.
    /// </summary>
    public class KKEventArs : EventArgs
    {
        public KKeyesData Data { get; set; }
    }
}
