/*
 * Builds update log entries on top of Base. Update records an UpdateAction with a message and
 * version details, and UpdateError records a failing method name and its error text.
 */
using briredor.Tools;
using Newtonsoft.Json;

namespace briredor.NetLog
{
    public sealed class UpdateAction
    {
        public string Value { get; private set; }
        /// <summary>
        /// Public, unlike ApplicationAction's constructor, so values other than the four below can
        /// be created.
        /// </summary>
        public UpdateAction(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// 开始更新
        /// </summary>
        public static readonly UpdateAction Start = new UpdateAction("start");

        /// <summary>
        /// 无法启动更新
        /// </summary>
        public static readonly UpdateAction StartFail = new UpdateAction("startfail");

        /// <summary>
        /// 更新失败
        /// </summary>
        public static readonly UpdateAction UpdateFail = new UpdateAction("fail");

        /// <summary>
        /// 更新成功
        /// </summary>
        public static readonly UpdateAction Succeed = new UpdateAction("succeed");

    }

    public class Update : Base
    {
        public Update(UpdateAction action, string msg = "", string ver= "", string UID = "") :base(UID, action.Value)
        {
            // Version is set only for a non-blank ver; with the default "" it keeps whatever Base
            // gave it.
            if (!string.IsNullOrWhiteSpace(ver))
            {
                Version = ver;
            }
                // OwnerVersion always comes from AppHelper, whatever ver was passed.
                OwnerVersion = AppHelper.GetVersion();
            Message = msg;
        }

        /// <summary>
        /// 异常信息
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Message { get; set; }

        /// <summary>
        /// 更新器所属主体软件版本
        /// </summary>
        [JsonProperty(PropertyName = "owner_version")]
        public string OwnerVersion { get; set; }
    }

    public class UpdateError : Base
    {
        /// <summary>
        /// Passes string.Empty to Base where Update passes the action text, and a null uid by
        /// default.
        /// </summary>
        public UpdateError(string methodname, string errormessage, string uid = null):base(uid, string.Empty)
        {
            MethodName = methodname;
            ErrorMessage = errormessage;
        }
        /// <summary>
        /// 方法名
        /// </summary>
        [JsonProperty(PropertyName = "methodname")]
        public string MethodName { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        [JsonProperty(PropertyName = "errormessage")]
        public string ErrorMessage { get; set; }
    }
}
