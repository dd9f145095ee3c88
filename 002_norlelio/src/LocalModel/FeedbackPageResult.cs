/*
 * Carries a feedback page's outcome to its caller: page state, local check state, message text and
 * an optional data context.
 */
using System;

namespace norlelio.LocalModel
{
    /// <summary>
    /// 反馈返回处理
    /// </summary>
    public class FeedbackPageResult
    {
        /// <summary>
        /// message defaults to an empty string and pageDataContext to null, so callers can pass the
        /// two states alone.
        /// </summary>
        public FeedbackPageResult( PageStatues pageStatues, LocalCheckStatues checkstate ,string message = "", Object pageDataContext = null)
        {
            this.PageState = pageStatues;
            this.LocalCheck = checkstate;
            this.PageDataContext = pageDataContext;
            this.Message = message;
        }
        /// <summary>
        /// 消息内容
        /// </summary>
        public String Message { get; set; }
        /// <summary>
        /// 页面状态
        /// </summary>
        public PageStatues PageState { get; set; }
        public LocalCheckStatues LocalCheck { get; set; }
        /// <summary>
        /// 设置反馈页面DataContext
        /// </summary>
        public object PageDataContext { get; set; }
    }
}
