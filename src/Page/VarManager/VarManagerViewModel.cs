/*
 * Backs the variable manager window. It loads the project's global variables into rows and groups
 * each variable's references by structure key. From those keys it builds a left-hand tree, placed
 * after a fixed "all" entry and an unused entry. A name-sorted collection view over the rows
 * applies the selected node and the search text, and changing either re-runs the filter. Add,
 * delete and clear-unused activate a variable group and then run an AQP command. They then call
 * RefreshAll, BuildTree and RefreshView in that order, because the tree and the filter read the
 * maps that RefreshAll fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Eplan.EplApi.DataModel;
using eplan = Eplan.EplApi.Data.CommonContextMenu;
using dorsaRio.Model;
using Form.Model;
using Stylet;
using StyletIoC;

namespace Form.Page.VarManager
{
    /// <summary>
    /// 变量管理器（EPLAN 风格的 DataGrid）:
    /// 结构树筛选 + 搜索 + 引用预览 + 保存
    /// </summary>
    public class VarManagerViewModel : Screen
    {
        /// <summary>
        /// Supplies Structure, the source of all reference data, and NavigateTo for the preview; it
        /// is also handed to every row.
        /// </summary>
        private readonly MainMenu.MainMenuViewModel _mainMenu;
        /// <summary>
        /// Backing list of VariablesView; RefreshAll clears and refills it, so row objects are
        /// replaced on every reload.
        /// </summary>
        private readonly BindableCollection<VarRow> _rows;
        /// <summary>
        /// Variable name to its reference details, from GroupByRef; the KeyUnused entry lists
        /// unreferenced variables. Null whenever Structure is null.
        /// </summary>
        private Dictionary<string, List<VarStructureGrouper.VarRefDetail>> _refsByVar;
        /// <summary>
        /// Variable name to the structure keys it appears under, derived from _refsByVar; BuildTree
        /// and CountSubtree read it.
        /// </summary>
        private Dictionary<string, HashSet<string>> _structsByVar;
        /// <summary>
        /// Re-read from the project container on each RefreshAll; SaveVars and ClearUnused look
        /// variables up in it by name.
        /// </summary>
        private FormProject _boundProject;

        public VarManagerViewModel(MainMenu.MainMenuViewModel mainMenu)
        {
            _mainMenu = mainMenu;
            _rows = new BindableCollection<VarRow>();
            StructureTree = new BindableCollection<StructNode>();

            // ---- 本地拷贝变量组表 ----
            RefreshAll();

            // ---- 结构树：“全部”在最前，无引用的 var 归入“未定义”组
            // The two fixed entries are added first because BuildTree takes index 0 and index 1 of
            // the tree as the nodes it keeps across rebuilds.
            var unusedNode = new StructNode { Label = "未定义", Key = StructNode.KeyUnused, Level = 1 };

            var allNode = new StructNode { Label = "全部", Key = StructNode.KeyAll, Level = 0 };
            StructureTree.Add(allNode);

            // "未定义"紧跟在"全部"之后
            StructureTree.Add(unusedNode);

            // Needs _structsByVar, so it has to run after RefreshAll.
            BuildTree();

            // VariablesView is still null here, so the setter's RefreshView only updates the
            // counts; the final RefreshView below applies the filter.
            SelectedNode = allNode;

            // ---- DataGrid 视图 & 过滤 ----
            VariablesView = CollectionViewSource.GetDefaultView(_rows);
            // FilterRow runs for every row on each Refresh.
            VariablesView.Filter = FilterRow;
            VariablesView.SortDescriptions.Add(new SortDescription(nameof(VarRow.Name), ListSortDirection.Ascending));

            RefreshView();
        }

        // ============================================================
        // 绑定属性
        // ============================================================

        /// <summary>结构树（左栏）</summary>
        public BindableCollection<StructNode> StructureTree { get; }

        private StructNode _selectedNode;
        public StructNode SelectedNode
        {
            get => _selectedNode;
            set
            {
                // SetAndNotify returns false when the value is unchanged, so selecting the same
                // node again does not refilter.
                if (SetAndNotify(ref _selectedNode, value))
                    RefreshView();
            }
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                // The box is bound with UpdateSourceTrigger=PropertyChanged, so the filter re-runs
                // on every keystroke.
                if (SetAndNotify(ref _searchText, value))
                    RefreshView();
            }
        }

        /// <summary>
        /// Set by RefreshView from _rows.Count, so it shows the total number of variables and
        /// ignores the filter.
        /// </summary>
        public string CountText { get; private set; }
        public ICollectionView VariablesView { get; private set; }

        /// <summary>
        /// Two-way bound to the grid selection; EditVar also sets it.
        /// </summary>
        public VarRow SelectedRow { get; set; }

        /// <summary>未定义变量数量（供“清理未定义”判断是否可点击）</summary>
        public int UnusedCount { get; private set; }

        /// <summary>是否存在可清理的未定义变量</summary>
        public bool CanClearUnused => UnusedCount > 0;

        // ============================================================
        // 增/删/预览
        // ============================================================
        public void AddVar()
        {
            // 新建：添加模式的对话框，确定的变量加到工程变量表末尾
            var dlg = new AddVariable.AddVariableView(null, gv =>
            {
                var vars = _boundProject?.GlobalVariables;
                if (vars == null) return true;
                gv.Id = Guid.NewGuid().ToString("N");
                gv.Value = gv.DefaultValue;
                gv.AddedOrder = vars.Count == 0 ? 0 : vars.Max(v => v.AddedOrder) + 1;
                vars.Add(gv);
                _boundProject.IsProjectDirty = true;
                return true;
            }) { Owner = View as Window };
            if (dlg.ShowDialog() != true) return;
            // 在当前选中节点的末尾层级下新建变量
            bool hasSel = eplan.NFun.CommonContextMenuExtension.HasSelectedObjects();
            // When objects are selected in the CAD context, the selected group is used; otherwise
            // the default group is used. The group is then activated so that the add command that
            // follows targets it.
            MasterDataConfig.DataB.AQV varGroup = hasSel ? MasterDataConfig.DataB.ReadSelectVarGroup() : eplan.NFun.GetDefaultVarGroup();
            varGroup.IsCurrent = true;
            MasterDataConfig.DataB.AQP.ActivateVarGroupCommand(varGroup);
            MasterDataConfig.DataB.AQP.AddGroupOrVariableCommand(isVar: true);
            // The added variable only appears after a full reload of the rows, the maps and the
            // tree.
            RefreshAll();
            BuildTree();
            RefreshView();
            RefreshCmd();

        }

        public void EditVar(VarRow row)
        {
            // The row buttons pass the row itself through CommandParameter.
            if (row == null) return;
            SelectedRow = row;
            // Passes the row's AQV as the single object to OpenObjects.
            EplanApi.bbm.PageFile.File2.OpenObjects(null, new List<Eplan.EplApi.DataModel.IDataObject> { row.Gv.AQV }, null);
        }

        public void DeleteVar(VarRow row)
        {
            if (row == null) return;
            MasterDataConfig.DataB.AQV varGroup = row.Gv.AQV;
            // The remove command takes no target, so the activation just before it decides what is
            // removed.
            MasterDataConfig.DataB.AQP.ActivateVarGroupCommand(varGroup);
            MasterDataConfig.DataB.AQP.RemoveVariableOrOrGroupCommand(isVar: true);
            _boundProject.GlobalVariables.Remove(row.Gv);
            _boundProject.IsProjectDirty = true;
            RefreshAll();
            BuildTree();
            RefreshView();
            RefreshCmd();
        }

        public void PreviewRefs(VarRow row)
        {
            if (row == null) return;

            // The preview is kept as a singleton in the project container. Any previous one is
            // unregistered, so the new instance carrying this row's data replaces it.
            var container = ProjectContainer.Current;

            // 已有预览先注销，再新建并在主界面导航过去
            var existing = container.Get<VarRefPreviewViewModel>();
            if (existing != null)
            {
                container.Unregister<VarRefPreviewViewModel>();
            }
            // If _refsByVar is null or has no entry for the name, an empty list is passed and the
            // preview shows its empty text.
            existing = new VarRefPreviewViewModel(
                row.Name,
                _refsByVar != null && _refsByVar.TryGetValue(row.Name, out var refs) ? refs : new List<VarStructureGrouper.VarRefDetail>());
            container.RegisterSingleton(existing);
            _mainMenu.NavigateTo(existing);
            return;

        }

        // ============================================================
        // 保存
        // ============================================================
        public void RefreshCmd()
        {
            // Reloads the rows, the maps and UnusedCount, then the tree and the filtered view.
            RefreshAll();
            BuildTree();
            RefreshView();
        }

        public void SaveVars()
        {
            // Nothing is bound until RefreshAll has found a project.
            if (_boundProject == null) return;

            try
            {
                foreach (var row in _rows)
                {
                    // Writes each row's value into the first project variable with the same name;
                    // rows with no match are skipped.
                    var gv = _boundProject.GlobalVariables.FirstOrDefault(g => g.Name == row.Name);
                    if (gv != null)
                        gv.Value = row.Value;
                }

                // The current Structure is passed as oldStructure, with auto-save sync and a toast
                // enabled.
                ProjectExtensions.SaveVars(
                    project: _boundProject,
                    oldStructure: _mainMenu.FormProject,
                    autoSaveSync: true,
                    toast: true);
                _boundProject.IsProjectDirty = false;
            }
            catch (System.Exception ex)
            {
                // Any failure ends in this message box; nothing is rethrown and callers cannot
                // tell that the save failed.
                System.Windows.MessageBox.Show("保存失败：" + ex.Message, "变量管理器", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>清理未定义（无引用）的变量</summary>
        public void ClearUnused()
        {
            // 找出所有未被引用的变量
            List<string> toRemove;
            // Returns when there is no unused entry or it is empty.
            if (!_refsByVar.TryGetValue(StructNode.KeyUnused, out var unused) || unused == null || unused.Count == 0)
                return;
            // Each detail's Variables gives a name. Distinct keeps several details that share a
            // name from removing the same variable twice.
            toRemove = unused.Select(x => x.VarName).Distinct().ToList();

            foreach (var name in toRemove)
            {
                var gv = _boundProject?.GlobalVariables.FirstOrDefault(g => g.Name == name);
                // Names missing from the bound project, or with no AQV, are skipped.
                if (gv?.AQV == null) continue;
                MasterDataConfig.DataB.AQP.ActivateVarGroupCommand(gv.AQV);
                MasterDataConfig.DataB.AQP.RemoveVariableOrOrGroupCommand(isVar: true);
                _boundProject.GlobalVariables.Remove(gv);
                _boundProject.IsProjectDirty = true;
            }

            RefreshAll();
            BuildTree();
            RefreshView();
        }

        // ============================================================
        // Screen 生命周期
        // ============================================================
        public void OnActivated()
        {
            // Reloads only the rows and the maps.
            RefreshAll();
        }

        public void Close()
        {
            var container = ProjectContainer.Current;

            // 检查是否有未保存的修改
            bool dirty = false;
            try
            {
                // An exception while reading the flag is swallowed and the project is treated as
                // clean.
                dirty = container?.Get<FormProject>()?.IsProjectDirty ?? false;
            }
            catch { }

            if (!dirty)
            {
                // 没有修改直接关闭
                ActivateWindow();
                this.RequestClose(null);
                return;
            }

            // 有修改，询问用户
            if (MessageBox.Show("是否保存修改后关闭？", "变量管理器", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // SaveVars reports its own errors, and the window closes afterwards either way.
                SaveVars();
            }
            else
            {
                // 不保存，重置脏状态后关闭
                try
                {
                    // Clearing the flag stops the project from being reported as modified after
                    // the changes are discarded.
                    var project = container?.Get<FormProject>();
                    if (project != null)
                        project.IsProjectDirty = false;
                }
                catch { }
            }
            // Shows the window, puts it on top and activates it before requesting the close.
            ActivateWindow();
            this.RequestClose(null);
        }
        public void OnNodeSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selection that is not a StructNode becomes null, which FilterRow treats like
            // "all".
            SelectedNode = e.NewValue as StructNode;
        }

        public void ActivateWindow()
        {
            MainWindow.Page_VarManager?.Window.Show();
            // Each step is guarded separately because Page_VarManager may be null.
            if (MainWindow.Page_VarManager != null) MainWindow.Page_VarManager.Window.Topmost = true;
            MainWindow.Page_VarManager?.Window.Activate();
        }

        #region 内部实现

        /// <summary>统一刷新变量组表</summary>
        private void RefreshAll()
        {
            // Cleared first, so on return the rows reflect only the current project.
            _rows.Clear();

            var structure = _mainMenu.FormProject;
            var grouper = new VarStructureGrouper();

            if (structure != null)
            {
                // The maps are built only when Structure is available.
                _refsByVar = grouper.GroupByRef(structure);
                _structsByVar = VarStructureGrouper.BuildVarStructMap(_refsByVar);
            }
            else
            {
                _refsByVar = null;
                _structsByVar = null;
            }

            _boundProject = ProjectContainer.Current?.Get<FormProject>();
            // With no Structure an empty group is used, so the grid is empty even when a project
            // is bound.
            var group = structure == null ? new GlobalVariableGroup() : (_boundProject != null ? new GlobalVariableGroup { Variables = _boundProject.GlobalVariables } : new GlobalVariableGroup());

            foreach (var gv in group.Variables.OrderBy(g => g.Name))
            {
                // 每个变量带上 EPLAN 端按名称对应的变量对象，编辑/删除命令才有目标
                if (gv.AQV?.Name != gv.Name) gv.AQV = new MasterDataConfig.DataB.AQV { Name = gv.Name };
                _rows.Add(new VarRow(_mainMenu, gv));
            }

            // Counts the reference details in the unused entry, not distinct names; CanClearUnused
            // follows this value.
            UnusedCount = _refsByVar != null && _refsByVar.ContainsKey(StructNode.KeyUnused) ? _refsByVar[StructNode.KeyUnused].Count : 0;
        }

        private void RefreshView()
        {
            VariablesView?.Refresh();
            CountText = $"共 {_rows.Count} 个变量";
            // CountText, UnusedCount and CanClearUnused have plain setters, so their bindings are
            // notified here.
            NotifyOfPropertyChange(nameof(CountText));
            NotifyOfPropertyChange(nameof(UnusedCount));
            NotifyOfPropertyChange(nameof(CanClearUnused));
        }

        private bool FilterRow(object o)
        {
            // Only VarRow items can pass.
            if (!(o is VarRow row)) return false;

            // 结构树节点过滤
            var node = SelectedNode;
            // A null node or the "all" node skips structure filtering.
            if (node != null && node.Key != StructNode.KeyAll)
            {
                bool show = false;
                // The unused node is recognised by its key or by its label text.
                bool isUnusedNode = node.Key == StructNode.KeyUnused || string.Equals(node.Label, "未使用", System.StringComparison.Ordinal);
                if (isUnusedNode)
                {
                    // 无引用的变量对应不到任何树节点，对应"未使用"虚拟节点
                    show = !(_refsByVar != null && _refsByVar.TryGetValue(row.Name, out var refs) && refs.Count > 0);
                }
                else if (_refsByVar != null && _refsByVar.TryGetValue(row.Name, out var refs))
                {
                    // 变量曾出现在树上（有引用）则按正常规则判定
                    show = refs.Any(r => StructMatch(VarStructureGrouper.StructKey(r.Sheet), node.Key, node.Level));
                }

                if (!show) return false;
            }

            // 搜索
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Case-insensitive substring search in the name or the description; a null
                // description counts as empty.
                bool matchName = row.Name.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0;
                bool matchDesc = (row.Description ?? "").IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0;
                if (!matchName && !matchDesc) return false;
            }

            return true;
        }

        private static bool StructMatch(string structKey, string nodeKey, int level)
        {
            // An empty key on either side never matches.
            if (string.IsNullOrEmpty(structKey) || string.IsNullOrEmpty(nodeKey)) return false;
            if (structKey == nodeKey) return true;
            // nodeKey 按层级前缀匹配，不能靠整字符串 startsWith（会把 "1/11/..." 误判为 "1/1" 的子）
            string[] structParts = structKey.Split('/');
            string[] nodeParts = nodeKey.Split('/');
            // Compares whole segments. For example, "1/1/A" against "1/1" matches, while "1/11/A"
            // fails at segment 1 because "11" differs from "1".
            if (structParts.Length < nodeParts.Length) return false;   // 结构层级比节点浅，不可能匹配
            for (int i = 0; i < nodeParts.Length; i++)
                if (structParts[i] != nodeParts[i]) return false;       // 任意一级不等就不匹配
            return true;                                  // 逐级相等 → nodeKey 是 structKey 的前缀
        }

        /// <summary>从所有变量的引用里收集结构树，并合并为多级 StructNode</summary>
        private void BuildTree()
        {
            // StructNode 的根需要保留，因此在 Clear 之前取下"全部"和"未使用"节点
            var allNode = StructureTree.Count > 0 ? StructureTree[0] : new StructNode { Label = "全部", Key = StructNode.KeyAll, Level = 0 };
            // The constructor put the unused node at index 1, so that same object is reused on
            // every rebuild.
            var unusedNodeObj = StructureTree.Count > 1 ? StructureTree[1] : new StructNode { Label = "未使用", Key = StructNode.KeyUnused, Level = 1 };

            // From here on the tree holds only the "all" node until structure nodes are added.
            StructureTree.Clear();
            StructureTree.Add(allNode);

            // Without structure data the tree ends with just the "all" and unused nodes.
            if (_structsByVar == null || _structsByVar.Count == 0)
            {
                StructureTree.Add(unusedNodeObj);
                return;
            }

            // 收集所有独立结构键，然后按层级前缀合并成树
            var allKeys = _structsByVar.Values.SelectMany(x => x).Where(k => !string.IsNullOrEmpty(k)).Distinct().OrderBy(k => k);

            // 逐级构建子树：第 i 级的父节点 = 前 i 级拼出来的 key
            for (int i = 0; i < 20; i++)
            {
                // 这一级的所有唯一段（连同其父 key）
                var segs = allKeys.Where(k => !string.IsNullOrEmpty(Seg(k, i)))
                                  .Select(k => new { Parent = string.Join("/", k.Split('/').Take(i)), Name = Seg(k, i) })
                                  .Distinct().ToList();
                if (segs.Count == 0) break;

                foreach (var seg in segs)
                {
                    // 这一级的完整 key = 父 key + "/" + seg
                    var parentKey = seg.Parent;
                    // Rebuilds the full path, for example "A/B".
                    var key = !string.IsNullOrEmpty(parentKey) ? $"{parentKey}/{seg.Name}" : seg.Name;

                    // 如果该 key 在这一级已存在则跳过
                    if (StructureTree.Any(n => n.Key == key)) continue;

                    var lvl = i + 1;
                    // Label starts as the full path and is shortened after the loop.
                    var node = new StructNode { Label = key, Key = key, Level = lvl };

                    // At level 0 the parent key is empty, and the node is appended to the root
                    // list, so top nodes follow "all" in key order.
                    var parent = FindNode(parentKey);  // 第 0 级的 parentKey 为空，直接挂到根列表
                    if (parent != null)
                        parent.Children.Add(node);
                    else
                        StructureTree.Add(node);
                }

                // 跳过已没有更深层级的情况
                bool hasDeeper = allKeys.Any(k => SegOrEmpty(k, i + 1) is string s && !string.IsNullOrEmpty(s));
                // Stops once no key has a segment at the next depth.
                if (!hasDeeper) break;
            }

            // 统计每个节点下变量数量
            foreach (var node in StructureTree)
            {
                if (node.Key == StructNode.KeyAll) continue;
                // Top-level labels become the last segment plus a count; for example, "A" with 3
                // variables under it becomes "A（3）". The unused node is added afterwards, so its
                // label is left as it is.
                node.Label = $"{node.Label.Split('/').Last()}（{CountSubtree(node)}）";
            }

            // "未使用"节点放在"全部"之后（如果列表里至少有2个节点），否则放回末尾
            if (StructureTree.Count >= 2)
            {
                // Both branches leave the unused node at index 1, because the "all" node is always
                // at index 0.
                StructureTree.Insert(1, unusedNodeObj);
            }
            else
            {
                StructureTree.Add(unusedNodeObj);
            }
        }

        /// <summary>取结构 key 的第 i 段</summary>
        private static string Seg(string key, int i)
        {
            // Returns an empty string for an empty key or an index past the last segment.
            if (string.IsNullOrEmpty(key)) return "";
            var parts = key.Split('/');
            return i < parts.Length ? parts[i] : "";
        }

        private static string SegOrEmpty(string key, int i)
        {
            // Same logic as Seg.
            if (string.IsNullOrEmpty(key)) return "";
            var parts = key.Split('/');
            return i < parts.Length ? parts[i] : "";
        }

        /// <summary>统计当前节点及其子孙下的变量数量</summary>
        private int CountSubtree(StructNode node)
        {
            // Without the map, every node counts 0.
            if (node == null || _structsByVar == null) return 0;
            var key = node.Key;

            // 每行变量去重（不管有几处引用，只算一次）
            int count = 0;
            // Each row counts once, however many of its keys match.
            foreach (var row in _rows)
            {
                // Rows whose name equals the unused key or label are never counted.
                if (row.Name == StructNode.KeyUnused || string.Equals(row.Name, "未使用", System.StringComparison.Ordinal)) continue;
                var lvl = node.Level;
                if (_structsByVar.TryGetValue(row.Name, out var keys) && keys.Any(structKey => StructMatch(structKey, key, lvl)))
                    count++;
            }

            return count;
        }

        /// <summary>在树中按 key 查找节点</summary>
        private StructNode FindNode(string key)
        {
            // Depth-first search in tree order; the first node with that key wins.
            foreach (var n in StructureTree) if (FindNodeIn(n, key) is StructNode found) return found;
            return null;
        }
        private static StructNode FindNodeIn(StructNode n, string key)
        {
            if (n.Key == key) return n;
            foreach (var child in n.Children)
                if (FindNodeIn(child, key) is StructNode found) return found;
            return null;
        }
        #endregion
    }
}
