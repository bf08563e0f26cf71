/*
 * Root of the sidebar template configuration. It holds the Groups collection plus page and drawing
 * settings, and it implements INotifyPropertyChanged so WPF bindings can subscribe to its changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Stylet;
using Newtonsoft.Json;

namespace dorsaRio.Model
{
    /// <summary>
    /// Groups starts null here, unlike GroupModel.Nodes, so whatever loads the configuration must
    /// supply the collection.
    /// </summary>
    public class TemplateRootModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 设计树名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 模板树：每个模板的相对路径与层级
        /// </summary>
        public List<TemplateNode> Tree { get; set; } = new List<TemplateNode>();
        /// <summary>
        /// 侧边栏配置实体列表
        /// </summary>
        public BindableCollection<GroupModel> Groups { get; set; }
        /// <summary>
        /// 页类型
        /// </summary>
        public string PageType { get; set; }
        public string SheetName { get; set; }
        /// <summary>
        /// 页面的总数量
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// 基础路径，主要用于获取模板尺寸
        /// </summary>
        public string BasePath { get; set; }
        /// <summary>
        /// 绘制类型
        /// </summary>
        public string DrawingType { get; set; }
        /// <summary>
        /// IO分配方式
        /// </summary>
        public string IOallocationMethod { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class TemplateNode
    {
        public string RelativePath { get; set; }
        public List<TemplateLevel> Levels { get; set; } = new List<TemplateLevel>();
    }

    public class TemplateLevel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
