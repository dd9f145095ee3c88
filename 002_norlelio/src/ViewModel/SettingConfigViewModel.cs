/*
 * Holds bindable settings state, namely the node type selection and the nickname-hiding flag,
 * around a SystemConfig instance. The constructor points ConfigHelper at the entry assembly and
 * makes sure the config directory exists. It then pushes the config's network operator into
 * AccelerateServer and copies the other two values into the properties.
 */
namespace norlelio.ViewModel
{
    using System.Reflection;
    using GalaSoft.MvvmLight;
    using norlelio.Config;
    using norlelio.BLL.AcceleService;
    using briredor.BLL.Model.NetworkOperators;
    using briredor.Model;
    using briredor.Tools;

    public class SettingConfigViewModel : ViewModelBase
    {
        private briredor.Model.SelectNodeType _SelectNodeType;

        private bool _UserNickNameHide;

        private SystemConfig _SystemConfig = new SystemConfig();

        public SystemConfig SystemConfig { get { return this._SystemConfig; } set { Set<SystemConfig>(() => this.SystemConfig, ref this._SystemConfig, value); } }

        public SelectNodeType SelectNodeType { get { return this._SelectNodeType; } set { Set<SelectNodeType>(() => this.SelectNodeType, ref this._SelectNodeType, value); } }

        /// <summary>
        /// Every assignment is also written through to SystemConfig.IsHideNickName.
        /// </summary>
        public bool UserNickNameHide { get { return this._UserNickNameHide; } set { Set<bool>(() => this.UserNickNameHide, ref this._UserNickNameHide, value); this.SystemConfig.IsHideNickName = value; } }

        public SettingConfigViewModel()
        {
            ConfigHelper.SetCurrentAssmbly(Assembly.GetEntryAssembly());
            ConfigHelper.CreateConfigDirectory("");
            AccelerateServer.OperatorType = (NetworkOperatorType)this.SystemConfig.NetworkOperator;
            SelectNodeType = this.SystemConfig.SelectNodeType;
            UserNickNameHide = this.SystemConfig.IsHideNickName;
        }
    }
}
