/*
 * Requests the chat room history list with the same flow as the favorites request. The constructor
 * sets the token and the path, and ProcessData reads "rooms" into Rooms.
 */
namespace briredor.NetService {
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using briredor.BLL.NetService;
    using briredor.Extension;
    using briredor.Model;
    using briredor.Tools;
public class NetIMRoomHistory:NetBase {

    /// <summary>
    /// 聊天室列表
    /// </summary>
    public List<IMRoom> Rooms { get; set; }

    protected override void ProcessData(JToken token) {
        try {
            // On a non-Ok code or a null token nothing is assigned, so callers must expect Rooms
            // to be null.
            if (this.Code.Value == NetCodeValue.Ok && token != null) {
                this.Rooms = token.GetJSONValue<List<IMRoom>>("rooms");
            }
        } catch (System.Exception ex) {
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        }
    }

    public NetIMRoomHistory(TokenInfo token) {
        this.Token = token;
        this.Path = "/im/room/history";
    }
}
}
