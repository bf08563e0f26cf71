/*
 * Borderless window that shows a macro model's positive identifier, negative identifier and
 * identifier number in read-only boxes, and copies any one of them to the clipboard. The values go
 * into the text boxes once, in the constructor, with no binding, so later changes to the model are
 * not shown. The custom title bar handles dragging and closing because WindowStyle is None.
 */
using System.Windows;
using System.Windows.Input;
using dorsaRio.Model;

namespace Form.Page.ShowPar
{
    /// <summary>
    /// 显示参数窗口
    /// </summary>
    public partial class ShowParView : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="macro">宏数据</param>
        public ShowParView(MacroModel macro)
        {
            this.InitializeComponent();
            this.TxtPostiveIdentifier.Text = macro.PostiveIdentifier;
            this.TxtnegativeIdentifier.Text = macro.NegativeIdentifier;
            this.TxtIdentifierNo.Text = macro.IdentifierNo;
        }

        /// <summary>
        /// 鼠标左键按下事件
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件参数</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove has to run while the left button is down; it is wired to the title-bar
            // border because the window has no system caption to drag by.
            this.DragMove();
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件参数</param>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 复制内容
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件参数</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each copy button's Tag names the field it copies, and the three strings must match
            // the Tag values in the XAML; a Tag that matches none of them copies nothing.
            string tag = (sender as System.Windows.Controls.Button).Tag.ToString();
            if (tag == "postiveIdentifier")
            {
                Clipboard.SetText(this.TxtPostiveIdentifier.Text);
            }
            else if (tag == "negativeIdentifier")
            {
                Clipboard.SetText(this.TxtnegativeIdentifier.Text);
            }
            else if (tag == "identifierNo")
            {
                Clipboard.SetText(this.TxtIdentifierNo.Text);
            }
        }
    }
}
