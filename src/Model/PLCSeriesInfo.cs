using PropertyChanged;
using Stylet;

namespace Form.Model
{
    /// <summary>
    /// PLC系列信息 如 例S700具体系列号 S7-1500 ET200SP instl_type_6ES7193-6PA20-0AA0
    /// 务必记录下 具体一个PLC的模块
    /// </summary>

    [AddINotifyPropertyChangedInterface]
    public class PLCSeriesInfo
    {
        /// <summary>
        /// PLC系列型号名称
        /// </summary>
        public string PLCSeriesName { get; set; }
        /// <summary>
        /// 选中状态
        /// </summary>
        public bool IsSelect { get; set; }
        /// <summary>
        /// PLC的实例对象
        /// </summary>
        public BindableCollection<PLCMode> PLCModes { get; set; }
    }
}
