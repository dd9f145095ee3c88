/*
 * Picks the chat bubble template for each IMContent message. If the sender ID equals the logged-in
 * user's IM ID, the self variant is used; every other sender gets the friend variant.
 * SelectTemplateType builds the application resource key from that prefix and the message type.
 */
using norlelio.LocalModel;
using norlelio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.Chart
{
    /// <summary>
    /// 消息包模板选择器
    /// </summary>
    public class ChartDateTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                IMContent content = item as IMContent;
                if (ViewModelLocator.IMAudio.IMUserInfo.IM_ID == content.SenderID)
                {
                    //自己的
                    return (DataTemplate)SelectTemplateType(content.MsgType);
                }
                else
                {
                    //别人的
                    return (DataTemplate)SelectTemplateType(content.MsgType, "friend");
                }
            }
            // Null items fall through to the base selector, which returns null.
            return base.SelectTemplate(item, container);
        }

       public object SelectTemplateType(IMMsgType type,string user="self")
        {
            Application app = Application.Current;
            switch (type)
            {
                case IMMsgType.Text:
                    // For example, a Text message from someone else looks up friend_text.
                    // FindResource throws if the key is missing.
                    return app.FindResource($"{user}_text");
                case IMMsgType.GroupSystem:
                    // System messages and announcements use fixed keys, so they look the same
                    // whoever sent them.
                    return app.FindResource("group_system");
                case IMMsgType.ShareRoom:
                    return app.FindResource($"{user}_share_room");
                case IMMsgType.Announcement:
                    return app.FindResource("group_announcement");
                default:
                    // Any other message type gets no template.
                    return null;
            }
        }
    }
}
