using PropertyChanged;
using Stylet;

namespace Form.Model
{
    /// <summary>
    /// 二级级菜单模块
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class Item
    {
        /// <summary>
        /// 二级菜单name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 宏路径
        /// </summary>
        public string MacroPath { get; set; }
        /// <summary>
        /// 宏参数
        /// </summary>
        public string MacroVariable { get; set; }
    }
}
