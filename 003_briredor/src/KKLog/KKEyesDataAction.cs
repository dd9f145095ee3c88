using briredor.Log;
using briredor.NetLog;

namespace briredor.KKLog
{
    /// <summary>
    /// 网络检测结果 → Log.KKEyes. Delay and Loss are the probe's avg_delay and loss as text; the
    /// action names only the game's ID, so KKEyes gets no game name and IsGoBack false.
    /// </summary>
    public class KKEyesDataAction : KKAction
    {
        public string GameID { get; set; }
        public string NodeIP { get; set; }
        public string Delay { get; set; }
        public string Loss { get; set; }
        public string Mode { get; set; }

        public override ILog ToLog(string uid)
        {
            int.TryParse(Delay, out int delay);
            int.TryParse(Loss, out int loss);
            return new KKEyes(KKEyesAction.KKEyes, uid, new BLL.Mode.GameInfo { ID = GameID }, NodeIP, Mode,
                new KKeyesData { avg_delay = delay, loss = loss });
        }
    }
}
