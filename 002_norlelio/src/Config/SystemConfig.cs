/*
 * Keeps the user's settings in system.config as JSON. The constructor fills the object from the
 * file, with the loading flag up so that nothing is written back while it reads. Each property
 * setter goes through Change, which raises the change notification and rewrites the whole file
 * only when the value really changed outside loading.
 */
using System.IO;
using briredor.Model;
using briredor.Tools;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace norlelio.Config
{
    /// <summary>
    /// The settings the user chooses, kept as JSON in the config folder (system.config): read when
    /// made, written again on every change.
    /// </summary>
    public class SystemConfig : ObservableObject
    {
        private static string FilePath => Path.Combine(ConfigHelper.CreateConfigDirectory(""), "system.config");

        /// <summary>
        /// True only while the constructor populates the object, so the setters it calls do not
        /// rewrite the file being read.
        /// </summary>
        private bool loading;

        public SystemConfig()
        {
            // Without a file the defaults stay (false, zero, the enum's default), and nothing is
            // written until a setter changes a value.
            if (!File.Exists(FilePath))
                return;
            loading = true;
            try
            {
                // PopulateObject assigns through the public setters; on malformed JSON the error
                // is logged and values set before the error stay.
                JsonConvert.PopulateObject(File.ReadAllText(FilePath), this);
            }
            catch (JsonException ex)
            {
                ErrorHelper.ErrorPutting(ex, "SystemConfig", GlobalErrorType.File, false);
            }
            finally
            {
                // Reset in finally so later changes are saved even after a parse failure.
                loading = false;
            }
        }

        private bool _AutoLogin;
        /// <summary>
        /// 自动登录
        /// </summary>
        public bool AutoLogin { get => _AutoLogin; set => Change(ref _AutoLogin, value, nameof(AutoLogin)); }

        private bool _IsTotray;
        /// <summary>
        /// 关闭时最小化到托盘
        /// </summary>
        public bool IsTotray { get => _IsTotray; set => Change(ref _IsTotray, value, nameof(IsTotray)); }

        private bool _IsTcpPing;
        /// <summary>
        /// 节点延迟用TCP检测（ICMP被屏蔽时）
        /// </summary>
        public bool IsTcpPing { get => _IsTcpPing; set => Change(ref _IsTcpPing, value, nameof(IsTcpPing)); }

        private bool _IsHideNickName;
        /// <summary>
        /// 隐藏昵称
        /// </summary>
        public bool IsHideNickName { get => _IsHideNickName; set => Change(ref _IsHideNickName, value, nameof(IsHideNickName)); }

        private int _NetworkOperator;
        /// <summary>
        /// 网络运营商（NetworkOperatorType 的数值）
        /// </summary>
        public int NetworkOperator { get => _NetworkOperator; set => Change(ref _NetworkOperator, value, nameof(NetworkOperator)); }

        private SelectNodeType _SelectNodeType;
        /// <summary>
        /// 节点选择方式
        /// </summary>
        public SelectNodeType SelectNodeType { get => _SelectNodeType; set => Change(ref _SelectNodeType, value, nameof(SelectNodeType)); }

        private void Change<T>(ref T field, T value, string name)
        {
            // Set returns false when the value equals the old one, so setting AutoLogin from true
            // to true writes nothing, while false to true saves.
            if (Set(name, ref field, value) && !loading)
            {
                Save();
            }
        }

        /// <summary>
        /// Writes the settings to the config folder.
        /// </summary>
        private void Save()
        {
            // Each save rewrites the whole file, and a write error is not caught here, so it
            // reaches the setter's caller.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
