/*
 * Shows CopyItem rows in a cell-selectable DataGrid and flags rows that break the project cover's
 * order. When ItemsSource is replaced, or a page value is typed or committed, RecomputeConflicts
 * flattens the structure tree under the cover number from StructureData.StructureExcel into an
 * ordered list. It then sets IsConflict, IsChangeConflict and ChangeSourSheetNo on each row, which
 * the row and column styles color. Keyboard preview handlers decide which keys reach the editing
 * TextBox. Copy, paste, fill-down and numbering read and write cells through the
 * GetCellValue/SetCellValue tag switch and then refresh the grid.
 */
using Form.Model;
using Stylet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Form.Control
{
    /// <summary>
    /// StructureEditGrid.xaml 的交互逻辑
    /// </summary>
    public partial class StructureEditGrid : UserControl
    {
        //接收数据
        public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(BindableCollection<CopyItem>),
            typeof(StructureEditGrid), new PropertyMetadata(OnItemsSourceChanged));

        //显示排序号
        public static readonly DependencyProperty ShowBatchNoProperty =
            DependencyProperty.Register("ShowBatchNo", typeof(bool),
                typeof(StructureEditGrid), new PropertyMetadata(false,
                    (d, e) => ((StructureEditGrid)d).ApplyBatchColumnVisibility()));

        //传入页码集合
        public static readonly DependencyProperty L1OptionsProperty =
            DependencyProperty.Register("L1Options", typeof(List<string>),
                typeof(StructureEditGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty L2OptionsProperty =
            DependencyProperty.Register("L2Options", typeof(List<string>),
                typeof(StructureEditGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty L3OptionsProperty =
            DependencyProperty.Register("L3Options", typeof(List<string>),
                typeof(StructureEditGrid), new PropertyMetadata(null));

        /// <summary>
        /// Set only by CopyCurrentCell and read only by PasteFromClipboard; both stay null until a
        /// single cell has been copied, so that paste does nothing before then.
        /// </summary>
        private string _copiedTag;
        private string _copiedValue;

        public StructureEditGrid()
        {
            InitializeComponent();
            // Makes the XAML's {Binding ItemsSource} resolve against this control. A binding that
            // a parent puts on this control without an explicit source also resolves against the
            // control itself, not the parent's DataContext.
            DataContext = this;
            // Applying again once loaded keeps the batch column in line with ShowBatchNo, whatever
            // order the properties were set in.
            Loaded += (s, e) => ApplyBatchColumnVisibility();
        }

        /// <summary>
        /// XAML bindings set the dependency property directly and skip these accessors, so any
        /// reaction to a new value belongs in OnItemsSourceChanged, not here.
        /// </summary>
        public BindableCollection<CopyItem> ItemsSource
        {
            get => (BindableCollection<CopyItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool ShowBatchNo
        {
            get => (bool)GetValue(ShowBatchNoProperty);
            set => SetValue(ShowBatchNoProperty, value);
        }

        public List<string> L1Options
        {
            get => (List<string>)GetValue(L1OptionsProperty);
            set => SetValue(L1OptionsProperty, value);
        }

        public List<string> L2Options
        {
            get => (List<string>)GetValue(L2OptionsProperty);
            set => SetValue(L2OptionsProperty, value);
        }

        public List<string> L3Options
        {
            get => (List<string>)GetValue(L3OptionsProperty);
            set => SetValue(L3OptionsProperty, value);
        }

        /// <summary>
        /// Runs only when the collection object itself is replaced; adding or removing rows inside
        /// it does not trigger a recheck here.
        /// </summary>
        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (StructureEditGrid)d;

            // A null new value skips the check, so rows of the old collection keep their flags.
            if (e.NewValue is BindableCollection<CopyItem>)
            {
                ctrl.RecomputeConflicts();
            }

            // 同步一次列显隐
            ctrl.ApplyBatchColumnVisibility();
        }

        // 加载 / 集合变化 / ShowBatchNo 变化时同步一次列显隐
        private void ApplyBatchColumnVisibility()
        {
            // ColBatch is the named template column from the XAML; the check skips the call while
            // that field is not yet assigned.
            if (ColBatch != null)
                ColBatch.Visibility = ShowBatchNo ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 把项目树压平成按封面顺序排列的目录图线图纸号列表，
        /// 与原表「图纸目录页」工作表排布一致。
        /// </summary>
        private static List<string> Flatten(FormProject fp, string rootNo)
        {
            var result = new List<string>();
            // With no structure whose SourPath equals the cover number, the list is empty, and
            // every row later counts as missing from the cover.
            var cover = fp.ProjectStructure.FirstOrDefault(x => x.No == rootNo);
            if (cover == null) return result;
            foreach (var child in (cover.Items ?? new BindableCollection<ProjectStructure>()))
                FlattenInto(child, "*", result);
            return result;
        }

        private static void FlattenInto(ProjectStructure node, string path, List<string> acc)
        {
            string num = node.No ?? "";
            // Builds the list in pre-order, so an index is the position in cover order. Example:
            // cover child "01", its child "02", its child "03" yield "01", "01.02", "01.02.03" in
            // that order.
            string newPath = path == "*" ? num : $"{path}.{num}";
            // The check is on the parent path: entries are added up to five segments deep.
            // Recursion still walks deeper nodes but adds nothing for them, and only three-segment
            // entries can equal a row's "L1.L2.L3".
            if (string.IsNullOrEmpty(path) || path.Split('.').Length <= 4)
                acc.Add(newPath);
            foreach (var c in (node.Items ?? new BindableCollection<ProjectStructure>()))
                FlattenInto(c, newPath, acc);
        }
        // 解析页码为整数，无法解析返回 -1
        private static int SafePageNo(string s) => int.TryParse(s, out int n) ? n : -1;

        // 对结构图集合做封面顺序体检，写入每行 IsConflict
        private void RecomputeConflicts()
        {
            var items = ItemsSource;
            // Each early return leaves every row's flags and ChangeSourSheetNo exactly as the
            // previous run left them.
            if (items == null || items.Count == 0) return;
            var fp = StructureData.StructureExcel;
            if (fp == null) return;
            string root = fp.TotalCoverNo;
            if (string.IsNullOrWhiteSpace(root)) return;

            // Rebuilt on every call, including each keystroke in the page column.
            var valid = Flatten(fp, root);
            // 预解析当前图纸号整数
            var keyOf = new int[items.Count];
            // A negative page such as "-3" ends up as a negative key, the same as text that does
            // not parse, so both take the "no page" branches below.
            for (int i = 0; i < items.Count; i++)
                keyOf[i] = int.TryParse(items[i].SourPageNo, out int n) ? n : -1;

            for (int i = 0; i < items.Count; i++)
            {
                var ci = items[i];
                var fileLine = $"{ci.SourL1}.{ci.SourL2}.{ci.SourL3}";
                // Rows with an integer page whose L3 does not start with "A" get key -1 and are
                // never flagged; only "A" rows with an integer page reach the order check. A null L3
                // counts as "".
                var isFront = keyOf[i] >= 0
                              && !(ci.SourL3 ?? "").StartsWith("A");   //是否为封面
                // Exact string match on "L1.L2.L3", so any difference in spacing or case counts as
                // not found.
                var pos = valid.FindIndex(s => s == fileLine);
                if (pos < 0) pos = int.MaxValue;                 // 不存在按末尾
                var matchedSheet = new Sheet();
                // Rows without options keep an empty Sheet, and their IsChangeConflict is never
                // touched.
                if (ci.HasOptions)
                {
                    // 根据目录号、图线、图纸号查找存在图纸数组中的数据
                    matchedSheet = fp.Sheets.FirstOrDefault(s => 
                            s.L1 == ci.SourL1 
                            && s.L2 == ci.SourL2 
                            && s.L3 == ci.SourL3) ?? new Sheet();
                }
                // key is the matched sheet's Sheet1from as an integer, or -1 when that text is not
                // an integer.
                var key = isFront ? -1 : SafePageNo(matchedSheet.Sheet1from);
                // The two writes run in sequence, and the second can overwrite the first. Example:
                // line not found (pos = int.MaxValue) with key 12 sets "#N/A", then "12", because
                // MaxValue > 12. When neither condition holds, a "#N/A" left by an earlier check is
                // cleared and any other value is kept.
                if (pos == int.MaxValue || keyOf[i] < 0)
                    ci.ChangeSourSheetNo = "#N/A";
                else if (ci.ChangeSourSheetNo == "#N/A")
                    ci.ChangeSourSheetNo = null;
                if (key >= 0 && pos > key)
                    ci.ChangeSourSheetNo = key.ToString();
                // 变更页码不存在
                if (ci.HasOptions)
                {
                    // The branch order matters. If no branch matches, IsChangeConflict keeps its
                    // old value. Example: pos = int.MaxValue with key 12 leaves the value "12",
                    // which fails every branch.
                    if ((!string.IsNullOrEmpty(ci.ChangeSourSheetNo) && ci.ChangeSourSheetNo == "#N/A"))
                        ci.IsChangeConflict = true; // 无法追踪页码变化
                    else if (!string.IsNullOrEmpty(ci.ChangeSourSheetNo) && pos != int.MaxValue && key >= 0 && pos >= key)
                        ci.IsChangeConflict = true; // 页码大于封面变化页码且存在于封面中
                    else if (string.IsNullOrEmpty(ci.ChangeSourSheetNo))
                        ci.IsChangeConflict = true; // 无法追踪页码变化
                    else if (ci.ChangeSourSheetNo != "#N/A" && pos != int.MaxValue && key >= 0 && pos < key)
                        ci.IsChangeConflict = false; // 页码小于封面变化页码且存在于封面中
                }

                // In the final branch, a row missing from the cover is flagged, and a found row only
                // when key is a page that its position passes. Example: pos 3 with key 2 is flagged
                // and the row style paints it red; pos 3 with key -1 is not.
                if (isFront)
                    ci.HasConflict = false;       // 跳过检查
                else if (keyOf[i] < 0)
                    ci.HasConflict = false; // 页码不存在标记返回
                else
                    ci.HasConflict = (pos == int.MaxValue) || (key >= 0 && pos > key); // 不存在：比较出来    
            }
        }
        #region 窗口编辑模式
        //编辑时相关操作
        private void Cell_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The Tag comes from the page column's EditingElementStyle, so only typing in that
            // column reruns the check.
            if (sender is TextBox tb && tb.Tag as string == "SourPageNo")
                RecomputeConflicts();
        }

        //失去焦点后相关操作
        private void Grd_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // 提交时校验并标红：页码只能为整数
            if (e.Column is DataGridTextColumn tc
                && tc.Binding is System.Windows.Data.Binding b
                && b.Path.Path == "SourPageNo"
                && e.EditingElement is TextBox tb)
            {
                // 1) 判整数（page 可为数值或字符串）
                int pageVal;
                var pageStr = ""; 
                // pageStr is the row's current SourPageNo, written back into the editor when the
                // new text is rejected.
                if (e.Row.DataContext is CopyItem srcItem)
                    pageStr = srcItem.SourPageNo;
                // TryParse leaves pageVal at 0 on failure. So "abc" and "0" both get the first
                // message, and only a parsed non-positive number such as "-3" gets the second.
                bool intOk = int.TryParse((tb.Text ?? "").Trim(), out pageVal);

                // Only commits are checked; a cancelled edit passes through untouched.
                if (e.EditAction == DataGridEditAction.Commit)
                {
                    if (intOk && pageVal > 0)
                    {
                        // 通过：清错误框
                        System.Windows.Controls.Validation.ClearInvalid(tb.GetBindingExpression(TextBox.TextProperty));
                        RecomputeConflicts();
                    }
                    else
                    {
                        // 不通过：标红 + 取消提交 + 恢复原值 + 抑制弹窗（不弹窗！）
                        System.Windows.Controls.Validation.MarkInvalid(
                            tb.GetBindingExpression(TextBox.TextProperty),
                            new ValidationError(new ExceptionValidationRule(), tb.GetBindingExpression(TextBox.TextProperty),
                                pageVal == 0 ? "不可为空值" : "页码只能为整数", null));
                        // Cancelling keeps the cell in edit mode with the error border instead of
                        // committing.
                        e.Cancel = true;
                        tb.Text = pageStr;
                    }
                }
            }
            
        }

        /// <summary>
        /// 可写列判定：目录号 / 图线 / 图纸号 / 页码 6 列。标题列按需求不在编辑/剪贴板范围内。
        /// 依据列的绑定路径识别，避免依赖可能变化的表头文案。
        /// </summary>
        private static string TagOf(DataGridColumn col)
            => ((col as DataGridBoundColumn)?.Binding as System.Windows.Data.Binding)?.Path?.Path;
        /// <summary>
        /// The batch column is a template column, so TagOf yields null for it and it is never
        /// writable.
        /// </summary>
        private static bool IsWritableTag(string tag)
            => tag == "SourL1" || tag == "SourL2" || tag == "SourL3"
               || tag == "SourPageNo" || tag == "ChangeSourSheetNo" || tag == "SourProjectName";

        /// <summary>按 Tag 取某行某列的字符串值（对应 PropertyChanged.Fody 生成同名属性）</summary>
        private static string GetCellValue(CopyItem ci, string tag)
        {
            // Null properties read as "", and an unknown tag also gives "", so callers never see
            // null.
            switch (tag)
            {
                case "SourL1":           return ci.SourL1 ?? "";
                case "SourL2":           return ci.SourL2 ?? "";
                case "SourL3":           return ci.SourL3 ?? "";
                case "SourPageNo":      return ci.SourPageNo ?? "";
                case "ChangeSourSheetNo":return ci.ChangeSourSheetNo ?? "";
                case "SourProjectName":  return ci.SourProjectName ?? "";
                default:                 return "";
            }
        }

        /// <summary>按 Tag 向某行某列写入字符串值。setter 自动 OnPropertyChanged。</summary>
        private static void SetCellValue(CopyItem ci, string tag, string value)
        {
            // An unknown tag is ignored, leaving the row unchanged.
            switch (tag)
            {
                case "SourL1":           ci.SourL1 = value; break;
                case "SourL2":           ci.SourL2 = value; break;
                case "SourL3":           ci.SourL3 = value; break;
                case "SourPageNo":      ci.SourPageNo = value; break;
                case "ChangeSourSheetNo":ci.ChangeSourSheetNo = value; break; 
                case "SourProjectName":  ci.SourProjectName = value; break;
            }
        }

        // ---------- 拦截：编辑模式下的导航/退出键（在 DataGrid 自身处理之前生效） ----------
        // PreviewKeyDown 在隧道阶段先到 Grd，能在 DataGrid "无参 BeginEdit" 吃掉按键之前抢到它；
        // 杜绝 Enter/方向键退出编辑后，DataGrid 又手动 BeginEdit，导致现已跳到的新格进入编辑、
        // 使输入打到上一格的反直觉行为（用户所报的两点误差形式）。
        private void Grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System with the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var mods = Keyboard.Modifiers;
            // True when no modifier other than Shift or Control is down, so C, Shift+C and Ctrl+C
            // all reach the copy branch.
            bool noMod = (mods & ~(ModifierKeys.Shift | ModifierKeys.Control)) == ModifierKeys.None;
            // True only while the current text cell's editor is open: the key then comes from its
            // TextBox.
            bool editing = Grd.CurrentCell.IsValid && Grd.CurrentCell.Column is DataGridBoundColumn
                           && e.OriginalSource is TextBox;

            if (editing)
            {
                // 编辑期间键盘全交给 TextBox 文本输入，不串网格导航
                switch (key)
                {
                    case Key.Enter:
                    case Key.Down:
                    case Key.Up:
                        e.Handled = true; break;            // 编辑中这几个键不应触发导航
                    case Key.Escape:
                        Grd.CancelEdit(DataGridEditingUnit.Cell);
                        Grd.Focus();                          // 修正 Esc 后焦点停在该格、双击失效
                        e.Handled = true; break;              // 不退到行/网格层
                    case Key.Delete:
                    case Key.Back:
                        // 删除操作键，留给 TextBox 删文本（TextBox 先处理，不会删行）
                        break;
                }
                // Every other key, such as letters, Tab, Left and Right, goes on to the TextBox
                // and the DataGrid's default handling.
                return;
            }

            // ---- 非编辑模式 → 直接剪贴板相关快捷键 ----
            if (noMod)
            {
                switch (key)
                {
                    case Key.C: CopyCurrentCell(); e.Handled = true; break;  
                }
            }
        }

        // ---------- 拦截：直接字母键按下即编辑（含隔格/隔行） ----------
        // 兜底 DataGrid 默认行为在选中后忽略文本的差异；PreviewTextInput 在隧道阶段 Grd 已是祖先，
        // 可先于任何子元素（含 Esc 后刚聚焦的 TextBox）拿到输入
        private void Grd_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var cell = Grd.CurrentCell;
            // When a text column has the current cell, this returns, and the typed character is
            // left to the DataGrid and TextBox.
            if (cell.Column is DataGridBoundColumn) return;        // 已在编辑 → 让 TextBox 自行输入
            if (!cell.IsValid || string.IsNullOrEmpty(e.Text)) return;
            if (!char.IsLetterOrDigit(e.Text, 0)) return;          // 只对字母数字起编辑，避免误伤导航键

            Grd.BeginEdit();
            if (Grd.CurrentCell.Column is DataGridBoundColumn)
            {
                if (Grd.CurrentCell.Column.GetCellContent(cell.Item) is TextBox tb)
                {
                    // 直接往 TextBox 插入首字符——绕开都 handled 时 XAML 绑定更新丢失的问题
                    int caret = Math.Min(tb.CaretIndex, tb.Text.Length);
                    tb.Text = tb.Text.Insert(caret, e.Text);
                    tb.CaretIndex = caret + e.Text.Length;     // 光标置于输入末尾便于继续打
                    // 若绑定此时又被丢了，主动同步回 source
                    tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    tb.Focus();
                    tb.SelectAll();                            // 全选，便于后续接着新一串 F2 批输入
                    e.Handled = true;
                }
            }
        }   
        /// <summary>把当前这一格的内容（文本）写入剪贴板
        /// 不包含换行符</summary>
        private void CopyCurrentCell()
        {
            var cell = Grd.CurrentCell;
            if (!cell.IsValid) return;
            if (!(Grd.CurrentCell.Item is CopyItem item)) return;
            if (!(cell.Column is DataGridBoundColumn)) return;   // 需要是可写的 BoundColumn

            var tag = TagOf(cell.Column);
            if (!IsWritableTag(tag)) return;
            var value = GetCellValue(item, tag) ?? "";
            var sb = new System.Text.StringBuilder();
            // Pasted with PasteToSelection, the value goes into the current cell alone.
            sb.Append(value);

            Clipboard.SetText(sb.ToString());
            StaticData.ProjectMainWindow.Write("已复制到剪贴板");
            // PasteFromClipboard writes into this remembered column of whichever row is current,
            // not into the current column.
            _copiedTag = tag;
            _copiedValue = value;
        }
        /// <summary>当前网格可写列，按显示顺序</summary>
        private List<DataGridColumn> WritableColumnsInDisplayOrder()
            => Grd.Columns.Where(c => IsWritableTag(TagOf(c))).OrderBy(c => c.DisplayIndex).ToList();
        // 剪贴板：选区按行以 \n 分隔、按列以 \t 分隔写入系统剪贴板
        private void CopySelectionToClipboard()
        {
            var cells = Grd.SelectedCells;
            if (cells == null || cells.Count == 0) return;

            var tags = new List<string>();   // 显示顺序下的可写列
            // Columns are deduplicated and kept in on-screen order; hidden ones and the batch
            // column are dropped.
            foreach (var col in cells.Select(x => x.Column).OrderBy(x => x.DisplayIndex))
            {
                if (col.Visibility != Visibility.Visible) continue;
                var tag = TagOf(col);
                if (!IsWritableTag(tag)) continue; // 跳过不可写列
                if (!tags.Contains(tag))  
                    tags.Add(tag);
            }
            if (tags.Count == 0) return;

            // Every chosen column is written for every chosen row, so a ragged selection is
            // squared off. Example: SourL1 selected in row 0 and SourL3 in row 2 gives two lines,
            // each holding both values.
            var rows = cells.Select(x => x.Item as CopyItem)   // 选区内的行，按集合顺序
                            .Where(x => x != null)
                            .Distinct()
                            .OrderBy(x => ItemsSource.IndexOf(x))
                            .ToList();
            if (rows.Count == 0) return;

            var sb = new System.Text.StringBuilder();
            for (int r = 0; r < rows.Count; r++)
            {
                if (r > 0) sb.Append("\n");
                for (int c = 0; c < tags.Count; c++)
                {
                    if (c > 0) sb.Append("\t");
                    sb.Append(GetCellValue(rows[r], tags[c]));
                }
            }
            Clipboard.SetText(sb.ToString());
            StaticData.ProjectMainWindow.Write("已复制到剪贴板");
        }

        // ---------- 粘贴：把最近复制的单格内容写入当前格 ----------
        private void PasteFromClipboard()
        {
            if (string.IsNullOrEmpty(_copiedTag) || _copiedValue == null) return;
            var cell = Grd.CurrentCell;
            if (!cell.IsValid) return;   
            if (!(Grd.CurrentCell.Column is DataGridBoundColumn)) return;
            if (!(Grd.CurrentCell.Item is CopyItem item)) return;
            SetCellValue(item, _copiedTag, _copiedValue);   // setter 自动 OnPropertyChanged
            Grd.Items.Refresh();
            StaticData.ProjectMainWindow.Write("已从剪贴板更新");
        }
        /// <summary>
        /// 粘贴：系统剪贴板解析 \n 为行、\t 为列
        /// 单格可直接填充；多行多列则按复制选区的行列序列顺叠于粘贴位置的起止列
        /// </summary>
        private void PasteToSelection()
        {
            var cell = Grd.CurrentCell;
            if (!cell.IsValid || !(cell.Item is CopyItem row)) return;
           
            var text =  Clipboard.GetText();
            if (string.IsNullOrEmpty(text)) return;

            // Trimming the trailing break keeps text that ends in a newline from producing an
            // extra empty row; both CRLF and LF split lines.
            var lines = text.TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var cols = WritableColumnsInDisplayOrder();
            int startRow = ItemsSource.IndexOf(row);
            // The start column is an index among writable columns only. Starting on the batch
            // column gives -1 and pastes nothing.
            int startColDisp = cols.IndexOf(cell.Column);
            if (startColDisp < 0) return;

            for (int r = 0; r < lines.Length; r++)
            {
                int idx = startRow + r;
                // Rows past the end of the collection are dropped; paste never adds rows.
                if (idx >= ItemsSource.Count) break;
                CopyItem targetRow = ItemsSource[idx];

                var parts = lines[r].Split(new[] { "\t" }, StringSplitOptions.None);
                for (int c = 0; c < parts.Length; c++)
                {
                    int ci = startColDisp + c;
                    // Extra tab-separated parts beyond the last writable column are dropped.
                    // Example: two lines of two parts pasted at SourL2 of row 5 fill SourL2 and
                    // SourL3 of rows 5 and 6.
                    if (ci >= cols.Count) break;
                    string tag = TagOf(cols[ci]);
                    if (!IsWritableTag(tag)) continue;
                    SetCellValue(targetRow, tag, parts[c]);
                }
            }
            Grd.Items.Refresh();
            StaticData.ProjectMainWindow.Write("已从剪贴板更新");
        }

        /// <summary>填充：同列上方连续非空值（找这一列的第一个填充值）向下顺叠</summary>
        private void FillDown()
        {
            var cells =  Grd.SelectedCells;
            if (cells == null || cells.Count == 0) return;

            // 按所选列分组（列同时用于找参照值与写回）
            var byCol = cells.Where(c => IsWritableTag(TagOf(c.Column)))
                             .GroupBy(c => c.Column);
            foreach (var grp in byCol)
            {
                var tag  = TagOf(grp.Key);
                var rows = grp.Select(x => x.Item as CopyItem)
                              .Where(x => x != null)
                              .Distinct()
                              .OrderBy(r => ItemsSource.IndexOf(r))
                              .ToList();
                if (rows.Count == 0) continue;

                // 参照值：所选块内第一个非空同列值；找不到则取所选块首行值
                CopyItem srcRow = rows[0]; 
                foreach (var src in rows)
                {
                    if (!string.IsNullOrEmpty(GetCellValue(src, tag) ?? ""))
                    {
                        srcRow = src;       // 首个非空同列单元格
                        break;
                    }
                }
                var value = GetCellValue(srcRow, tag) ?? "";

                // The value also goes to selected rows above the source. Example: rows 2, 3 and 4
                // holding "", "B", "" all become "B".
                foreach (var r in rows)
                    SetCellValue(r, tag, value);
            }
            Grd.Items.Refresh();
            StaticData.ProjectMainWindow.Write("已批量顺序填充");
        }

        // ---------- 右键：拦截子菜单 → 直接拷贝 / 粘贴 / 填充 ----------
        private void Menu_Copy(object sender, RoutedEventArgs e)
            => CopySelectionToClipboard();
        private void Menu_Paste(object sender, RoutedEventArgs e)
            => PasteToSelection();
        private void Menu_FillDown(object sender, RoutedEventArgs e)
            => FillDown();


        // ---------- F3 批量编号：起始值 + 步长，覆盖当前选区可写列 ----------
        public void ApplyNumbering(string startText, string stepText)
        {
            var cells = Grd.SelectedCells;
            // With no selection, the current row's writable cells are added to the grid's
            // selection, so they stay selected after numbering.
            if (cells == null || cells.Count == 0)
            {
                // 无选区就按当前行所有可写列来，后续以最后一列为准
                foreach (var c in WritableColumnsInDisplayOrder())
                    Grd.SelectedCells.Add(new DataGridCellInfo(Grd.CurrentCell.Item, c));
                cells = Grd.SelectedCells;
            }

            var rowsByColumn = new Dictionary<DataGridColumn, SortedSet<CopyItem>>();
            foreach (var c in cells)
            {
                if (!IsWritableTag(TagOf(c.Column))) continue;
                // Ordering by collection index numbers rows top to bottom whatever order they were
                // selected in, and the same row selected twice is kept only once.
                if (!rowsByColumn.ContainsKey(c.Column)) rowsByColumn[c.Column] = new SortedSet<CopyItem>(
                    Comparer<CopyItem>.Create(
                        (a,b) => ItemsSource.IndexOf(a).CompareTo(ItemsSource.IndexOf(b))));
                rowsByColumn[c.Column].Add(c.Item as CopyItem);
            }

            foreach (var kv in rowsByColumn)
            {
                // Bad start or step text makes the method return before it writes anything, since
                // the first column fails the same parse.
                if (!int.TryParse(startText, out int next) || !int.TryParse(stepText, out int step)) return;
                var tag = TagOf(kv.Key);
                // Each column restarts from the start value. Example: start "10", step "5" over
                // rows 3, 4 and 7 gives "10", "15", "20".
                foreach (var r in kv.Value) { SetCellValue(r, tag, next.ToString()); next += step; }
            }
            // Refresh redraws the cells from the values written straight into the items.
            Grd.Items.Refresh();
        }
        #endregion
    }
}
