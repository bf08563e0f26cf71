/*
 * One sidebar group: a name, check, expand and selection flags, and its child NodeModel entries.
 * JSON attributes leave Seq, Zone and Width out of serialized output when they are unset.
 */
using Newtonsoft.Json;
using Stylet;
using System.ComponentModel;

namespace dorsaRio.Model
{
    [JsonConverter(typeof(GroupModelConverter))]
    public class GroupModel : INotifyPropertyChanged
    {
        public string GroupName { get; set; }
        /// <summary>
        /// 是否全选
        /// </summary>
        public bool IsChecked { get; set; } = false;

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpand { get; set; }

        /// <summary>
        /// 子级列表
        /// </summary>
        public BindableCollection<NodeModel> Nodes { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected { get; set;}

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Seq { get; set; }

        /// <summary>
        /// Width is written to JSON only when it is non-zero: a Width of 120 is saved, but 0 is
        /// omitted.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Width { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Zone { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 子控件
        /// </summary>
        public BindableCollection<GroupModel> Controls { get; set; }

        public GroupModel()
        {
            // Creating Nodes up front lets callers add children without a null check.
            Nodes = new BindableCollection<NodeModel>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
