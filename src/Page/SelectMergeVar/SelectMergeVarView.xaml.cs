/*
 * Lists candidate labels with 1-based numbers. On confirm it exposes the chosen zero-based
 * position through SelectedIndex and returns true; cancel and the close glyph return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Form.Page.SelectMergeVar
{
    /// <summary>
    /// 合并符号候选变量选择弹窗：列表展示候选拼接标签，
    /// 点"确定"返回所选索引；"取消"返回 false。
    /// </summary>
    public partial class SelectMergeVarView : Window
    {
        private readonly int _candidateCount;
        public int SelectedIndex { get; private set; }

        public SelectMergeVarView(IList<string> candidateLabels)
        {
            InitializeComponent();
            // A null list becomes an empty one. Labels A and B display as 1. A and 2. B, while
            // each list position stays the zero-based index.
            var items = (candidateLabels ?? new List<string>()).Select((label, i) => new
            {
                Index = i,
                Text = $"{i + 1}. {label}"
            }).ToList();
            Lst.ItemsSource = items;
            _candidateCount = items.Count;
            if (_candidateCount > 0)
                Lst.SelectedIndex = 0;
            // Stays -1 unless Confirm succeeds, even though the first item is preselected.
            SelectedIndex = -1;
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            // With nothing selected or an empty list, a message is shown and the window stays
            // open.
            if (Lst.SelectedIndex < 0 || Lst.SelectedIndex >= _candidateCount)
            {
                MessageBox.Show("请先选择一项候选变量");
                return;
            }
            SelectedIndex = Lst.SelectedIndex;
            DialogResult = true;
            Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try { if (e.ClickCount == 2) return; DragMove(); } catch { }
        }
    }
}
