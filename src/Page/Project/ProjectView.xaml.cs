/*
 * User control whose XAML places a project tree on the left, with one expanded root item, and an
 * empty border on the right. The constructor only builds that layout and adds nothing to the tree.
 */
using Eplan.EplApi.ApplicationFramework;
using Form.Config;
using Form.Model;
using Form.Page.RenameProject;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Form.Page.Project
{
    /// <summary>
    /// ProjectView.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectView : UserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ProjectView()
        {
            this.InitializeComponent();
        }
    }
}
