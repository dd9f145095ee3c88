/*
 * Builds a request that marks a chat room as a favorite. The constructor stores the room's display
 * id, the token, the path and the POST method. GetParameterData later turns the stored id into the
 * request data under the key "display_id".
 */
using System;

namespace briredor.NetService {
    using System.Collections.Generic;
    using briredor.BLL.NetService;
    using briredor.Extension;
public class NetIMRoomFav:NetBase {
    private String Display_id { get; set; }
    /// <summary>
    /// 获得要传输的数据
    /// </summary>
    /// <returns>要传输的数据</returns>
    public override string GetParameterData(bool urlEncode=false) {
        // An exception while joining is logged as a warning rather than thrown, and the method
        // then falls through to return an empty string.
        try {
            return new List<Tuple<string, string>>() {
                Tuple.Create("display_id",Display_id)
            }.JointString(true, "&", "=");
        } catch (System.Exception ex) {
            Tools.ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, Tools.GlobalErrorType.warning);
        }
        return string.Empty;
    }

    public NetIMRoomFav(TokenInfo token, String display_id) {
        this.Display_id = display_id;
        this.Token = token;
        this.Path = "/im/room/fav";
        this.Method = "POST";
    }
}
}
