/*
 * Requests one page of the chat room list for a hall. The constructor builds a query string from
 * hall_id, page and limit and appends it to the path. ProcessData reads the room list, the
 * next-page flag and the "using" value from a successful response.
 */
namespace briredor.NetService {
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using briredor.BLL.NetService;
    using briredor.Extension;
    using briredor.Model;
    using briredor.Tools;
public class NetIMRooms:NetBase {

    /// <summary>
    /// 聊天室列表
    /// </summary>
    public List<IMRoom> Rooms { get; set; }
    /// <summary>
    /// 是否下一页
    /// </summary>
    public bool Has_Next { get; set; }
    /// <summary>
    /// Filled from the response's "using" field, and left unchanged when the call fails.
    /// </summary>
    public string Using { get; set; }

    protected override void ProcessData(JToken token) {
        try {
            if (this.Code.Value == NetCodeValue.Ok && token != null) {
                this.Rooms = token.GetJSONValue<List<IMRoom>>("rooms");
                // Has_Next starts as false on a new instance and changes only when a successful
                // response sets it, so a caller paging through rooms can stop once it reads false.
                this.Has_Next = token.GetJSONValue<bool>("has_next");
                this.Using = token.GetJSONValue<string>("using");
            }
        } catch (System.Exception ex) {
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        }
    }

    /// <summary>
    /// With the defaults, NetIMRooms(token, "5") passes hall_id "5", page "0" and limit "1500" to
    /// JointString. Unlike the room info request, hall_id is not URL-encoded here before it is
    /// joined.
    /// </summary>
    public NetIMRooms(TokenInfo token, string hall_id, int page = 0, int limit = 1500) {
        var pars = new List<Tuple<string, string>>() { Tuple.Create("hall_id", hall_id), Tuple.Create("page", page.ToString()), Tuple.Create("limit", limit.ToString()) }.JointString(true, "&", "=");
        this.Path = "/im/room/list";
        if (!string.IsNullOrEmpty(pars)) {
            this.Path = this.Path + "?" + pars;
        }
        this.Token = token;
    }
}
}
