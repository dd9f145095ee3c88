/*
 * Holds the outcome of a login attempt: page, local check and login states, a message, the
 * returned UserInfo and an optional data context for the page.
 */
using briredor.BLL.Model;
using System;

namespace norlelio.LocalModel
{
    /// <summary>
    /// 登陆返回处理
    /// </summary>
    public class LoginPageResult
    {
        /// <summary>
        /// Chains to the full constructor with every state at its default value, no user data, an
        /// empty message and a null data context.
        /// </summary>
        public LoginPageResult() : this(PageStatues.PageDefault, LocalCheckStatues.Default, LoginStatues.Default,null, "")
        {

        }
        /// <summary>
        /// resultData has no default value and may be null, which is what the parameterless
        /// constructor passes; message defaults to an empty string and pageDataContext to null.
        /// </summary>
        public LoginPageResult(PageStatues pageStatues, LocalCheckStatues checkstate, LoginStatues checkloginstate, UserInfo resultData, string message = "", Object pageDataContext = null)
        {
            this.PageState = pageStatues;
            this.ResultData = resultData;
            this.LocalCheck = checkstate;
            this.Message = message;
            this.LoginState = checkloginstate;
            this.PageDataContext = pageDataContext;

        }
        /// <summary>
        /// 页面状态
        /// </summary>
        public PageStatues PageState { get; set; }
        public LocalCheckStatues LocalCheck { get; set; }
        public LoginStatues LoginState { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public String Message { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public UserInfo ResultData { get; set; }
        /// <summary>
        /// 设置登陆页面DataContext
        /// </summary>
        public object PageDataContext { get; set; }
    }
}
