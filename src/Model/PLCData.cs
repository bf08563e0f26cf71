/*
 * Holds five separate PLC family entries; replacing any of them raises change notification,
 * refreshing bound views.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Stylet;
using System.Collections.Generic;
using System.Linq;


namespace Form.Model
{
    /// <summary>
    /// PLC信息
    /// </summary>

    [AddINotifyPropertyChangedInterface]

    public class PLCData
    {
        /// <summary>
        ///  PLC信息一实例
        /// </summary>
        public PLCInfo PLCInfo1 { get; set; }





        /// <summary>
        /// Entries two to five mirror the first.
        /// </summary>
        public PLCInfo PLCInfo2 { get; set; }


        public PLCInfo PLCInfo3 { get; set; }


        public PLCInfo PLCInfo4 { get; set; }


        public PLCInfo PLCInfo5 { get; set; }

        /// <summary>一级列表：已设置的 PLC 信息，按 1 至 5 的顺序。</summary>
        [JsonIgnore]
        public List<PLCInfo> Class1PLCList =>
            new[] { PLCInfo1, PLCInfo2, PLCInfo3, PLCInfo4, PLCInfo5 }.Where(x => x != null).ToList();

        /// <summary>
        /// PLC文件的功能文本（对应的宏文件路径）与所属工程（.elk 文件名）
        /// </summary>
        public string FunctionText { get; set; }

        public string ManagingProject { get; set; }


    }
}
