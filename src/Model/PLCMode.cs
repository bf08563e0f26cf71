/*
 * Leaf of the catalogue tree: pairs a module's display name with the order number used to look it
 * up.
 */
using PropertyChanged;
using Stylet;

namespace Form.Model
{
     [AddINotifyPropertyChangedInterface]

    public class PLCMode
    {
        /// <summary>
        /// 具体PLC模块的信息 ET200SP_8DI_24VDC_HF 方便获取对应型号
        /// </summary>
        public string PLCModeName { get; set; }
        /// <summary>
        /// 产品订货号 6ES7193-6PA20-0AA0 用于poject获取对应实例对象
        /// </summary>
        public string PLCModeValue { get; set; }
    }
}
