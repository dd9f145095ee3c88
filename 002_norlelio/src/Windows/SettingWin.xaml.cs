using System.Windows.Controls;
using norlelio.BLL.AcceleService;
using norlelio.UI.Windows;
using norlelio.ViewModel;
using briredor.BLL.Model.NetworkOperators;
using briredor.Model;

namespace norlelio.Windows
{
    /// <summary>
    /// 系统设置: the settings of SystemConfig through SettingConfigViewModel. Every change is
    /// written to the config file at once (SystemConfig saves itself); the operator also applies to
    /// the next acceleration.
    /// </summary>
    public partial class SettingWin : WindowBase
    {
        public SettingWin()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.SettingConfig;
            // The items stand in the order of the enums' numbers.
            OperatorBox.SelectedIndex = ViewModelLocator.SettingConfig.SystemConfig.NetworkOperator;
            NodeTypeBox.SelectedIndex = (int)ViewModelLocator.SettingConfig.SelectNodeType;
        }

        private void OperatorBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OperatorBox.SelectedIndex < 0)
            {
                return;
            }
            ViewModelLocator.SettingConfig.SystemConfig.NetworkOperator = OperatorBox.SelectedIndex;
            AccelerateServer.OperatorType = (NetworkOperatorType)OperatorBox.SelectedIndex;
        }

        private void NodeTypeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NodeTypeBox.SelectedIndex < 0)
            {
                return;
            }
            var type = (SelectNodeType)NodeTypeBox.SelectedIndex;
            ViewModelLocator.SettingConfig.SelectNodeType = type;
            ViewModelLocator.SettingConfig.SystemConfig.SelectNodeType = type;
        }
    }
}
