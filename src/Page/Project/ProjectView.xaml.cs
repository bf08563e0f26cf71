/*
 * User control whose XAML places the project view model's sheet tree, with check boxes, on the
 * left, and the page's commands on the right. The constructor only builds that layout.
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
