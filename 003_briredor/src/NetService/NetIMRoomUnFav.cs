/*
 * Builds a request that removes a chat room from favorites, following the same steps as the
 * favorite request. The constructor stores the display id, the token, the unfav path and POST, and
 * GetParameterData sends the id as "display_id".
 */
using System;

namespace briredor.NetService {
    using System.Collections.Generic;
    using briredor.BLL.NetService;
    using briredor.Extension;
public class NetIMRoomUnFav:NetBase {
    private String Display_id { get; set; }
    /// <summary>
    /// 获得要传输的数据
    /// </summary>
    /// <returns>要传输的数据</returns>
    public override string GetParameterData(bool urlEncode=false) {
        // The stored id is handed to JointString as it is. On failure the exception is logged as a
        // warning and an empty string is returned, so the request goes out with no data.
        try {
            return new List<Tuple<string, string>>() {
                Tuple.Create("display_id",Display_id)
            }.JointString(true, "&", "=");
        } catch (System.Exception ex) {
            Tools.ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, Tools.GlobalErrorType.warning);
        }
        return string.Empty;
    }

    public NetIMRoomUnFav(TokenInfo token, String display_id) {
        this.Display_id = display_id;
        this.Token = token;
        this.Path = "/im/room/unfav";
        this.Method = "POST";
    }
}
}
