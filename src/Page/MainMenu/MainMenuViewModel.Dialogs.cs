/*
 * The main window's starts for the dialogs nothing else opens: add a sheet, the page-sequence
 * preview, structure copy, contact pair identifiers of a macro, structure nodes and the cover
 * number, and the PLC model choice. Each result goes into the open project or the PLC file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using dorsaRio.Model;
using Form.Model;
using Form.Page.AddInterrupt;
using Form.Page.AddNode;
using Form.Page.AddSheet;
using Form.Page.Copy;
using Form.Page.PageSeqPreview;
using Form.Page.SelectCode;
using Form.Page.SelectPLC;
using Form.Page.ShowPar;
using Form.Services;
using Newtonsoft.Json;
using Stylet;

namespace Form.Page.MainMenu
{
    public partial class MainMenuViewModel
    {
        /// <summary>新增图纸：a fresh sheet with the dialog's name, number and paths joins the project, saved.</summary>
        public void AddSheet()
        {
            if (FormProject == null) return;
            Sheet sheet = new Sheet().New(TemplateRoot, ConfigFile, FormProject);
            new AddSheetView(sheet.SheetName, sheet.PageCount, (name, no, gnfp, gcdh, wzdh) =>
            {
                sheet.SheetName = name;
                // The dialog proposes the next free number; page numbers are whole numbers, so only such a number replaces it.
                if (int.TryParse(no, out _)) sheet.SheetNo = no;
                sheet.Gnfp = gnfp;
                sheet.Gcdh = gcdh;
                sheet.Wzdh = wzdh;
                FormProject.Sheets.AddSorted(sheet);
                ProjectModel.AddChild(sheet);
                SaveProject();
            }) { Owner = Application.Current?.MainWindow, TxtNo = { Text = sheet.SheetNo } }.ShowDialog();
        }

        /// <summary>页序预览：the checked sheets are to be generated, the others keep their sequence; a confirmed plan is written to the checked sheets.</summary>
        public void PreviewPageSeq()
        {
            if (FormProject == null) return;
            List<Sheet> chosen = CheckedSheets();
            List<PageSeqPreviewRow> rows = PageSequenceCalculator.Preview(
                FormProject.Sheets.SelectMany(s => PageSequenceCalculator.FromSheets(new[] { s }, chosen.Contains(s))));
            if (new PageSeqPreviewView(rows) { Owner = Application.Current?.MainWindow }.ShowDialog() != true) return;
            PageSequenceCalculator.Apply(rows, FormProject.Sheets);
            SaveProject();
        }

        /// <summary>复制结构：the checked sheets as structure rows; on confirm each row's sheet is copied into the project with the numbered levels.</summary>
        public void CopyStructure()
        {
            if (FormProject == null) return;
            StructureData.StructureExcel = FormProject;
            var items = new BindableCollection<CopyItem>(CheckedSheets().Select(s => new CopyItem
            {
                Sheet = s, SourProjectName = FormProject.Name, SourL1 = s.L1 ?? "", SourL2 = s.L2 ?? "", SourL3 = s.L3 ?? "",
                SourPageNo = s.Sheet1from, SourPageName = s.SheetName, HasOptions = true
            }));
            if (items.Count == 0) { handyMessageDialog("请先勾选要复制的图纸"); return; }
            new CopyView(items, copied =>
            {
                foreach (CopyItem item in copied)
                {
                    Sheet sheet = JsonConvert.DeserializeObject<Sheet>(JsonConvert.SerializeObject(item.Sheet));
                    Sheet fresh = new Sheet().New(TemplateRoot, ConfigFile, FormProject);
                    (sheet.No, sheet.SheetNo, sheet.PageSeq, sheet.Sheet1from) = (fresh.No, fresh.SheetNo, fresh.PageSeq, item.SourPageNo);
                    (sheet.L1, sheet.L2, sheet.L3) = (item.DstL1 ?? item.SourL1, item.DstL2 ?? item.SourL2, item.DstL3 ?? item.SourL3);
                    FormProject.Sheets.AddSorted(sheet);
                    ProjectModel.AddChild(sheet);
                }
                SaveProject();
            }) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }

        /// <summary>触头标识：the dialog's values go into the selected macro through SelectedInterrupt.</summary>
        public void AddInterrupt()
        {
            if (SelectedMacro() == null) { handyMessageDialog("当前图纸没有宏"); return; }
            new AddInterruptView(ConfigFile, SelectedInterrupt) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }

        /// <summary>显示参数：the selected macro's contact pair identifiers.</summary>
        public void ShowPar()
        {
            MacroModel macro = SelectedMacro();
            if (macro == null) { handyMessageDialog("当前图纸没有宏"); return; }
            new ShowParView(macro) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }

        /// <summary>新增节点：a structure node under the node picked first (top level when the pick is cancelled).</summary>
        public void AddNode()
        {
            if (FormProject == null) return;
            ProjectStructure parent = null;
            if (FormProject.ProjectStructure.Count > 0)
            {
                bool picked = false;
                var pick = new SelectCodeView("选择上级节点（取消为顶层）", no => picked = true) { Owner = Application.Current?.MainWindow };
                pick.TreCode.ItemsSource = FormProject.ProjectStructure;
                pick.ShowDialog();
                if (picked) parent = pick.TreCode.SelectedItem as ProjectStructure;
            }
            new AddNodeView((no, name) =>
            {
                var node = new ProjectStructure { No = no, Name = name, Level = parent == null ? 0 : parent.Level + 1, Items = new BindableCollection<ProjectStructure>() };
                (parent == null ? FormProject.ProjectStructure : parent.Items ??= new BindableCollection<ProjectStructure>()).Add(node);
                PersistFormProject();
            }) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }

        /// <summary>封面结构：the picked top-level structure node's number becomes the project's cover number.</summary>
        public void SelectCoverNo()
        {
            if (FormProject == null) return;
            var dlg = new SelectCodeView("选择封面结构", no =>
            {
                FormProject.TotalCoverNo = no;
                PersistFormProject();
            }) { Owner = Application.Current?.MainWindow };
            dlg.TreCode.ItemsSource = FormProject.ProjectStructure.Select(x => new ProjectStructure { No = x.No, Name = x.Name }).ToList();
            dlg.ShowDialog();
        }

        /// <summary>PLC型号：a PLC file's catalogue; the picked model is marked in that file, which preselects it next time.</summary>
        public void SelectPLC()
        {
            string path = OpenChoose(".xml");
            if (path == null) return;
            PLCData data = LoadPLCData(path);
            if (data == null) return;
            new SelectPLCView(data, mode => PLCFileService.SaveSelection(path, mode)) { Owner = Application.Current?.MainWindow }.ShowDialog();
        }

        /// <summary>The sheets checked in the project tree.</summary>
        private List<Sheet> CheckedSheets() =>
            ProjectModel.GetCheckedItems().Select(x => x.Sheet).Where(s => s != null).Distinct().ToList();

        /// <summary>The chosen macro of the node selected in the current sheet, else the sheet's first macro; null when it has none.</summary>
        private MacroModel SelectedMacro()
        {
            List<NodeModel> nodes = (CurSheet?.Controls ?? new BindableCollection<GroupModel>())
                .SelectMany(g => g.Nodes ?? new BindableCollection<NodeModel>()).Where(n => n.Macros?.Count > 0).ToList();
            NodeModel node = nodes.FirstOrDefault(n => n.IsSelected) ?? nodes.FirstOrDefault();
            return node?.Macros.ElementAtOrDefault(node.MacroType?.SelectValue ?? 0) ?? node?.Macros[0];
        }
    }
}
