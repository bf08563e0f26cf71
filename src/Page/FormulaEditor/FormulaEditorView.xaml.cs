/*
 * Edits a formula in a text box while a side list shows the candidates matching the word being
 * typed; double-clicking one inserts its Token at the caret. _all holds every candidate for the
 * dialog's life, and TextChanged rebuilds the visible list from it. InsertToken raises
 * _suppressFilter so its own text change does not trigger a refilter. Confirm copies the text into
 * ResultText; every other way out leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using dorsaRio.Control;

namespace Form.Page.FormulaEditor
{
    /// <summary>
    /// 公式编辑器 - 左侧公式输入框（等宽字体便于对齐括号），右侧可用变量/工艺库项列表（双击插入）。
    /// 与 Visual Studio 自动补全相反：不会在弹窗里直接替换用户正在输入的文本，
    /// 而是由用户双击明确插入到输入框（与 EPLAN 端"不完全自动补全"的愿景一致）。
    ///
    /// 支持 <c>ResultText</c>：在 ShowDialog 返回 true 后由调用方读取结果。
    /// </summary>
    public partial class FormulaEditorView : Window
    {
        /// <summary>
        /// Filled only in the constructor; a null candidates list leaves it empty.
        /// </summary>
        private readonly List<FormulaCandidate> _all = new List<FormulaCandidate>();
        private bool _suppressFilter; // 插入 token 时关掉过滤重布

        public string ResultText { get; private set; }

        public FormulaEditorView(string initialText, IList<FormulaCandidate> candidates)
        {
            InitializeComponent();
            if (candidates != null) _all.AddRange(candidates);
            TxtFormula.Text = initialText ?? "";
            LstTokens.ItemsSource = _all.OrderBy(c => c.Kind).ThenBy(c => c.Label).ToList();
            Loaded += (s, e) =>
            {
                TxtFormula.Focus();
                TxtFormula.SelectAll();
            };
        }

        private void TxtFormula_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_suppressFilter) return;
            var txt = TxtFormula.Text ?? "";
            int caret = TxtFormula.CaretIndex;
            // Walks back from the caret over token characters to find the word being typed. For
            // SUM(len with the caret at the end, it stops at the parenthesis, so the prefix is
            // len.
            int start = caret;
            while (start > 0 && IsTokenChar(txt[start - 1])) start--;
            int len = caret - start;
            string prefix = len > 0 ? txt.Substring(start, len) : "";
            // Matching is a case-insensitive substring test on Label or Token, not a prefix test.
            // An empty prefix shows every candidate, and the list is always sorted by Kind then
            // Label.
            var filtered = string.IsNullOrEmpty(prefix)
                ? _all.ToList()
                : _all.Where(c => c.Label.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) >= 0
                                  || c.Token.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            LstTokens.ItemsSource = filtered.OrderBy(c => c.Kind).ThenBy(c => c.Label).ToList();
        }

        private static bool IsTokenChar(char c)
            => !char.IsWhiteSpace(c) && c != '(' && c != ')';

        private void LstTokens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LstTokens.SelectedItem is FormulaCandidate cand)
            {
                InsertToken(cand.Token);
                e.Handled = true;
            }
        }

        private void InsertToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return;
            _suppressFilter = true;
            try
            {
                int caret = TxtFormula.CaretIndex;
                string txt = TxtFormula.Text ?? "";
                string prefix = txt.Substring(0, caret);
                // A space is added only when the preceding character is neither whitespace nor an
                // opening parenthesis. With A+B and the caret after B, inserting X gives A+B X
                // with the caret at 5.
                bool needSpace = prefix.Length > 0 && !char.IsWhiteSpace(prefix[prefix.Length - 1]) && prefix[prefix.Length - 1] != '(';
                string toInsert = (needSpace ? " " : "") + token;
                TxtFormula.Text = prefix + toInsert + txt.Substring(caret);
                TxtFormula.CaretIndex = caret + toInsert.Length;
                TxtFormula.Focus();
            }
            finally { _suppressFilter = false; }
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            ResultText = TxtFormula.Text ?? "";
            DialogResult = true;
            Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try { if (e.ClickCount == 2) return; DragMove(); } catch { }
        }
    }
}
