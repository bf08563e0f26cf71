/*
 * The variable refresh of the main view model: the variable references found in the open
 * project's macros are classified against the variable table, the macro value library and the
 * names confirmed earlier, settled by the user in ReconcileVariablesView (same-variable candidates
 * in SelectMergeVarView), and saved to the library and the project file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Form.Model;
using Form.Page.ReconcileVariables;
using Form.Page.SelectMergeVar;

namespace Form.Page.MainMenu
{
    public partial class MainMenuViewModel
    {
        /// <summary>刷新变量：把宏中引用的变量与变量表、宏值库及已确认名称协调，结果写入宏值库与工程文件。</summary>
        public void RefreshVariables()
        {
            FormProject project = FormProject;
            if (project == null) return;
            // DetectMacroRootPath gives the macro root. A blank root means there is no library, so
            // lib stays an empty MacroValueLibrary, Classify sees no library names and nothing is
            // merged at the end.
            string root = DetectMacroRootPath(project);
            bool hasLib = !string.IsNullOrWhiteSpace(root);
            MacroValueLibrary lib = new MacroValueLibrary();
            if (hasLib)
            {
                lib = MacroValueStore.Load(root, out bool readFailed);
                // A failed read stops the refresh before any dialog, so the project and the
                // library file are left untouched in this round.
                if (readFailed)
                {
                    handyMessageDialog($"宏值库文件读取失败：'{MacroValueStore.PathOf(root)}'，本轮刷新中止。");
                    return;
                }
            }
            // Projects can carry a null list here. It is created so the confirmed set below can be
            // built from it and Apply can add the newly settled names.
            project.ReconciledMacroVars ??= new List<string>();
            var refs = VarStructureGrouper.CollectAllRefs(project);
            // Matching ignores case, so a name confirmed earlier as "Speed" also covers a later
            // reference written "SPEED".
            var confirmed = new HashSet<string>(project.ReconciledMacroVars, StringComparer.OrdinalIgnoreCase);
            // Every set passed to Classify ignores case. Table variables with a null name and
            // library entries that are null or nameless are dropped before the sets are built.
            var classified = ReconcileLogic.Classify(refs.Select(r => r.VarName),
                new HashSet<string>(project.GlobalVariables.Select(v => v.Name).Where(n => n != null), StringComparer.OrdinalIgnoreCase),
                new HashSet<string>((lib.GlobalVariables ?? new List<GlobalVariableDef>()).Where(d => d?.Name != null).Select(d => d.Name),
                    StringComparer.OrdinalIgnoreCase),
                confirmed);
            // BuildItems leaves out confirmed names, so an empty list means there was nothing to
            // classify or every classified name was already confirmed.
            List<ReconcileItem> items = ReconcilePlan.BuildItems(classified, refs, confirmed, lib.GlobalVariables);
            if (items.Count == 0)
            {
                handyMessageDialog("没有需要协调的变量引用。");
                return;
            }
            var view = new ReconcileVariablesView(items);
            // Cancel or closing the window (false or null) returns before Apply, so nothing in the
            // project changes.
            if (view.ShowDialog() != true) return;
            // Apply adds to project.GlobalVariables and ReconciledMacroVars in place. For each
            // "same" row it calls PickSameVariable to choose among the table variables of that
            // name.
            List<GlobalVariableDef> defs = ReconcilePlan.Apply(items, view.DiffDescPrefix, project, PickSameVariable);
            // The returned definitions go into the library only when a macro root was found.
            if (hasLib) MacroValueStore.Merge(root, null, defs);
            // A failed save only reports it. The variables and confirmed names added above stay in
            // memory.
            if (!PersistFormProject()) handyMessageDialog("工程文件保存失败。");
        }

        /// <summary>同一变量：唯一候选直接采用，多个候选在 SelectMergeVarView 中选择；取消时为 null。</summary>
        private static GlobalVariable PickSameVariable(ReconcileItem item, List<GlobalVariable> candidates)
        {
            // With no candidate, FirstOrDefault gives null, and Apply skips the row. A single
            // candidate is taken without showing a dialog.
            if (candidates.Count <= 1) return candidates.FirstOrDefault();
            // Entries are listed as "Name  Description" in the order of candidates, so
            // SelectedIndex maps straight back into the list.
            var dlg = new SelectMergeVarView(candidates.Select(v => $"{v.Name}  {v.Description}").ToList())
            {
                Owner = Application.Current?.MainWindow
            };
            // Cancel gives null, which makes Apply skip the row.
            return dlg.ShowDialog() == true ? candidates[dlg.SelectedIndex] : null;
        }
    }
}
