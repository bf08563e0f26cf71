/*
 * The part of the main view model that hosts pages and files: the page host and side menu, the
 * project tree, the device variable tables, file choice, project checks on load, sheet numbering
 * and the helpers the variable commands use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using dorsaRio.Model;
using Form.Config;
using Form.Model;
using Form.Page.AddVariable;
using Form.Page.Project;
using Form.Page.SideMenu;
using Form.Page.Variables;
using Form.Page.VarManager;
using Stylet;
using Microsoft.Win32;

namespace Form.Page.MainMenu
{
    public partial class MainMenuViewModel
    {
        /// <summary>The page shown in the main window.</summary>
        public PageHost UserControl { get; set; }

        /// <summary>The project tree: sheets and the modulars placed on them.</summary>
        public ProjectModel ProjectModel { get; } = new ProjectModel();

        public SideMenuViewModel SideMenu { get; } = new SideMenuViewModel();

        // 设备变量表（页签）与复制的区间、点号配置
        public BindableCollection<VarTabItem> VarTabItems { get; set; } = new BindableCollection<VarTabItem>();
        public int SelectedIndex { get; set; }
        public VarTabItem SelectedVarTabItem { get; set; }
        public BindableCollection<CopyItem> CopyItems { get; set; }
        public BindableCollection<VarRange> VarCopyItems { get; } = new BindableCollection<VarRange>();
        public string VarCopyName { get; set; }

        /// <summary>The form controls (SaveControl entries) in the current sheet's control groups, for the variables page.</summary>
        public List<SaveControl> CurSheetControls => Sheet.FlattenGroups(CurSheet?.Controls).OfType<SaveControl>().ToList();

        /// <summary>A named part of the main window and the view model behind it.</summary>
        public class PagePart
        {
            public SideMenuViewModel Model { get; set; }
        }

        public PagePart Get(string name) => name == nameof(SideMenu) ? new PagePart { Model = SideMenu } : null;

        // PropertyChanged.Fody calls these when the property of the same name changes.
        private void OnSViewChanged() => UserControl = SView == null ? null : new PageHost { View = SView, Parent = this };

        private void OnFormProjectChanged()
        {
            ProjectModel.Load(FormProject);
            CurrentChtPath = Form.Services.ChartPaths.ForProject(FormProject, ConfigFile?.ChtRootPath);
            GlobalVariableHelper.CurrentFormProject = FormProject;
            RebuildVarGridView();
            VarTabItems = XmlHelper.loadVarTabItems(FormProject);
        }

        /// <summary>Shows a page view in the main window, with this view model, or the project page's own (made anew for another project), behind it.</summary>
        public void Bind(object page)
        {
            if (UserControl == null || !(page is FrameworkElement view)) return;
            if (view is ProjectView)
            {
                if (!(UserControl.SView is ProjectViewModel shown) || shown.FormProject != FormProject)
                    UserControl.SView = new ProjectViewModel(this, ProjectModel.CopyModels) { FormProject = FormProject };
                view.DataContext = UserControl.SView;
            }
            else
            {
                view.DataContext = this;
            }
            UserControl.Show(view);
        }

        /// <summary>Imports component rows from an Excel workbook into the sheets.</summary>
        public void ImportExcel()
        {
            if (FormProject == null) return;
            LoadExcel();
        }

        public void NavigateTo(VarRefPreviewViewModel preview) => preview?.Preview();

        public void ShowSnakebarError(string message) => Message.PushAsync(message);

        /// <summary>Asks for a file of the given extension; null when cancelled.</summary>
        public string OpenChoose(string ext)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new OpenFileDialog { Filter = $"*{ext}|*{ext}" };
                return dlg.ShowDialog() == true ? dlg.FileName : null;
            });
        }

        /// <summary>
        /// Reports the missing templates, chart folder and macro files of a loaded project, then
        /// runs followUp; false when nothing is missing, so the caller goes on as usual.
        /// </summary>
        private bool InterceptMissingProjectForLoad(FormProject project, Action followUp)
        {
            List<string> errors = ValidateProjectPaths(project);
            if (errors.Count == 0) return false;
            HandyControl.Controls.MessageBox.Show("工程中以下路径不存在：\r\n" + string.Join("\r\n", errors.Take(30)),
                "工程检查", MessageBoxButton.OK, MessageBoxImage.Warning);
            followUp?.Invoke();
            return true;
        }

        /// <summary>Selects the first sheet when none is current, so the commands have a page to act on.</summary>
        private void PreSelectFirstPageForCommands()
        {
            if (CurSheet == null && FormProject?.Sheets?.Count > 0) CurSheet = FormProject.Sheets[0];
            Form.Page.CommandTab.CommandTabControl.RefreshEnabledByPage();
        }

        /// <summary>Numbers the sheets 1, 2, 3 … in list order.</summary>
        private void RecalcSheetNos()
        {
            int no = 1;
            foreach (Sheet sheet in FormProject?.Sheets ?? Enumerable.Empty<Sheet>()) sheet.SheetNo = (no++).ToString();
        }

        /// <summary>Writes the project to its file; false when there is no file or the write fails.</summary>
        private bool PersistFormProject()
        {
            if (string.IsNullOrWhiteSpace(FormProject?.Path)) return false;
            try
            {
                FormProject.Save(FormProject.Path);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error("[Project] Save failed", ex);
                return false;
            }
        }

        /// <summary>Forgets the remembered install and starts the program again at the version choice.</summary>
        private void SwitchEplanVersion()
        {
            EplBinding.SavePreference(EplBinding.BoundVersion, false);
            SView?.RestartToVersionSelect();
        }

        /// <summary>The side-menu index of the project's page type among the configured ones; -1 when absent.</summary>
        private static int ResolvePageTypeFromProject(string projectPageType, ConfigFile config)
        {
            var types = (config?.CabinetSheets ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).ToList();
            return types.IndexOf(projectPageType?.Trim());
        }

        /// <summary>Takes the chart root from the root chart file once that file exists.</summary>
        private void BackfillChtRootPath(string rootChtPath)
        {
            if (FormProject == null || !File.Exists(rootChtPath)) return;
            FormProject.ChtRootPath = Path.GetDirectoryName(Path.GetDirectoryName(rootChtPath));
        }

        /// <summary>Writes each variable name of a formula as the project spells it.</summary>
        private string CanonicalizeFormula(string formula)
        {
            var map = FormProject?.VarCanonicalMap;
            if (string.IsNullOrEmpty(formula) || map == null || map.Count == 0) return formula;
            return dorsaRio.Util.VariableStore.Identifier.Replace(formula,
                m => !IsWhitelistedToken(m.Value) && map.TryGetValue(m.Value, out string name) ? name : m.Value);
        }

        /// <summary>The references to one variable in the open project.</summary>
        private List<VarStructureGrouper.VarRefDetail> CollectVariableRefs(string varName)
        {
            if (FormProject == null) return new List<VarStructureGrouper.VarRefDetail>();
            return VarStructureGrouper.CollectAllRefs(FormProject)
                .Where(r => string.Equals(r.VarName, varName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>The project whose variables the grid lists; an empty one while none is open.</summary>
        private FormProject EnsureSheetVariables()
        {
            FormProject project = FormProject ?? new FormProject();
            project.GlobalVariables ??= new BindableCollection<GlobalVariable>();
            return project;
        }

        /// <summary>The leading part of a control name before its first digit, or the whole name.</summary>
        private static string ExtractLeadingVarNamePrefix(string ctlName)
        {
            string prefix = Regex.Match(ctlName ?? "", @"^\D+").Value.Trim();
            return prefix.Length > 0 ? prefix : ctlName;
        }

        /// <summary>Shows the bound variable's description as the control's name in the tree.</summary>
        private void FillDescriptionFromBinding(SaveControl sc)
        {
            GlobalVariable gv = FormProject?.GlobalVariables.FirstOrDefault(
                x => string.Equals(x.Name, sc.BoundGlobalVar, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(gv?.Description)) sc.GroupName = gv.Description;
        }

        private static void handyMessageDialog(string message) =>
            HandyControl.Controls.MessageBox.Show(message, "提示");

        /// <summary>Lets the user confirm a new variable; a confirmed one joins the project.</summary>
        private bool handyShowDialog(GlobalVariable gv, string value = null)
        {
            if (value != null) gv.DefaultValue = value;
            var dlg = new AddVariableView(gv, edited =>
            {
                gv.Name = edited.Name;
                gv.Description = edited.Description;
                gv.Type = edited.Type;
                gv.DefaultValue = edited.DefaultValue;
                gv.Value = edited.DefaultValue;
                var vars = FormProject?.GlobalVariables;
                if (vars == null) return true;
                gv.AddedOrder = vars.Count == 0 ? 0 : vars.Max(v => v.AddedOrder) + 1;
                vars.Add(gv);
                return true;
            })
            {
                Owner = Application.Current?.MainWindow
            };
            return dlg.ShowDialog() == true;
        }
    }
}
