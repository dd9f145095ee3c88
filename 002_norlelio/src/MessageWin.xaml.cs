/*
 * Message window whose code-behind only loads its XAML.
 */
namespace norlelio
{
    /// <summary>
    /// 消息窗口
    /// </summary>
    public partial class MessageWin
    {
        public MessageWin()
        {
            InitializeComponent();
        }
    }
}
