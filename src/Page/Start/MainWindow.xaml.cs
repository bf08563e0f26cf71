/*
 * Shows a modal list of installs, preselects the first one, and on OK exposes the chosen entry
 * through Selected. The caller should read Selected only after ShowDialog returns true, because
 * Cancel and an empty choice both end the dialog with false.
 */
using Eplan.EplApi.ApplicationFramework;
using System.Windows;
using Form.Config;
using static Form.Config.EplBinding;
using Form.Page.Start;
using Form.Script.Helper;
using Eplan.EplApi.DataModel;
using Form.Page.Project;
using System.Collections.Generic;

namespace Form.Page.Start
{
    /// <summary>
    /// 版本选择弹窗
    /// </summary>
    public partial class VersionSelectView : Window
    {
        /// <summary>
        /// Stays null until OK is clicked with an item selected; the private setter means callers
        /// can only read it.
        /// </summary>
        public EplanInstall Selected { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="installs">版本列表</param>
        public VersionSelectView(List<EplanInstall> installs)
        {
            this.InitializeComponent();
            this.CmbVersion.ItemsSource = installs;
            // Selecting index 0 lets OK succeed at once; with an empty list nothing is selected,
            // and OK then closes with false.
            if (this.CmbVersion.Items.Count > 0)
            {
                this.CmbVersion.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 确认按钮点击事件
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件参数</param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Selected = this.CmbVersion.SelectedItem as EplanInstall;
            // Setting DialogResult closes a window shown with ShowDialog; a null selection yields
            // false, so the caller sees the same result as Cancel.
            this.DialogResult = this.Selected != null;

        }

        /// <summary>
        /// 取消按钮点击事件
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件参数</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
