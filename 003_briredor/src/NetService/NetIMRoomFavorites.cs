/*
 * Requests the list of favorite chat rooms. The constructor sets only the token and the path, and
 * ProcessData fills Rooms from the response's "rooms" array once the call succeeds.
 */
namespace briredor.NetService {
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using briredor.BLL.NetService;
    using briredor.Extension;
    using briredor.Model;
    using briredor.Tools;
public class NetIMRoomFavorites:NetBase {

    /// <summary>
    /// 聊天室列表
    /// </summary>
    public List<IMRoom> Rooms { get; set; }

    protected override void ProcessData(JToken token) {
        try {
            // Rooms is set only when the code is Ok and the token is non-null. Otherwise, or if
            // parsing throws and is logged, it keeps its previous value, which is null on a fresh
            // instance.
            if (this.Code.Value == NetCodeValue.Ok && token != null) {
                this.Rooms = token.GetJSONValue<List<IMRoom>>("rooms");
            }
        } catch (System.Exception ex) {
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        }
    }

    public NetIMRoomFavorites(TokenInfo token) {
        this.Token = token;
        this.Path = "/im/room/favorites";
    }
}
}
