using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Form.Model;

namespace Form.Page.PageSeqPreview
{
    /// <summary>
    /// 页序规划预览窗体：展示本次"自动顺序连续 D2"的稳态基线（保留段 + 落段后旧数据区间）+
    /// 本次有效待分配页原值→拟用序列的映射表；有冲突时红色警示、确认按钮禁用（只读）。
    /// 调用方根据返回值决定是否真正落段；窗体不触碰 EPLAN DB。
    /// </summary>
    public partial class PageSeqPreviewView : Window
    {
        public PageSeqPreviewView(List<PageSeqPreviewRow> rows, bool forGeneration = true, string scopeNote = null)
        {
            InitializeComponent();
            // A non-blank scopeNote takes precedence, and forGeneration is then ignored.
            if (!string.IsNullOrWhiteSpace(scopeNote))
            {
                HeaderText.Text = "页序规划预览：" + scopeNote;
                HintText.Text = "仅展示本次指定范围";
            }
            else
            {
                HeaderText.Text = forGeneration
                    ? "页序规划预览（所有新图项）"
                    : "页序规划预览（按该块项目页序）";
                HintText.Text = "（仅展示本次工程连续 D2 稳态基线与有效待分配页）";
            }
            PreviewGrid.ItemsSource = rows;

            var dupCount = rows.Count(r => r.HasConflict);
            // A single duplicate disables ConfirmBtn, so the dialog can only be closed through the
            // relabelled button and never returns true. rows must be non-null because Count is
            // called on it.
            if (dupCount > 0)
            {
                WarnBar.Visibility = Visibility.Visible;
                WarnText.Text = $"发现 {dupCount} 处跨保留段与待分配段的页序重复，已为待分配行标记；落段后将强制保存非法工程。";
                ConfirmBtn.IsEnabled = false;
                if (CancelBtn != null) CancelBtn.Content = "关闭";
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
