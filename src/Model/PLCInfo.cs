/*
 * Top level of the PLC family, series and module tree.
 */
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class PLCInfo
    {
        /// <summary>
        /// PLC类型 如S700
        /// </summary>
        public string PLCName { get; set; }
        /// <summary>
        /// 是否被选中 公用一个PLC宏
        /// </summary>
        public bool IsSelect { get; set; }
        /// <summary>
        /// Adding or removing series raises collection events without replacing this property.
        /// </summary>
        public BindableCollection<PLCSeriesInfo> PLCSeriesInfos { get; set; }
    }
}
