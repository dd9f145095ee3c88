using briredor.Model;
using briredor.Tools;

namespace briredor.BLL.Mode
{
    /// <summary>
    /// 当前游戏归属于国内还是国外
    /// </summary>
    public enum NetworkArea
    {
        /// <summary>
        /// GameStatus sends cn_game_id "0" for Foreign and the game id for any other area.
        /// </summary>
        Foreign = 0,      //国外
        Inland = 1,      //国内
        OpenEmu = 2,     //免费皮肤服
    }
}
