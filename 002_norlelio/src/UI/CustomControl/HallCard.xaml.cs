/*
 * Card control whose JoinHallCommand acts on its bound data. A DataContext whose exact type is
 * IMHall is joined through the current hall view model. Anything else is cast to IMRoom and
 * entered as a room.
 */
using norlelio.ViewModel;
using briredor.Model;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// HallCard.xaml 的交互逻辑
    /// </summary>
    public partial class HallCard : UserControl
    {
        /// <summary>
        /// 加入大厅
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinHallCommand { get; set; }
        public HallCard()
        {
            // The command property raises no change notification, so it is set before
            // InitializeComponent builds the XAML.
            JoinHallCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinHall);
            InitializeComponent();
        }
        /// <summary>
        /// 加入大厅
        /// </summary>
        private void JoinHall()
        {
            //检查类型
            if (DataContext.GetType() == typeof(IMHall))
            {
                //加入大厅
                ViewModelLocator.CurrentHall.JoinHall((IMHall)DataContext);
            }
            else
            {
                //进入房间
                ViewModelLocator.CurrentRoom.EnterIntoRoom((IMRoom)DataContext);
            }
        }
    }
}
