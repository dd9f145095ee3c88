/*
 * Message centre window bound to ViewModelLocator.UserMessager that marks messages read as they
 * are shown or clicked. A Status of "0" counts as unread: viewing a message calls MarkMessage, and
 * clicks set Status to "1" locally. Closing recomputes the NewMessager flag. The click handlers
 * find ListBoxes through ElementInquiry, going up to the enclosing tab item and back down to its
 * TabItems.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using briredor.Tools;
using norlelio.UI.TabItem;
using norlelio.ViewModel;

namespace norlelio
{
    /// <summary>
    /// 消息中心窗口
    /// </summary>
    public partial class MessageCenterWin
    {
        public MessageCenterWin()
        {
            InitializeComponent();

            Loaded += MessageCenterWin_Loaded;
            Closed += MessageCenterWin_Closed;
            
        }

        private void MessageCenterWin_Closed(object sender, EventArgs e)
        {
            try
            {
                // NewMessager stays true while any message still has Status "0". Any exception
                // here is swallowed, so closing never raises.
                ViewModelLocator.UserMessager.NewMessager =
                    ViewModelLocator.UserMessager.MessageDataConent.Any(x => x.Status == "0");
            }
            catch
            {
                // ignored
            }
        }

        private void MessageCenterWin_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModelLocator.UserMessager;
        }

        /// <summary>
        /// 整合消息事件
        /// </summary>
        private void TemplateRoot_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If the sender has no ImageTabItem ancestor, tabItem is null and the exception is
                // logged below. Every TabItem inside that item's Grid is then checked for a
                // selected message.
                var tabItem =  ElementInquiry.GetParentObject<ImageTabItem>(sender as Grid);
                
                // An instance is needed because GetChildObjects is not static.
                var inquiry = new ElementInquiry();

                // Collects every TabItem anywhere beneath the ImageTabItem's Grid, including
                // nested ones.
                foreach (var item in inquiry.GetChildObjects<System.Windows.Controls.TabItem>(tabItem.Content as Grid))
                {
                    // Only tabs whose content is a ListBox with a selection are handled. After the
                    // unread check, that ListBox's selection is cleared whether the message was
                    // read or not, so the same message can be selected again.
                    if ((item.Content as ListBox)?.SelectedItem != null)

                    {
                        if (((item.Content as ListBox)?.SelectedItem as briredor.BLL.Model.MessageContent).Status == "0")
                        {
                            var markid =
                                ((item.Content as ListBox).SelectedItem as briredor.BLL.Model.MessageContent).ID;
                            // First throws when no message has that ID; the catch below logs it.
                            ViewModelLocator.UserMessager.MessageDataConent.First(x => x.ID == markid).Status = "1";
                            // The same item objects are put into a new collection, which is
                            // assigned back to MessageDataConent. Only the list is new, not the
                            // messages.
                            ViewModelLocator.UserMessager.MessageDataConent =
                                new System.Collections.ObjectModel.ObservableCollection
                                    <briredor.BLL.Model.MessageContent>(
                                        ViewModelLocator.UserMessager.MessageDataConent.Select(x => x));
                        }
                        (item.Content as ListBox).SelectedIndex = -1;
                    }
                }
            }
            catch (Exception exs)
            {
                // The log tag is the name of the method that threw; TargetSite may be null, hence
                // ?.
                ErrorHelper.ErrorPutting(exs, exs.TargetSite?.Name);
            }
        }



        /// <summary>
        /// 整合未读消息
        /// </summary>
        private void Tabborder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Handles just the one tab that holds the clicked Border, with the same unread
                // check and selection clearing as TemplateRoot_PreviewMouseDown.
                var tabItem = ElementInquiry.GetParentObject<System.Windows.Controls.TabItem>(sender as Border);

                // With nothing selected there is nothing to mark or clear.
                if ((tabItem.Content as ListBox)?.SelectedItem == null)
                    return;

                if (((tabItem.Content as ListBox)?.SelectedItem as briredor.BLL.Model.MessageContent).Status == "0")
                {
                    var markid =
                        ((tabItem.Content as ListBox).SelectedItem as briredor.BLL.Model.MessageContent).ID;
                    // Status is changed on the local item only; unlike
                    // SelectContent_DataContextChanged, MarkMessage is not called here.
                    ViewModelLocator.UserMessager.MessageDataConent.First(x => x.ID == markid).Status = "1";
                    ViewModelLocator.UserMessager.MessageDataConent =
                        new System.Collections.ObjectModel.ObservableCollection
                            <briredor.BLL.Model.MessageContent>(
                                ViewModelLocator.UserMessager.MessageDataConent.Select(x => x));
                }
                (tabItem.Content as ListBox).SelectedIndex = -1;
            }
            catch (Exception exs)
            {
                // The exception is logged under the throwing method's name, and the selection is
                // left as it was.
                ErrorHelper.ErrorPutting(exs, exs.TargetSite?.Name);
            }
        }

        /// <summary>
        /// 查看消息时执行已读逻辑
        /// </summary>
        private void SelectContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Border's DataContext is the message being shown; a null context means nothing is
            // shown and is ignored.
            if ((sender as Border).DataContext != null)
            {
                var content = (sender as Border).DataContext as briredor.BLL.Model.MessageContent;
                if (content.Status == "0")
                {
                    // Unread messages are marked through UserMessager.MarkMessage by ID; read ones
                    // are skipped.
                    ViewModelLocator.UserMessager.MarkMessage(content.ID);
                }
            }
        }



        /// <summary>
        /// 无选中页时回到第一页
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;
            // Setting index 0 raises SelectionChanged again, but the index is then 0, so the
            // handler does not loop.
            if (tabControl.SelectedIndex == -1)
            {
                tabControl.SelectedIndex = 0;
            }
        }

    }
}
