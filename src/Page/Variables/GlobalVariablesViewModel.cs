/*
 * The variables page behind the main window's variable list: move up/down, copy/paste, edit in
 * AddVariableView, delete one or many, save (the project with its parameter file, and the macro
 * value library), and push a variable's value into the controls bound to it. It works on the
 * variables of the open project (GlobalVariableHelper.CurrentFormProject); Current is the shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using dorsaRio.Model;
using Form.Model;
using Form.Page.AddVariable;
using Newtonsoft.Json;
using Stylet;
using Form.Page.VarManager;

namespace Form.Page.Variables
{
    public class GlobalVariablesViewModel : Screen
    {
        public static GlobalVariablesViewModel Current { get; } = new GlobalVariablesViewModel();

        /// <summary>
        /// Holds a clone made at copy time, so edits to the source variable after copying do not
        /// change what gets pasted.
        /// </summary>
        private GlobalVariable _copied;

        /// <summary>
        /// This is null when no project is open. Every user checks for that before touching the
        /// list.
        /// </summary>
        private static BindableCollection<GlobalVariable> Vars => GlobalVariableHelper.CurrentFormProject?.GlobalVariables;

        /// <summary>打开变量管理器；已打开时刷新并置前。</summary>
        public void OpenVarManager()
        {
            // Only one manager window is kept. If one is already open, it is refreshed and brought
            // to the front instead of opening a second window.
            if (MainWindow.Page_VarManager?.Window.DataContext is VarManagerViewModel open)
            {
                open.RefreshCmd();
                open.ActivateWindow();
                return;
            }
            var vm = new VarManagerViewModel(App.MainViewModel);
            var view = new VarManagerView { DataContext = vm };
            vm.View = view;
            MainWindow.Page_VarManager = new MainWindow.PageWindow { Window = view };
            // Clearing the slot on close lets the next call build a fresh window.
            view.Closed += (s, e) => MainWindow.Page_VarManager = null;
            view.Show();
        }

        /// <summary>保存变量：按变量定义保存工程（写参数文件），并把定义并入宏库根目录下的值库。</summary>
        public void SaveVariables()
        {
            var project = GlobalVariableHelper.CurrentFormProject;
            if (project == null) return;
            try
            {
                var defs = project.GlobalVariables.Select(Form.Page.ReconcileVariables.ReconcilePlan.ToDef).ToList();
                // If the project save fails, the method returns before the library merge and
                // before the dirty flag is cleared.
                if (!App.MainViewModel.SaveProjectOrRollback(null, "保存变量", false, defs)) return;
                string root = Form.Page.MainMenu.MainMenuViewModel.DetectMacroRootPath(project);
                if (!string.IsNullOrWhiteSpace(root))
                    MacroValueStore.Merge(root, null, defs);
                // The flag is cleared only after the save and the merge both succeed. An exception
                // leaves it set.
                project.IsProjectDirty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存失败：" + ex.Message, "全局变量", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void MoveGlobalVariableUp(GlobalVariable gv) => Move(gv, -1);

        public void MoveGlobalVariableDown(GlobalVariable gv) => Move(gv, 1);

        /// <summary>按 AddedOrder 与相邻变量交换位置；已在首/末位时不动。</summary>
        private static void Move(GlobalVariable gv, int step)
        {
            var vars = Vars;
            if (vars == null || gv == null) return;
            // Order comes from AddedOrder, not from the positions in the collection.
            var ordered = vars.OrderBy(v => v.AddedOrder).ToList();
            int i = ordered.IndexOf(gv), j = i + step;
            // i is -1 when gv is not in the table. j falls outside the list when gv is already
            // first (moving up) or last (moving down).
            if (i < 0 || j < 0 || j >= ordered.Count) return;
            (ordered[i], ordered[j]) = (ordered[j], ordered[i]);
            // Renumbering from 0 closes gaps and duplicates. For example, orders 0, 5, 7 with the
            // 5 moved up become 1, 0, 2 after the swap.
            for (int k = 0; k < ordered.Count; k++) ordered[k].AddedOrder = k;
            // After the swap, ordered[i] is the neighbour. gv takes that neighbour's current place
            // in the collection, so the list shown follows the new order.
            vars.Move(vars.IndexOf(gv), vars.IndexOf(ordered[i]));
        }

        public void CopyGlobalVariable(GlobalVariable gv)
        {
            if (gv != null) _copied = Clone(gv);
        }

        /// <summary>把复制的变量作为独立新变量加到末尾，重名时追加 _1、_2…</summary>
        public void PasteGlobalVariable()
        {
            var vars = Vars;
            if (vars == null || _copied == null) return;
            // Each paste clones again, so pasting twice gives two separate variables.
            var gv = Clone(_copied);
            // The paste gets its own Id and is never a base variable, even when copied from one.
            gv.Id = Guid.NewGuid().ToString("N");
            gv.IsBase = false;
            string name = gv.Name;
            // The suffix is always built on the original name. If "Speed" and "Speed_1" both
            // exist, the paste becomes "Speed_2", not "Speed_1_1".
            for (int n = 1; vars.Any(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                name = $"{gv.Name}_{n}";
            gv.Name = name;
            // Max plus one puts the paste last in AddedOrder, whatever the other numbers are.
            gv.AddedOrder = vars.Count == 0 ? 0 : vars.Max(v => v.AddedOrder) + 1;
            vars.Add(gv);
        }

        /// <summary>
        /// 在 AddVariableView 中编辑。基础变量不可改名，也不可改成保留符号；改名时绑定旧名的控件随之改绑。
        /// </summary>
        public void EditGlobalVariable(GlobalVariable gv)
        {
            if (gv == null) return;
            var dlg = new AddVariableView(gv, edited =>
            {
                // The comparison is ordinal, so a change of letter case alone counts as a rename.
                bool renamed = !string.Equals(edited.Name, gv.Name, StringComparison.Ordinal);
                if (renamed && gv.IsBase)
                {
                    MessageBox.Show("基础变量不可重命名", "全局变量");
                    return false;
                }
                if (renamed && GlobalVariable.IsReservedName(edited.Name))
                {
                    MessageBox.Show("名称为保留符号（设备代号或 X/Y/P），不可使用", "全局变量");
                    return false;
                }
                // Controls are rebound before gv.Name changes, because BoundControls matches them
                // by the old name.
                if (renamed)
                    foreach (var sc in BoundControls(gv.Name)) sc.BoundGlobalVar = edited.Name;
                gv.Name = edited.Name;
                gv.Description = edited.Description;
                gv.Type = edited.Type;
                gv.DefaultValue = edited.DefaultValue;
                // The value is reset to the edited default, so controls bound to the variable show
                // that default afterwards.
                gv.Value = edited.DefaultValue;
                SyncControlsBoundTo(gv);
                return true;
            });
            dlg.Owner = Application.Current?.MainWindow;
            dlg.ShowDialog();
        }

        public void DeleteGlobalVariable(GlobalVariable gv)
        {
            if (gv == null) return;
            DeleteGlobalVariablesBulk(new[] { gv });
        }

        /// <summary>确认后删除所给变量，返回删掉的个数；取消时为 0。</summary>
        public int DeleteGlobalVariablesBulk(IReadOnlyList<GlobalVariable> gvs)
        {
            var vars = Vars;
            if (vars == null || gvs == null || gvs.Count == 0) return 0;
            string what = gvs.Count == 1 ? $"变量 {gvs[0].Name}" : $"选中的 {gvs.Count} 个变量";
            if (MessageBox.Show($"确定删除{what}？", "全局变量", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return 0;
            // Only variables actually removed from the table are counted. Ones not in it add
            // nothing.
            return gvs.Count(gv => vars.Remove(gv));
        }

        /// <summary>把变量的值写进绑定它的控件：下拉框同时选中同名选项。</summary>
        public void SyncControlsBoundTo(GlobalVariable gv)
        {
            if (gv == null) return;
            foreach (var sc in BoundControls(gv.Name))
            {
                sc.TextValue = gv.Value;
                // The option is matched by exact Name equal to the value. With no match, or no
                // items, SelectValue is left as it was.
                int index = sc.Items?.Select(it => it.Name).ToList().IndexOf(gv.Value) ?? -1;
                if (index >= 0) sc.SelectValue = index;
            }
        }

        /// <summary>当前工程各图纸中绑定到 name（忽略大小写与首尾空白）的控件。</summary>
        private static IEnumerable<SaveControl> BoundControls(string name)
        {
            // With no project open, the sequence is empty and no control is returned.
            var sheets = GlobalVariableHelper.CurrentFormProject?.Sheets ?? Enumerable.Empty<Sheet>();
            // FlattenGroups also reaches controls nested inside groups. ToList takes a snapshot,
            // so callers can change BoundGlobalVar while they loop.
            return sheets.SelectMany(s => Sheet.FlattenGroups(s.Controls))
                .OfType<SaveControl>()
                .Where(sc => string.Equals(sc.BoundGlobalVar?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// The copy is a Json.NET round trip, so only the members Json.NET serializes carry over to
        /// the clone.
        /// </summary>
        private static GlobalVariable Clone(GlobalVariable gv) =>
            JsonConvert.DeserializeObject<GlobalVariable>(JsonConvert.SerializeObject(gv));
    }
}
