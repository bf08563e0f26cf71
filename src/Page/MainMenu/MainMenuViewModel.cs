/*
 * Drives the main window of the cabinet designer. It switches side-menu pages, opens, creates,
 * renames and saves drawing projects, imports component rows from a workbook into sheets, and
 * passes global-variable commands on to the variables page view model. Most flows share the
 * FormProject, ProjectFilePath, CurSheet, ConfigFile and TemplateRoot properties. Opening or
 * creating a project sets FormProject and ProjectFilePath; Load then picks CurSheet and fills the
 * sequence, width and zone input texts; the page named by Tab is created and passed to Bind.
 * Saving goes through SaveProject, which writes an optional parameter file, syncs the chart (cht)
 * file from a snapshot of the sheets, and then writes the project and the config file.
 */
using OfficeOpenXml;
using dorsaRio.Model;
using Eplan.EplApi.DataModel;
using Form.EPLAN;
using Form.Page.Project;
using Form.Page.Variables;
using Form.Page.VarManager;
using Form.Page.Copy;
using Form.Page.LoadingProjectDialog;
using Form.Dialog;
using Form.Model;
using PelteDor.Form;
using HandyControl.Controls;
using MenuApp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stylet;
using Form.Page.ReconcileVariables;
using Form.Page.PageSeqPreview;
using Form.Services;
using MessageBox = System.Windows.MessageBox;
using TreeViewItem = Form.Model.TreeViewItem;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Form.Page.MainMenu
{
    public partial class MainMenuViewModel : Conductor<Screen>.Collection.OneActive
    {

        #region 全局变量清单
        /// <summary>
        /// Holds the search text for the variable grid. The setter turns null into an empty string,
        /// so VarGridFilter needs only a blank check before using it with IndexOf.
        /// </summary>
        private string _varSearchText = "";
        public string VarSearchText
        {
            get => _varSearchText;
            // Refresh runs VarGridFilter again over every row, so the grid narrows as the user
            // types. The null-conditional call skips the refresh while RebuildVarGridView has not
            // yet created the view.
            set { SetAndNotify(ref _varSearchText, value ?? ""); VarGridView?.Refresh(); }
        }

        #region 变量视图排序
        /// <summary>
        /// Default collection view over the current sheet-variable list. The setter is private, and
        /// RebuildVarGridView assigns it together with its filter and sort.
        /// </summary>
        public ICollectionView VarGridView
        {
            get;
            private set;
        }

        /// <summary>
        /// Binds the grid to the default view of the list that EnsureSheetVariables returns, then
        /// reattaches the filter and one ascending sort on AddedOrder, so rows keep insertion order
        /// whatever their names. WPF shares one default view per source collection, so any other
        /// binding to the same list sees the same filter and sort.
        /// </summary>
        private void RebuildVarGridView()
        {
            VarGridView = CollectionViewSource.GetDefaultView(EnsureSheetVariables().GlobalVariables);
            VarGridView.Filter = VarGridFilter;
            // Clearing first stops repeated rebuilds from stacking duplicate AddedOrder sort keys
            // on the shared default view.
            VarGridView.SortDescriptions.Clear();
            VarGridView.SortDescriptions.Add(new SortDescription("AddedOrder", ListSortDirection.Ascending));
        }

        /// <summary>
        /// A blank search keeps every row, and objects that are not GlobalVariable always pass.
        /// Otherwise a row stays when its Name or its Description contains the search text,
        /// ignoring case. Example: the search 'pump' keeps a variable named 'PumpSpeed' and also
        /// one described as 'main PUMP line'. A null Name or Description simply fails that half of
        /// the test.
        /// </summary>
        private bool VarGridFilter(object o)
        {
            if (string.IsNullOrWhiteSpace(_varSearchText)) return true;
            if (!(o is GlobalVariable v)) return true;
            return (v.Name != null && v.Name.IndexOf(_varSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                || (v.Description != null && v.Description.IndexOf(_varSearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        #endregion
        #endregion

        private bool _renameRefreshing;
        private VarManagerViewModel _varMgr;
        private readonly object _libWriteSync = new object();
        private string _libWRoot;
        private Dictionary<string, MacroValueEntry> _libWMacros;
        private List<GlobalVariableDef> _libWDefs;
        private int _libWriteRunning;
        private GlobalVariable _copiedVarDef;
        private int _autoGenerating;

        public MainMenuViewModel() { }

        public MainMenuView SView { get; set; }

        #region  切换页面组件
        /// <summary>
        /// 当前页面
        /// </summary>
        public string Tab { get; set; } = "创建机柜";

        /// <summary>
        /// 全部展开
        /// </summary>
        public void ExpandAllCurrent()
        {
            AppLog.Info("[ProjectTree] 全部展开");
            SetAllExpandedCurrent(true);
        }

        /// <summary>
        /// 全部折叠
        /// </summary>
        public void CollapseAllCurrent()
        {
            AppLog.Info("[ProjectTree] 全部折叠");
            SetAllExpandedCurrent(false);
        }

        /// <summary>
        /// Applies one expanded state to the project page's copy tree and to the node trees of
        /// every group of every sheet. It returns at once unless a project is open and the hosted
        /// view model is a ProjectViewModel. While it walks the groups, the first checked group of
        /// each sheet, if there is one, has all its child nodes unchecked.
        /// </summary>
        private void SetAllExpandedCurrent(bool expanded)
        {
            if (FormProject == null || UserControl == null) return;
            if (!(UserControl.SView is ProjectViewModel project)) return;

            project.CopyTree.EachNode(n => n.IsExpanded = expanded);
            foreach (Form.Model.Sheet sheet in FormProject.Sheets)
            {
                // The first checked group is looked up once per sheet, before the group loop, and
                // its children are unchecked again on every pass of that loop.
                dorsaRio.Model.GroupModel selectedgroup = sheet.Controls.FirstOrDefault(x => x.IsChecked);
                foreach (var group in sheet.Controls)
                {
                    group.Nodes.EachNode(n => n.IsShow = expanded);
                    if (selectedgroup != null)
                        dorsaRio.Control.MultipleTreeView.SetCheckedForAllChildren(selectedgroup.Nodes, false);
                }
            }
        }
        #endregion

        #region  全局变量设置

        /// <summary>
        /// 主页面UI列表
        /// </summary>
        public Screen ContentItem { get; set; }

        /// <summary>
        /// 图片显示
        /// </summary>
        public Visibility ImgVisibility { get; set; } = Visibility.Visible;

        /// <summary>
        /// 工程文件路径
        /// </summary>
        public string ProjectFilePath { get; set; }

        /// <summary>
        /// 打开的工程文件
        /// </summary>
        public FormProject FormProject { get; set; }

        /// <summary>
        /// 当前表格
        /// </summary>
        public Sheet CurSheet { get; set; }

        /// <summary>
        /// 当前页面序号（屏幕输入框的文字）
        /// </summary>
        public string CurSeqText { get; set; } = "";

        /// <summary>
        /// 当前页面宽度（屏幕输入框的文字）
        /// </summary>
        public string CurWidthText { get; set; } = "100";

        /// <summary>
        /// 当前页面所属柜子（屏幕输入框的文字）
        /// </summary>
        public string CurZoneText { get; set; } = "";

        /// <summary>
        /// 柜子号可选项（供 ComboBox ItemsSource 绑定）
        /// </summary>
        public List<string> ZoneOptions { get; } = ZoneHelper.OptionsList;

        /// <summary>
        /// 配置文件  软件配置选项（设备分配方式、图纸类型等）
        /// </summary>
        public ConfigFile ConfigFile { get; set; }

        /// <summary>
        /// 图纸一二级列表
        /// </summary>
        public BindableCollection<GroupModel> GroupModels { get; set; }

        /// <summary>
        /// 设计模板
        /// </summary>
        public TemplateRootModel TemplateRoot { get; set; }

        /// <summary>
        /// 当前应用中的cht路径
        /// </summary>
        public string CurrentChtPath { get; set; }

        /// <summary>
        /// 工程变量
        /// </summary>
        public static Eplan.EplApi.DataModel.Project Project { get; set; }

        /// <summary>
        /// 端子排存储数据
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TerminalBlockInfo { get; set; }

        /// <summary>
        /// 生成类型
        /// </summary>
        public string pageType { get; set; }

        /// <summary>
        /// 绘图方式
        /// </summary>
        public string DrawingType { get; set; }

        /// <summary>
        /// I/O分配方式
        /// </summary>
        public string IOallocationMethod { get; set; }

        /// <summary>
        /// 图纸类型
        /// </summary>
        public string AttrSource { get; set; }
        #endregion

        #region  方法
        /// <summary>
        /// 切换侧边栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ChangeTab(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tab items carry their target page name in Tag. A blank tag on a TabItem falls
            // through to the Border check; a Border's string Tag is used even when it is blank.
            if (sender is System.Windows.Controls.TabItem tabItem && tabItem.Tag is string itemTab && !string.IsNullOrWhiteSpace(itemTab))
            {
                AppLog.Info($"[Nav] SideMenu -> {itemTab}");
                SwitchTab(itemTab);
                return;
            }
            if (sender is Border border && border.Tag is string tab)
            {
                AppLog.Info($"[Nav] SideMenu -> {tab}");
                SwitchTab(tab);
            }
        }

        /// <summary>
        /// 根据标识符替换页面布局
        /// </summary>
        /// <param name="tab">点击切换的工作簿显示页面</param>
        private async void SwitchTab(string tab)
        {
            // Tab is stored before any early return, so even the close marker and the EPLAN-switch
            // marker become the current tab value.
            Tab = tab;
            // '关闭页面' only records the tab. Back uses it as its first step before it switches to
            // '创建机柜'.
            if (tab == "关闭页面") return;
            // '切换EPLAN' hands off to SwitchEplanVersion and never binds a page.
            if (tab == "切换EPLAN")
            {
                SwitchEplanVersion();
                return;
            }

            // The condition comes down to this: a project path is still remembered, no FormProject
            // is loaded, and the target page needs a project (any page other than '创建机柜' and
            // '加载变量'). In that state the user is asked whether to force a reload before the page
            // is shown.
            if ((!string.IsNullOrWhiteSpace(ProjectFilePath) || FormProject != null) &&
                Tab != "创建机柜" && Tab != "加载变量" &&
                FormProject == null)
            {
                // The loading dialog's callback clears waiting. The pool-thread loop polls every
                // 100 ms for at most 90 rounds, so the wait ends after about 9 seconds, or sooner
                // when the dialog invokes the callback.
                bool waiting = true;
                var loading = new LoadProjectDialog(() => waiting = false);
                loading.Show();
                await Task.Run(() =>
                {
                    for (int i = 0; i < 90 && waiting; i++) Thread.Sleep(100);
                });
                // Answering anything but OK sends the user back to the create page: the side menu
                // model is closed and a CreateView is bound. No project is loaded.
                if (!HandyControl.Controls.MessageBox.Show("工程正在打开, 或已被清理。是否强制重载?", "确认重载",
                                                  System.Windows.MessageBoxButton.OKCancel)
                    .Equals(System.Windows.MessageBoxResult.OK))
                {
                    loading.Close();
                    Tab = "创建机柜";
                    Get(nameof(SideMenu)).Model.Closed();
                    Bind(ReflectionHelper.CreateInstance<CreateView>());
                    return;
                }
                loading.Close();
                waiting = true;
                ProjectFilePath = "";
                // The file chooser runs on a pool thread. A blank result, for example a cancelled
                // dialog, also falls back to the create page.
                string path = await Task.Run(() => OpenChoose(".ckt"));
                if (string.IsNullOrWhiteSpace(path))
                {
                    Tab = "创建机柜";
                    Get(nameof(SideMenu)).Model.Closed();
                    Bind(ReflectionHelper.CreateInstance<CreateView>());
                    return;
                }
                loading = new LoadProjectDialog(() => waiting = false);
                loading.Show();
                // FormProject.Load runs off the UI thread. A null result sends the user back to
                // create a new project, and ProjectFilePath stays empty.
                FormProject = await Task.Run(() => FormProject.Load(path));
                loading.Close();
                if (FormProject == null)
                {
                    HandyControl.Controls.MessageBox.Show("工程文件已丢失\r请重新创建。", "提示", MessageBoxButton.OK);
                    Tab = "创建机柜";
                    Get(nameof(SideMenu)).Model.Closed();
                    Bind(ReflectionHelper.CreateInstance<CreateView>());
                    return;
                }
                // ProjectFilePath is set only after a successful load, so the reload prompt cannot
                // fire again for this path.
                ProjectFilePath = path;
                // 重新加载已有工程时更新最近打开时间
                {
                    // The time stamp and the save each sit in an empty catch, so a locked or
                    // read-only file does not stop the reload. In that case the stamp exists only
                    // in memory.
                    try { FormProject.LastOpenedAt = DateTime.Now; } catch { }
                    try { FormProject.Save(FormProject.Path); } catch { }
                }
                // Load picks the current sheet and fills the input texts before the target page is
                // bound, so the page sees a current sheet.
                Load();
            }
            // Tab also serves as the type name passed to ReflectionHelper.CreateInstance together
            // with the Form.Page namespace, so tab strings must match page names there.
            Bind(ReflectionHelper.CreateInstance(Tab, "Form.Page"));

        }

        /// <summary>
        /// 加载二级菜单
        /// </summary>
        public void Load()
        {
            // Rebuilds the sheet assignment from the checked tree items, then chooses CurSheet. It
            // takes the sheet with the largest numeric PageSeq or, when no PageSeq parses, the
            // sheet with the smallest SheetNo. Example: PageSeq values '3', ' 7' and 'x' give
            // maxSeq 7 and select the second sheet. FormProject must not be null, because Sheets
            // is read without a check.
            GetSheet(ProjectModel.CopyModels, ProjectModel.GetCheckedItems());
            CurSheet = null;
            if (FormProject.Sheets.Any())
            {
                // -1 marks that no PageSeq has parsed yet. Any parsed value of 0 or more replaces
                // it.
                int maxSeq = -1;
                foreach (Form.Model.Sheet s in FormProject.Sheets)
                {
                    int seq;
                    if (int.TryParse((s.PageSeq ?? "").Trim(), out seq) && seq > maxSeq) maxSeq = seq;
                }
                Sheet sheet = null;
                if (maxSeq >= 0)
                {
                    // The same trim and parse are applied again, so the sheet that produced maxSeq
                    // matches. If several sheets share that sequence, the first in list order
                    // wins.
                    sheet = FormProject.Sheets.FirstOrDefault(x => int.TryParse((x.PageSeq ?? "").Trim(), out int seq) && seq == maxSeq);
                }
                else
                {
                    // Fallback when no sequence is numeric: it picks the smallest SheetNo.
                    // Convert.ToInt32 throws on a SheetNo that is not numeric and treats null as
                    // 0.
                    int maxNo = FormProject.Sheets.Min(x => Convert.ToInt32(x.SheetNo));
                    sheet = FormProject.Sheets.FirstOrDefault(x => Convert.ToInt32(x.SheetNo) == maxNo);
                }
                if (sheet != null) CurSheet = sheet;
            }
            CurSeqText = CurSheet?.PageSeq ?? "";
            // The width falls back to the helper's current project and then to '100', the same
            // default the property starts with.
            CurWidthText = (FormProject ?? Form.Page.Variables.GlobalVariableHelper.CurrentFormProject)?.PageWidth ?? "100";
            CurZoneText = CurSheet?.Zone ?? "";
        }

        /// <summary>
        /// 回退至系统关闭工程页面
        /// </summary>
        public void Back()
        {
            // Clears the open project, invalidates the seq slot owner index and resets the tree
            // controls, then switches tabs twice. '关闭页面' returns early inside SwitchTab; '创建机柜'
            // binds the create page, which is exempt from the reload prompt.
            ProjectFilePath = null;
            FormProject = null;
            PelteDor.Form.DrawAuto.Service.SeqSlotOwnerIndex.Invalidate();
            CurSheet = null;
            dorsaRio.Control.MultipleTreeView.SetControls();
            SwitchTab("关闭页面");
            SwitchTab("创建机柜");
        }

        /// <summary>
        /// 加载PLC文件（统一入口由 PLCFileService 提供）
        /// </summary>
        /// <param name="name">工程中的 PLC 文件</param>
        public PLCData LoadPLCData(string name)
        {
            // Resolves the name against the static EPLAN Project. It returns null when no absolute
            // path comes back, so callers must handle a PLC file that cannot be found.
            var resolved = Form.Services.PLCFileService.Resolve(Project, name);
            if (string.IsNullOrWhiteSpace(resolved.AbsolutePath)) return null;
            return Form.Services.PLCFileService.ReadAsPLCData(resolved.AbsolutePath);
        }

        /// <summary>
        /// 侧边菜单栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MenuClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left click on a GridProject does anything. After the checked state is
            // toggled, SetCheckedForAllChildren runs with false over the shared ListGP list.
            if (e.ChangedButton != MouseButton.Left) return;
            if (sender is not GridProject gp) return;
            if (gp.Tag != null && gp.Tag.ToString() == "BatchEdit")
            {
                GetSheet(ProjectModel.CopyModels, ProjectModel.GetCheckedItems());
            }
            gp.IsChecked = !gp.IsChecked;
            GridProject.SetCheckedForAllChildren(ref GridProject.ListGP, false);
        }

        #region  重载

        /// <summary>
        /// 加载Excel表格
        /// </summary>
        private void LoadExcel()
        {
            // Reads the first worksheet of a chosen workbook over its used range. Columns 1 to 4
            // fill ComponentName, PartsName, Desc and FunctionCategory. From the second row on,
            // column 1 must be a letter, digits, a dash and digits, or the import stops with a
            // message. Rows of any component that has a Desc containing 'FMCRLTAG_N' are written
            // by HandleMergedStruct; otherwise all rows go to HandleSingleStruct.
            string path = OpenChoose(".xlsx");
            if (string.IsNullOrWhiteSpace(path)) return;

            List<ImportData> list = new List<ImportData>();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorkbook workbook = package.Workbook;
                if (workbook.Worksheets.Any(x => x.Name != "信息")) return;

                ExcelWorksheet worksheet = workbook.Worksheets.First();
                ExcelAddressBase rangeUsed = worksheet.Dimension;

                #region  数据处理

                // Row and column indexes are offsets from the start of the used range, so data
                // that begins below or to the right of A1 is still read from its first used cell.
                // Row 1 is the header and is not imported.
                for (int i = 2; i <= rangeUsed.Rows; i++)
                {
                    list.Add(new ImportData());
                    for (int j = 1; j <= rangeUsed.Columns; j++)
                    {
                        // Convert.ToString turns an empty cell's null value into an empty string,
                        // so Trim does not throw on blank cells.
                        string value = Convert.ToString(worksheet.Cells[rangeUsed.Start.Row + i - 1, rangeUsed.Start.Column + j - 1].Value).Trim();
                        switch (j)
                        {
                            case 1:
                                // Example: 'A12-3' and 'b7-10' pass; 'A12', '12-3' and 'AB1-2'
                                // stop the import.
                                if (i > 1 && !Regex.IsMatch(value, @"^[A-Za-z](\d+)-\d+$"))
                                {
                                    HandyControl.Controls.MessageBox.Show($"第 {i} 组的Structure Name不规范", "Notice", MessageBoxButton.OK);
                                    // The whole list is discarded before returning, so a single
                                    // bad row means nothing is written.
                                    list.Clear();
                                    return;
                                }
                                else
                                {
                                    list.Last().ComponentName = value;
                                }
                                break;
                            case 2:
                                list.Last().PartsName = value;
                                break;
                            case 3:
                                list.Last().Desc = value;
                                break;
                            case 4:
                                list.Last().FunctionCategory = OpcUaHelper.Info(value);
                                break;
                        }
                    }
                }

                #endregion  数据处理
            }

            #region  跨页处理

            // Groups rows by ComponentName and keeps, for each group, the first row whose Desc
            // contains 'FMCRLTAG_N'. Groups without such a row become null and are dropped.
            // Example: groups 'A1-1' with one tagged row and 'B2-1' with none give a result of one
            // item.
            List<ImportData> result = list.GroupBy(m => m.ComponentName, (key, value) => value.FirstOrDefault(m => m.Desc.Contains("FMCRLTAG_N")))
                                .Where(m => m != null).ToList();
            // connect records the component names already gathered, so each tagged component is
            // collected only once.
            List<string> connect = new List<string>();
            if (result.Any())
            {
                List<List<ImportData>> componentGroups = new List<List<ImportData>>();
                foreach (ImportData item in result)
                {
                    if (connect.Contains(item.ComponentName)) continue;
                    // Collects every row of that component, tagged or not, so the whole component
                    // is written as one unit.
                    componentGroups.Add(list.Where(m => m.ComponentName == item.ComponentName).ToList());
                    connect.Add(item.ComponentName);
                }

                // Returning here means HandleSingleStruct runs only when no tagged component
                // exists. Either way the device tabs are built anew for the imported modulars.
                HandleMergedStruct(componentGroups);
                VarTabItems = Form.Model.XmlHelper.loadVarTabItems(FormProject);
                return;
            }

            #endregion  跨页处理

            #region  数据写入

            // connect is still empty on this path, so the filter keeps every row.
            HandleSingleStruct(list.Where(x => !connect.Contains(x.ComponentName)).ToList());
            VarTabItems = Form.Model.XmlHelper.loadVarTabItems(FormProject);

            #endregion  数据写入
        }

        /// <summary>
        /// 处理单一结构数据
        /// </summary>
        private void HandleSingleStruct(List<ImportData> single)
        {
            // Rows are ranked by a score. A Desc starting with 'PRIMARY' scores 10; component
            // names containing X0, X1, X2, X4, X5, X6, X9 and XY score 9 down to 2; a Desc
            // starting with 'SPARE' scores 1; anything else scores 0. OrderByDescending is stable,
            // so rows with equal scores keep their file order. Example: 'X1-2' scores 8 and comes
            // before 'X9-1', which scores 3.
            List<ImportData> order = single.OrderByDescending(x => x.Desc.IndexOf("PRIMARY") == 0 ? 10 : x.ComponentName.Contains("X0")
                                                                   ? 9 : x.ComponentName.Contains("X1") ? 8 : x.ComponentName.Contains("X2") ? 7
                                                                   : x.ComponentName.Contains("X4") ? 6 : x.ComponentName.Contains("X5") ? 5
                                                                   : x.ComponentName.Contains("X6") ? 4 : x.ComponentName.Contains("X9") ? 3
                                                                   : x.ComponentName.Contains("XY") ? 2 : x.Desc.IndexOf("SPARE") == 0 ? 1 : 0).ToList();
            // The index advances by whole groups at the bottom of the loop. A group is the run of
            // consecutive rows that share the first row's ComponentName, so rows of one component
            // split by other rows in the order form separate groups.
            for (int i = 0; i < order.Count;)
            {
                List<ImportData> group = order.Skip(i).TakeWhile(m => m.ComponentName == order[i].ComponentName).ToList();
                int pageNo = 0;
                {
                    // 按组落到目标图纸；找不到则使用空白页，再找不到才新建
                    Sheet sheet = (!string.IsNullOrWhiteSpace(group.First().Page) && int.TryParse(group.First().Page, out int targetNo))
                        ? (FormProject.Sheets.FirstOrDefault(x => int.TryParse(x.SheetNo, out int s) && s == targetNo)
                           ?? FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                           ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject))
                        : (FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                           ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject));
                    // pageNo becomes the chosen sheet's number. An empty sheet is one with no
                    // columns, vertical lines or modulars. Convert.ToInt32 throws if SheetNo is
                    // not numeric.
                    pageNo = Convert.ToInt32(sheet.SheetNo);

                    // The target sheet is wiped before it is filled, so reusing a numbered sheet
                    // replaces its earlier content rather than adding to it.
                    sheet.Columns.Clear();
                    sheet.VerticalLines.Clear();
                    sheet.Modulars.Clear();
                    sheet.FourPartColors.Clear();
                    sheet.ThreePartColors.Clear();
                    // Index 0 of both name arrays receives the group's component and parts names,
                    // so the arrays must already have at least one slot.
                    sheet.FourPartNames[0] = group[0].ComponentName;
                    sheet.ThreePartNames[0] = group[0].PartsName;
                    sheet.FourPartIsShow = FormProject.IsShowAttributes;
                    sheet.ThreePartIsShow = FormProject.IsShowAttributes;
                    // The installation location is shown only when InstalltionAttributes shifted
                    // right by two is zero, which for non-negative values means below 4. Example:
                    // 3 >> 2 is 0, so it is shown; 5 >> 2 is 1, so it is hidden.
                    sheet.InstallationLocationIsShow = FormProject.InstalltionAttributes >> 2 == 0;
                    sheet.ArrangementCab = FormProject.GroupCabinetArrangement;

                    // Every row of the group becomes a modular on this one sheet.
                    foreach (ImportData row in group) sheet.AddModular(row);
                    sheet.DrawingType = FormProject.DrawingType;
                    // An allocation method of 0 is replaced by 1; any other value is copied from
                    // the project.
                    sheet.AllocationMethod = string.IsNullOrWhiteSpace(FormProject.IOallocationMethod.ToString()) || FormProject.IOallocationMethod == 0 ? 1 : FormProject.IOallocationMethod;
                    // For sheet numbers below 100, the template is the Id of the first tree level
                    // whose name, without its first character, equals the page number. With no
                    // match it stays null. Example: page 7 matches a level named 'P7'.
                    if (pageNo < 100) sheet.TemplateSelected = TemplateRoot.Tree.SelectMany(
                        x => x.Levels.Where(y => y.Name is { Length: > 0 } level && level.Substring(1) == pageNo.ToString()).Select(y => y.Id)).FirstOrDefault();
                    {
                        // Sheets are matched by No. An existing entry is replaced in place;
                        // otherwise the sheet is inserted in sorted position, which is how a sheet
                        // made by Sheet.New enters the project.
                        Sheet existing = FormProject.Sheets.FirstOrDefault(x => x.No == sheet.No);
                        if (existing != null) FormProject.Sheets.Replace(existing, sheet);
                        else FormProject.Sheets.AddSorted(sheet);
                    }
                    ProjectModel.AddChild(sheet);
                    // The chart file is changed only when CurrentChtPath names an existing file.
                    // It is loaded and saved once for every sheet written.
                    if (File.Exists(CurrentChtPath)) Chart.Load(CurrentChtPath).Save(CurrentChtPath, group);
                }

                // Walks the group's rows except the last and puts one row on each sheet. For each
                // row it searches all ordered rows with the same component and End for one whose
                // Page is the previous page number plus one, and uses that page's sheet; otherwise
                // it uses an empty sheet or a new one.
                for (int j = 0; j < group.Count - 1;)
                {
                    ImportData row = group[j];
                    // This copy lets the lambda capture the page number from the start of this
                    // pass, because pageNo is reassigned below.
                    int prevPageNo = pageNo;
                    {
                        // next is null when no row names the following page. The conditional then
                        // takes the empty-sheet or new-sheet branch.
                        ImportData next = order.Where(x => x.ComponentName == row.ComponentName && x.End == row.End)
                                          .Where(x => int.TryParse(x.Page, out int parsedPage) && parsedPage == prevPageNo + 1).FirstOrDefault();
                        Sheet sheet = !string.IsNullOrWhiteSpace(next?.Page) && int.TryParse(next.Page, out int targetNo)
                            ? (FormProject.Sheets.FirstOrDefault(x => int.TryParse(x.SheetNo, out int s) && s == targetNo)
                               ?? FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                               ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject))
                            : (FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                               ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject));
                        // pageNo follows the chosen sheet, so the next row looks one page further
                        // on from here.
                        pageNo = Convert.ToInt32(sheet.SheetNo);

                        sheet.Columns.Clear();
                        sheet.VerticalLines.Clear();
                        sheet.Modulars.Clear();
                        sheet.FourPartColors.Clear();
                        sheet.ThreePartColors.Clear();
                        sheet.FourPartNames[0] = row.ComponentName;
                        sheet.ThreePartNames[0] = row.PartsName;
                        sheet.FourPartIsShow = FormProject.IsShowAttributes;
                        sheet.ThreePartIsShow = FormProject.IsShowAttributes;
                        sheet.InstallationLocationIsShow = FormProject.InstalltionAttributes >> 2 == 0;
                        sheet.ArrangementCab = FormProject.GroupCabinetArrangement;

                        // j advances only here, one row for each sheet, and this ends the inner
                        // loop.
                        sheet.AddModular(group[j++]);
                        sheet.DrawingType = FormProject.DrawingType;
                        sheet.AllocationMethod = string.IsNullOrWhiteSpace(FormProject.IOallocationMethod.ToString()) || FormProject.IOallocationMethod == 0 ? 1 : FormProject.IOallocationMethod;
                        {
                            Sheet existing = FormProject.Sheets.FirstOrDefault(x => x.No == sheet.No);
                            if (existing != null) FormProject.Sheets.Replace(existing, sheet);
                            else FormProject.Sheets.AddSorted(sheet);
                        }
                        if (pageNo < 100) sheet.TemplateSelected = TemplateRoot.Tree.SelectMany(
                            x => x.Levels.Where(y => y.Name is { Length: > 0 } level && level.Substring(1) == pageNo.ToString()).Select(y => y.Id)).FirstOrDefault();
                        ProjectModel.AddChild(sheet);
                        if (File.Exists(CurrentChtPath)) Chart.Load(CurrentChtPath).Save(CurrentChtPath, group);
                    }
                };
                // Skips past the whole group, so the next group starts at the first row with a
                // different component in this run.
                i += group.Count;
                pageNo++;
            }
        }

        /// <summary>
        /// 处理组合结构
        /// </summary>
        private void HandleMergedStruct(List<List<ImportData>> componentGroups)
        {
            // Writes each tagged component onto a single sheet. It chooses the target, clears it
            // and copies the project settings in the same way as the first step of
            // HandleSingleStruct, then adds all the component's rows as modulars and updates the
            // chart file with that list.
            foreach (List<ImportData> group in componentGroups)
            {
                int pageNo = 0;
                {
                    Sheet sheet = (!string.IsNullOrWhiteSpace(group.First().Page) && int.TryParse(group.First().Page, out int targetNo))
                        ? (FormProject.Sheets.FirstOrDefault(x => int.TryParse(x.SheetNo, out int s) && s == targetNo)
                           ?? FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                           ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject))
                        : (FormProject.Sheets.FirstOrDefault(a => a.Columns.Count == 0 && a.VerticalLines.Count == 0 && a.Modulars.Count == 0)
                           ?? new Sheet().New(TemplateRoot, ConfigFile, FormProject));
                    pageNo = Convert.ToInt32(sheet.SheetNo);

                    sheet.Columns.Clear();
                    sheet.VerticalLines.Clear();
                    sheet.Modulars.Clear();
                    sheet.FourPartColors.Clear();
                    sheet.ThreePartColors.Clear();
                    sheet.FourPartNames[0] = group[0].ComponentName;
                    sheet.ThreePartNames[0] = group[0].PartsName;
                    sheet.FourPartIsShow = FormProject.IsShowAttributes;
                    sheet.ThreePartIsShow = FormProject.IsShowAttributes;
                    sheet.InstallationLocationIsShow = FormProject.InstalltionAttributes >> 2 == 0;
                    sheet.ArrangementCab = FormProject.GroupCabinetArrangement;

                    foreach (ImportData row in group) sheet.AddModular(row);
                    sheet.DrawingType = FormProject.DrawingType;
                    sheet.AllocationMethod = string.IsNullOrWhiteSpace(FormProject.IOallocationMethod.ToString()) || FormProject.IOallocationMethod == 0 ? 1 : FormProject.IOallocationMethod;
                    if (pageNo < 100) sheet.TemplateSelected = TemplateRoot.Tree.SelectMany(
                        x => x.Levels.Where(y => y.Name is { Length: > 0 } level && level.Substring(1) == pageNo.ToString()).Select(y => y.Id)).FirstOrDefault();
                    {
                        Sheet existing = FormProject.Sheets.FirstOrDefault(x => x.No == sheet.No);
                        if (existing != null) FormProject.Sheets.Replace(existing, sheet);
                        else FormProject.Sheets.AddSorted(sheet);
                    }
                    ProjectModel.AddChild(sheet);
                    if (File.Exists(CurrentChtPath)) Chart.Load(CurrentChtPath).Save(CurrentChtPath, group);
                }
                pageNo++;
            }
        }

        #endregion 重载

        #region  模块选择Common分配
        /// <summary>
        /// 删除表格
        /// </summary>
        public void DeleteSheet()
        {
            // Deletes the sheets of the checked tree items. The project is
            // persisted first; each sheet is removed through ReorderAfterRemove; its chart rows
            // are dropped and the other chart rows take the new page numbers; tree items are
            // removed, numbers and sequences are rebuilt, and the project is saved. The hosted
            // view model must be a ProjectViewModel.
            if (UserControl == null) return;
            List<TreeViewItem> tvis = (UserControl.SView as ProjectViewModel).CopyTree.GetCheckedItems();
            // An empty selection only shows a message, and nothing is saved or removed.
            if (tvis.Count == 0)
            {
                HandyControl.Controls.MessageBox.Show("模块选择有效的图纸", "提示", System.Windows.MessageBoxButton.OK);
                return;
            }
            AppLog.Info($"[Sheet] Delete nodes={tvis.Count}");

            ProjectViewModel pvm = UserControl.SView as ProjectViewModel;
            // 整批删除前强制落盘，避免删除后的图纸在保存时被旧状态还原
            if (!PersistFormProject()) return;
            List<TreeViewItem> tviRemoveItems = new List<TreeViewItem>();

            string chtPath = CurrentChtPath;
            // chart stays null when no chart file exists, and the null-conditional operators below
            // then skip every chart update.
            Chart chart = File.Exists(chtPath) ? Chart.Load(chtPath) : null;
            // 从后往前删除，前面页的下标保持有效
            var selectedViews = pvm.GridView?.OfType<Sheet>()
                .Where(s => tvis.Any(t => t.Sheet?.No == s.No))
                .Reverse().ToList() ?? new List<Sheet>();
            foreach (Sheet view in selectedViews)
            {
                AppLog.Info($"[Sheet] Delete page={view.SheetNo} token={view.GetPageToken()}");
                // The grid row is mapped to the project's own sheet through its page token before
                // removal.
                Sheet projectSheet = FormProject.GetByToken(view.GetPageToken());

                // 工程与 cht 共用 ReorderAfterRemove 的结果，保证两侧页序一致
                var sheets = FormProject.Sheets.ReorderAfterRemove(projectSheet, ConfigFile);
                {
                    // Both the four-part and the three-part chart rows for the removed sheet's
                    // number are dropped.
                    int sheetNo = projectSheet.No;
                    chart?.FourParts.RemoveAll(x => x.SheetNo == sheetNo);
                    chart?.ThreeParts.RemoveAll(x => x.SheetNo == sheetNo);
                }
                TreeViewItem tvi = tvis.FirstOrDefault(t => t.Sheet?.No == projectSheet.No);
                // For every sheet that ReorderAfterRemove returns, the chart rows found by the
                // sheet's No take its new PageSeq and SheetNo, so the chart keeps the same page
                // order as the project.
                foreach (Sheet item in sheets)
                {
                    var four = chart?.FourParts.FirstOrDefault(m => m.SheetNo == item.No);
                    if (four != null)
                    {
                        four.PageSeq = item.PageSeq;
                        four.PageNo = item.SheetNo;
                    }
                    var three = chart?.ThreeParts.FirstOrDefault(m => m.SheetNo == item.No);
                    if (three != null)
                    {
                        three.PageSeq = item.PageSeq;
                        three.PageNo = item.SheetNo;
                    }
                }
                // A tree item is queued only once, even when several deleted sheets map to it.
                if (tviRemoveItems.Contains(tvi)) continue;
                tviRemoveItems.Add(tvi);
            }

            foreach (var item in tviRemoveItems)
            {
                AppLog.Info($"[Sheet] Remove tree item={item.MenuName} leaf={item.Items.Count(x=>x.IsLastChild)}");
                pvm.CopyTree.Children.Remove(item);
                // When the removed item had more than one leaf, every sibling after the first
                // entry whose name contains the item's ParentMenuName (every sibling when none
                // does) has the leading '保留' children of its first item, if it has one, renamed
                // to that item's name plus their 1-based position. Renaming stops at the first
                // child with another name. Example: children '保留', '保留', 'X' under 'A' become
                // 'A-1', 'A-2', 'X'.
                if(item.Items.Count(x=>x.IsLastChild)>1)
                    for (int i = pvm.CopyTree.Children.IndexOf(pvm.CopyTree.Children.FirstOrDefault(x=>x.MenuName.Contains(item.ParentMenuName)))+1; i < pvm.CopyTree.Children.Count; i++)
                    {
                        var sibling = pvm.CopyTree.Children[i];
                        for (int j = 0; j < sibling.Items.FirstOrDefault()?.Items.Count; j++)
                        {
                            if (sibling.Items[0].Items[j].MenuName == "保留")
                                sibling.Items[0].Items[j].MenuName = $"{sibling.Items[0].MenuName}-{j + 1}";
                            else break;
                        }
                    }
                else if (item.Items.Count(x => x.IsLastChild) <= 1)
                    AppLog.Info("[Sheet] Remove whole tree item.");

                pvm.CopyTree.Children.Remove(item);
            }

            RecalcSheetNos();

            {
                // PageSeq is rewritten as 0, 1, 2 and so on in list order, so the sequences are
                // contiguous after the deletion.
                int seq = 0;
                foreach (var s in FormProject.Sheets) s.PageSeq = (seq++).ToString();
            }
            // The save comes after renumbering, so the project file and the chart file get the new
            // numbering.
            SaveProject();

            PelteDor.Form.DrawAuto.Service.SeqSlotOwnerIndex.Invalidate();
            if (FormProject.Sheets.Any())
            {
                // The last remaining sheet becomes current. If no sheets remain, CurSheet keeps
                // its previous value.
                CurSheet = FormProject.Sheets.Last();
                CurSeqText = CurSheet.PageSeq ?? "";
                CurWidthText = (FormProject ?? Form.Page.Variables.GlobalVariableHelper.CurrentFormProject)?.PageWidth ?? "100";
            }
            HandyControl.Controls.MessageBox.Show("删除成功", "提示", System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// 图纸分配
        /// </summary>
        public void GetSheet(BindableCollection<TreeViewItem> selectedNodes, BindableCollection<TreeViewItem> selectedSheets)
        {
            // Builds a new ProjectViewModel for the hosted control and fills its tree. Every node
            // under the first child whose ParentMenuName contains '图纸' becomes 'Page-n', with n as
            // its 1-based index, unless its name contains '未选中'. For such a node, copy-tree
            // children that belong to a selected sheet are turned into a separate project; with
            // none, right-copy items from the parent's project model are added. The view is then
            // refreshed.
            FormProject result=null;
            // Returns without change when no control is hosted or no node is selected. result
            // stays null unless a conversion happens.
            if (UserControl == null || selectedNodes.Count == 0) return;
            {
                UserControl.SView = new ProjectViewModel(this, selectedNodes) { FormProject = FormProject };
                (UserControl.SView as ProjectViewModel).ProjectTree.Children.Clear();
                // First throws when no child's ParentMenuName contains '图纸', so the first selected
                // node must carry such a child.
                var nodes = selectedNodes[0].Items.First(x => x.ParentMenuName.Contains("图纸")).Items;
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (!nodes[i].MenuName.Contains("未选中"))
                    {
                        // The new page node uses the source node's Items collection itself, so
                        // changes through either node show in both.
                        TreeViewItem tvi = new TreeViewItem()
                        {
                            MenuName = $"Page-{i+1}",
                            ParentMenuName = nodes[i].ParentMenuName,
                            Items = nodes[i].Items 
                        };
                        (UserControl.SView as ProjectViewModel).ProjectTree.Children.Add(tvi);
                    }
                    else
                    {
                        List<TreeViewItem> items = new List<TreeViewItem>();
                          foreach (var item in (UserControl.SView as ProjectViewModel).CopyTree.Children)
                            {
                                if(selectedSheets.FirstOrDefault(x=>x.MenuName==item.ParentMenuName && x.Items.Contains(item)) is not null)items.Add(item);
                            }

                        if (items.Count >= 1)
                        {
                            // Each item is placed using the sheets whose enabled columns hold a
                            // modular whose component name, parts name or description equals the
                            // item's MenuName.
                            items.Sort((l, r) =>
                            {
                                var lSheets = FormProject.GetSheets.Where(c =>
                                    c.Columns.Where(c => c.Enabled).SelectMany(c => c.Modulars).Any(c =>
                                        c.ToModularAttribute().ComponentName == l.MenuName ||
                                        c.ToModularAttribute().PartsName == l.MenuName ||
                                        c.ToModularAttribute().Description == l.MenuName));
                                var rSheets = FormProject.GetSheets.Where(c =>
                                    c.Columns.Where(c => c.Enabled).SelectMany(c => c.Modulars).Any(c =>
                                        c.ToModularAttribute().ComponentName == r.MenuName ||
                                        c.ToModularAttribute().PartsName == r.MenuName ||
                                        c.ToModularAttribute().Description == r.MenuName)).ToList();

                                foreach (var lSheet in lSheets)
                                {
                                    foreach (var rSheet in rSheets)
                                    {
                                        if (int.Parse(lSheet.SheetNo)<int.Parse(rSheet.SheetNo))
                                        {
                                            return -1;
                                        }
                                        return 1;
                                    }
                                }
                                throw new Exception("图纸分配错误");
                            });
                            
                          // The converted project's sheets are sorted by SheetNo as numbers.
                          // int.Parse throws if a sheet number is not numeric.
                          result = FormProject.ConvertFrom(items, true);
                          result.Sheets.Sort((x,y) => int.Parse(x.SheetNo) - int.Parse(y.SheetNo));
                        }
                        else
                        {
                            // 逐个添加右侧节点
                            ProjectViewModel pvmRight = (UserControl.SView as ProjectViewModel);
                            // If the parent is not a MainMenuViewModel, srcRight is null and no
                            // right-copy item is added.
                            var srcRight = (UserControl.Parent as MainMenuViewModel)?.ProjectModel;
                            if (srcRight != null)
                            {
                                foreach (var rightItem in srcRight.Items)
                                {
                                    if (rightItem.Type == TreeViewItemType.RightCopy)
                                        pvmRight.ProjectTree.Items.Add(rightItem);
                                }
                            }
                            pvmRight.FormProject = FormProject;
                        }
                    }
                }
            }

            // update receives the full project and the converted one, which is null unless the
            // conversion branch ran.
            UserControl.UpdateLayout();
            //刷新更新界面
            (UserControl.SView as ProjectViewModel).update(FormProject,result);
            AppLog.Info("[Sheet] GetSheet done");

        }
        #endregion
        #region  获取工程文件
        /// <summary>
        /// 重命名工程
        /// </summary>
        public async Task<bool> RenameProject()
        {
            // Renames the project and can move its macros and its chart root. It derives the
            // current macro and chart roots, asks for a new name, and then shows
            // RenameProjectDialog for the template, working folder and roots. The file work runs
            // on a pool thread. The task completes with false when there is no project, when the
            // user cancels or after an exception; after an exception the project is also saved
            // back to its old path.
            if (FormProject == null) return false;

            string oldName = FormProject.Name ?? "";
            string oldTemplate = TemplateRoot?.Name ?? FormProject.TemplateRoot?.Name;
            string oldPath = FormProject.Path;
            string oldMacroRootPath = FormProject.MacroRootPath, oldTemplateName = FormProject.TemplateRoot?.Name;

            // 项目宏根 + 项目图表根的默认值
            string oldMacroRoot = string.IsNullOrWhiteSpace(FormProject.MacroRootPath)
                ? (FormProject.Sheets?.Select(s => s.Columns?.SelectMany(c => c.Modulars ?? new List<Modular>())
                                   .SelectMany(m => m.FindPLCsRecursive())
                                   .Select(p => p?.ToPLCAttribute()?.FilePath?.AbsolutePath ?? "")
                                   .Where(p => !string.IsNullOrWhiteSpace(p))
                                   .Select(p => Path.GetDirectoryName(p) ?? "")
                                   .FirstOrDefault()).FirstOrDefault() ?? @"D:\Program")
                : FormProject.MacroRootPath!;
            // The chart root defaults to the macro root. That root falls back to the folder of the
            // first PLC macro file found in the first sheet, or to 'D:\Program'.
            string oldChtRoot = string.IsNullOrWhiteSpace(FormProject.ChtRootPath)
                ? oldMacroRoot
                : FormProject.ChtRootPath!;

            // The prompt shows the name without '.ckt'. Blank input cancels. Otherwise the trimmed
            // text ends in '.ckt' once, so 'Line2 ' and 'Line2.ckt' both become 'Line2.ckt'. It
            // counts as unchanged when it equals the stored name so written.
            var newName = Prompt.Show("重命名", "新的工程文件名称",
                oldName.EndsWith(".ckt", StringComparison.OrdinalIgnoreCase) ? oldName.Substring(0, oldName.Length - 4) : oldName, "询问");
            if (string.IsNullOrWhiteSpace(newName)) return false;
            newName = Form.Page.RenameProject.RenameProjectView.CktName(newName);
            if (Form.Page.RenameProject.RenameProjectView.CktName(oldName) == newName) return false;

            // 弹框：名称 / 项目宏根 / 项目图表根 + 模板 / 工作目录
            var dlg = new Form.Page.RenameProject.RenameProjectView(newName, oldMacroRoot, oldChtRoot)
            {
                Owner = Application.Current?.MainWindow
            };
            // Closing or cancelling the dialog aborts before anything is changed.
            var confirmed = dlg.ShowDialog() == true;
            if (!confirmed) return false;
            // The name confirmed in the dialog is the new name. A null template or folder choice
            // keeps the old value. The roots instead default to an empty string after trimming.
            newName = dlg.ChosenName;
            var newTemplate = dlg.ChosenTemplateName ?? oldTemplate;
            var newPath = dlg.ChosenWorkingDir ?? oldPath;
            var newRoot = (dlg.ChosenMacroRootPath ?? "").Trim();
            var newChtRoot = (dlg.ChosenChtRootPath ?? "").Trim();

            // Roots are compared after trimming and removing trailing separators, ignoring case,
            // so 'D:\Macros\' and 'd:\macros' count as unchanged. An empty new root differs from
            // any non-empty old root.
            bool rootChanged = !string.Equals(
                NormalizeMacroRoot(oldMacroRoot), NormalizeMacroRoot(newRoot),
                StringComparison.OrdinalIgnoreCase);
            bool chtRootChanged = !string.Equals(
                NormalizeMacroRoot(oldChtRoot), NormalizeMacroRoot(newChtRoot),
                StringComparison.OrdinalIgnoreCase);

            // 图表根变更时先让用户确认；确认后才需要重新打开 EPLAN 工程
            bool? reloadOfferAlreadyAnswered = null;
            // Confirming sets the flag that makes the worker close the EPLAN project before the
            // save and reopen it after the file work.
            if (chtRootChanged)
            {
                var result = MessageBox.Show(
                    $"项目图表律根 「{oldChtRoot}」 → 「{newChtRoot}」。\n\n" +
                    "本操作⬛不会⬛重启工作目录，⬛不会⬛重写图表内容。\n" +
                    "新路径下没有 cht 目录时，会⬛重新生成 cht⬛（固有 + 自动生成器 + region 宾根）──\n" +
                    "使每次生成的 '5A#5B:PE前缀' 变量树能正确地引其清单。\n\n" +
                    "项目律根保持「" + oldMacroRoot + "」不变。",
                    "项目图表律根变更 — 生成图表",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Information);

                if (result != MessageBoxResult.OK)
                    return false;
                reloadOfferAlreadyAnswered = true;
            }

            // The worker is an async lambda on a pool thread. Its body is wrapped in try/catch,
            // and the TaskCompletionSource returns the outcome to the awaiting caller.
            var tcs = new TaskCompletionSource<bool>();
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                try
                {
                    // The EPLAN project closed here is the one reopened after the file work.
                    string closedElk = EPLAN.EPLAN.Project?.ProjectLinkFilePath;
                    if (reloadOfferAlreadyAnswered == true)
                    {
                        // Closes the EPLAN project and waits two seconds before the .ckt file is
                        // rewritten.
                        EPLAN.EPLAN.CloseFileName();
                        await Task.Delay(2000);
                    }

                    // The name, template and a changed macro root are saved to newPath before any
                    // macro is moved.
                    FormProject.Name = newName;
                    if (FormProject.TemplateRoot != null) FormProject.TemplateRoot.Name = newTemplate;
                    if (rootChanged) FormProject.MacroRootPath = newRoot;
                    FormProject.Save(newPath);

                    // The digit pattern takes the first run of digits in a macro name for the
                    // grouping key below.
                    var digitRegRename = new System.Text.RegularExpressions.Regex(@"\d+");
                    string[] pathSeparator = new[] { $"{Path.DirectorySeparatorChar}" };

                    // Runs with the current directory set to the project's folder and restores it
                    // in finally. The current directory belongs to the whole process, so other
                    // threads see the change while this runs.
                    void work()
                    {
                        string prevCwd = Directory.GetCurrentDirectory();
                        try
                        {
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(FormProject.Path) ?? "");
                            ChartDirectoryLayout.EnsureInitialized();
                            ReferencePaths.ClearMacroDiscoveryCache();
                            Form.Services.ChartPaths.Invalidate();

                            // UI 线程快照：所有带绝对路径的宏
                            var allMacros = App.Current.Dispatcher.Invoke(() =>
                                EnumerateMacros(FormProject).Where(m =>
                                    m != null && !string.IsNullOrWhiteSpace(m.AbsolutePath)).ToList());

                            // Macros move only when the macro root changed. They are grouped by
                            // the path segment equal to the old template name, together with the
                            // first digit run of the macro name. Each target is built from newRoot
                            // and the macro's path below the old root, with that template segment
                            // swapped for the new name's last one or two path segments.
                            if (rootChanged && allMacros.Count > 0)
                            {
                                Func<MacroModel, string> tplOf = m =>
                                {
                                    var segments = m.AbsolutePath.Split(pathSeparator, StringSplitOptions.None);
                                    return segments.FirstOrDefault(x => string.Equals(x, oldTemplate, StringComparison.OrdinalIgnoreCase)) ?? "";
                                };
                                foreach (var grp in allMacros.GroupBy(m =>
                                 {
                                     var tpl = tplOf(m);
                                     var digits = digitRegRename.Match(m.Name ?? "").Value;
                                     return tpl + "\t" + digits;
                                 }))
                                {
                                    string tpl = grp.First().AbsolutePath.Split(pathSeparator, StringSplitOptions.None)
                                                    .FirstOrDefault(x => string.Equals(x, oldTemplate, StringComparison.OrdinalIgnoreCase)) ?? "";
                                    string newTpl = tpl;
                                    // Example: a new name 'A\B\C.ckt' gives 'B\C.ckt' as the
                                    // replacement segment; a name without separators is used as it
                                    // is. A macro outside any template folder keeps its path
                                    // below the root.
                                    string[] nameSegments = tpl.Length > 0 ? newName.Split(pathSeparator, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                                    if (nameSegments.Length >= 2) newTpl = Path.Combine(nameSegments[nameSegments.Length - 2], nameSegments[nameSegments.Length - 1]);
                                    else if (nameSegments.Length >= 1) newTpl = nameSegments[0];
                                    var grpList = grp.ToList();
                                    var macroTargets = grpList.Select(m => (m, Target: Path.Combine(newRoot, Path.GetRelativePath(oldMacroRoot, m.AbsolutePath).Replace(tpl + Path.DirectorySeparatorChar, newTpl + Path.DirectorySeparatorChar))))
                                                    .ToList();
                                    foreach (var t in macroTargets)
                                    {
                                        // A macro is copied only when DatabaseFiles.AccessDB of
                                        // its current path differs from the target and the target
                                        // file does not exist yet, so existing targets are never
                                        // overwritten. Every macro is then pointed at its target,
                                        // and GeneValue runs against the EPLAN project.
                                        if (DatabaseFiles.AccessDB(t.m.AbsolutePath) != t.Target)
                                        {
                                            if (!File.Exists(t.Target))
                                            {
                                                Directory.CreateDirectory(Path.GetDirectoryName(t.Target) ?? "");
                                                Exportfile.DeclarationFile(t.m.AbsolutePath, t.Target);
                                            }
                                        }
                                        t.m.AbsolutePath = t.Target;
                                        t.m.GeneValue(EPLAN.EPLAN.Project);
                                    }
                                }
                            }
                            // 图表根变更：新路径下没有 cht 目录时重新生成
                            if (chtRootChanged && !string.IsNullOrWhiteSpace(newChtRoot) &&
                                Path.IsPathRooted(newChtRoot))
                            {
                                // The chart set is generated again only when the cht folder under
                                // the new root does not exist. An existing cht folder is left as
                                // it is.
                                string newChtPath = Path.Combine(newChtRoot, "cht");
                                if (!Directory.Exists(newChtPath))
                                {
                                    bool regenOk = false;
                                    try
                                    {
                                        var regenResult = MenuApp.GlobalVariables.CreateCht.ExportAll(
                                            newChtRoot, ConfigFile);
                                        regenOk = regenResult != null && regenResult.Success;
                                    }
                                    catch (Exception regenEx)
                                    {
                                        // Message boxes go through the UI dispatcher because this
                                        // code runs off the UI thread.
                                        App.Current.Dispatcher.Invoke(() =>
                                            MessageBox.Show(
                                                "生成 cht 失败: " + regenEx.Message,
                                                "Cht 生成 ERROR",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error));
                                    }
                                    if (!regenOk)
                                    {
                                        App.Current.Dispatcher.Invoke(() =>
                                            MessageBox.Show(
                                                "项目图表律根 「" + oldChtRoot + "」 → 「" + newChtRoot + "」。\n\n" +
                                                "生成 cht 失败。工程保存但不带宿主 cht。\n" +
                                                "可手动用 GlobalVariables > 新建图表写出。",
                                                "Cht 生成 FAILED",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Warning));
                                    }
                                }
                                // BackfillChtRootPath receives root.cht under the new root whether
                                // generation ran, failed or was not needed.
                                BackfillChtRootPath(Path.Combine(newChtRoot, "cht", "root.cht"));
                            }
                        }
                        finally { Directory.SetCurrentDirectory(prevCwd); }
                    }

                    // Only a confirmed chart-root change takes the reload path. The work runs on
                    // another pool thread, EPLAN reopens the project after seven seconds, and two
                    // loops poll every 500 ms, up to 100 times each (about 50 seconds). The first
                    // waits until the loading mask reports the mouse over it, the second until the
                    // main window is visible. Going past either limit throws and leads to the
                    // old-path save.
                    bool reloadRequired = reloadOfferAlreadyAnswered == true;
                    if (reloadRequired)
                    {
                        await Task.Run(work);
                        await Task.Delay(7000);
                        EPLAN.EPLAN.OpenFileName(closedElk ?? FormProject.Path);
                        int maskPolls = 0;
                        while (!await App.Current.Dispatcher.InvokeAsync(() => MainWindow.Current.LoadingMask.IsMouseOver))
                        {
                            if (++maskPolls > 100) throw new Exception("程序关闭 ⏰ Zeit出");
                            await Task.Delay(500);
                        }
                        int visiblePolls = 0;
                        while (await App.Current.Dispatcher.InvokeAsync(() => MainWindow.Current.Visibility != Visibility.Visible))
                        {
                            if (++visiblePolls > 100) throw new Exception("程序启动 ⏰ Zeit出");
                            await Task.Delay(500);
                        }
                    }
                    else
                    {
                        // Without a reload the work runs directly on this pool thread.
                        work();
                    }
                    // The chart follows the project's file (a new place starts as a copy of the
                    // current chart), so import, deletion and save work on one chart.
                    CurrentChtPath = Form.Services.ChartPaths.ForProject(FormProject, ConfigFile?.ChtRootPath, CurrentChtPath);
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    // A failure is logged, the old name, template and macro root are put back,
                    // the project is saved to its old path, and the task completes with false.
                    AppLog.Error($"重命名工程异常: {oldName}", ex);
                    FormProject.Name = oldName;
                    if (FormProject.TemplateRoot != null) FormProject.TemplateRoot.Name = oldTemplateName;
                    FormProject.MacroRootPath = oldMacroRootPath;
                    FormProject.Save(oldPath);
                    tcs.TrySetResult(false);
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 枚举工程中所有宏（调用前必须先取 UI 线程快照）
        /// </summary>
        /// <param name="project">工程文件</param>
        private static IEnumerable<MacroModel> EnumerateMacros(FormProject project)
        {
            // Lazily yields every non-null macro of every node in every group of every sheet; a
            // null project yields nothing. Because it is lazy, it reads the live model at the
            // moment it is consumed.
            if (project == null) yield break;
            foreach (var sheet in project.Sheets)
            foreach (var group in sheet.Controls)
            foreach (var node in group.Nodes)
            foreach (var macro in node.Macros)
            {
                if (macro != null) yield return macro;
            }
        }

        /// <summary>
        /// 推断工程当前使用的宏根 — 工程级宏根优先，回退到第一个宏路径的上两级目录。
        /// </summary>
        internal static string DetectMacroRootPath(FormProject project)
        {
            // The project's own macro root wins. Otherwise the root is taken two folders up from
            // the first macro path. Example: 'D:\Lib\Tpl\m.ema' gives 'D:\Lib'; a project without
            // macros gives 'D:\Program'.
            if (project != null && !string.IsNullOrWhiteSpace(project.MacroRootPath))
                return NormalizeMacroRoot(project.MacroRootPath);
            var first = EnumerateMacros(project).Select(m => m.AbsolutePath).FirstOrDefault() ?? "";
            if (string.IsNullOrWhiteSpace(first)) return @"D:\Program";
            return NormalizeMacroRoot(Path.GetDirectoryName(Path.GetDirectoryName(first)) ?? first);
        }

        /// <summary>
        /// Trims whitespace and every trailing separator of either kind; null or blank input is
        /// returned unchanged. Example: ' D:\Macros\\ ' becomes 'D:\Macros', and 'C:\' becomes
        /// 'C:'.
        /// </summary>
        private static string NormalizeMacroRoot(string root)
        {
            if (string.IsNullOrWhiteSpace(root)) return root;
            root = root.Trim();
            return root.EndsWith(Path.DirectorySeparatorChar.ToString())
                || root.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                : root;
        }

        /// <summary>
        /// 收集工程中所有的宏绝对路径（在 UI 线程取快照）。
        /// </summary>
        private static List<System.ValueTuple<string, string>> CollectMacroAbsolutePaths(FormProject project)
        {
            // Returns pairs of component name and macro absolute path for every PLC found
            // recursively under every modular, disabled columns included. Entries without a macro
            // or with a blank path are skipped. The order follows sheets, columns, modulars and
            // PLCs.
            var result = new List<System.ValueTuple<string, string>>();
            if (project == null) return result;
            foreach (var sheet in project.Sheets)
            foreach (var column in sheet.Columns)
            foreach (var modular in column.Modulars)
            {
                var comp = modular.ToModularAttribute()?.ComponentName ?? "";
                foreach (var plc in modular.FindPLCsRecursive())
                {
                    var macro = plc.ToPLCAttribute().FilePath;
                    var macroPath = macro?.AbsolutePath;
                    if (macro != null && !string.IsNullOrWhiteSpace(macroPath))
                        result.Add((comp, macroPath));
                }
            }
            return result;
        }

        /// <summary>
        /// 并行检查路径是否存在；返回与输入一一对应的结果。
        /// </summary>
        private static bool[] ParallelFileExists(IReadOnlyList<string> paths, int maxDegree = 16)
        {
            // Each index writes only its own slot, so no lock is needed. Blank paths stay false,
            // and a maxDegree below 1 is raised to 1.
            var results = new bool[paths.Count];
            // 按下标并行，保持结果顺序并限制并行度
            Parallel.For(0, paths.Count,
                new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, maxDegree) },
                i => { var p=paths[i]; if (!string.IsNullOrWhiteSpace(p)) results[i] = ReferencePaths.FileExists(p); });
            return results;
        }

        /// <summary>
        /// 校验工程中所有路径是否存在（模板 + 所有宏）。
        /// </summary>
        private static List<string> ValidateProjectPaths(FormProject project)
        {
            // Returns readable error lines. One comes for each sheet whose SelectedTemplate has no
            // tree entry with that RelativePath in the project's TemplateRoot, one when no chart
            // root is set, and one for each macro path in an enabled column that the file check
            // cannot find. Labels show the chart view's PageSeq and PageNo, such as '3[12]', or
            // else the sheet's No. Preview placeholder paths are not checked.
            var errors = new List<string>();
            if (project == null) return errors;

            // 图纸模板须能在当前模板根中找到
            foreach (var sheet in project.Sheets)
            {
                if (string.IsNullOrWhiteSpace(sheet.SelectedTemplate)) continue;
                var tmpl = project.TemplateRoot;
                if (tmpl == null || !tmpl.Tree.Any(x => x.RelativePath == sheet.SelectedTemplate))
                    errors.Add($"[模板] ▸ {(sheet.ChartView != null ? sheet.ChartView.PageSeq + "[" + sheet.ChartView.PageNo + "]" : sheet.No)}: '{sheet.SelectedTemplate}'");
            }

            if (string.IsNullOrWhiteSpace(project.ChtRootPath))
                errors.Add($"[Cht工作目录] ▸ 未为当前工程配置cht工作目录");

            // 所有宏路径：只报告不存在的文件
            var macroChecks = new List<(string Label, string Path)>();
            foreach (var sheet in project.Sheets)
            foreach (var column in sheet.Columns.Where(column => column.Enabled))
            foreach (var modular in column.Modulars)
            {
                var comp = modular.ToModularAttribute().ComponentName ?? "";
                foreach (var plc in modular.FindPLCsRecursive())
                {
                    var macroPath = plc.ToPLCAttribute().FilePath.AbsolutePath;
                    if (!string.IsNullOrWhiteSpace(macroPath) && !Form.Services.ReferencePaths.IsPreviewPlaceholderPath(macroPath))
                        macroChecks.Add(($"[{comp}] ▸ {(sheet.ChartView != null ? sheet.ChartView.PageSeq + "[" + sheet.ChartView.PageNo + "]" : sheet.No)}: '{macroPath}'", macroPath));
                }
            }
            // The checks run in parallel, but results are read back by index, so the error lines
            // keep sheet order.
            var exists = ParallelFileExists(macroChecks.Select(c => c.Path).ToList());
            for (int i = 0; i < macroChecks.Count; i++)
            {
                if (!exists[i]) errors.Add(macroChecks[i].Label);
            }

            return errors;
        }

        #endregion
        #region  创建工程文件
        /// <summary>
        /// 创建工程文件
        /// </summary>
        public void CreateProject()
        {
            // Clears the open project and, when a config is loaded, copies its page type, drawing
            // type, allocation method and attribute source into the view model's selections.
            // Without a TemplateRoot the user is sent to the Setting page instead of 'CreateSave'.
            ProjectFilePath = String.Empty;
            FormProject = null;
            ImgVisibility = Visibility.Collapsed;

            if (!ReferenceEquals(ConfigFile, null))
            {
                pageType = ConfigFile.CabinetSheets;
                DrawingType = ConfigFile.DrawingType;
                IOallocationMethod = ConfigFile.Common;
                AttrSource = ConfigFile.EquipmentLayer;
            }

            if (TemplateRoot == null)
            {
                HandyControl.Controls.MessageBox.Show("您清中特激活。\r\n请先到设置中选择设计树", "提示", MessageBoxButton.OK);
                UserControl.Get(nameof(SideMenu)).Model.Closed();
                Bind(ReflectionHelper.CreateInstance("Setting", "Form.Page"));
                return;
            }

            Bind(ReflectionHelper.CreateInstance("CreateSave", "Form.Page"));
        }
        #endregion
        #region  修改工程文件
        /// <summary>
        /// 修改工程文件：另存为带时间戳的新工程与导入文件路径
        /// </summary>
        public void Update()
        {
            // Saves the project as a copy next to the current file. The config path is cleared,
            // and both the import path and the project path get '-' and a stamp in the format
            // yyyyMMddhhmmss before the extension. Example: 'D:\P\Line.ckt' becomes
            // 'D:\P\Line-<stamp>.ckt'. The copy is saved, its chart starts as a copy of the
            // current one, and then SaveProjectOrRollback runs without a rollback list.
            FormProject.ConfigPath = null;
            FormProject.ImportPath = $@"{Path.GetDirectoryName(FormProject.ImportPath ?? ".")}\{Path.GetFileNameWithoutExtension(FormProject.Path)}-{DateTime.Now:yyyyMMddhhmmss}{Path.GetExtension(FormProject.ImportPath ?? ".xlsx")}";
            FormProject.Path = $@"{Path.GetDirectoryName(FormProject.Path ?? ".")}\{Path.GetFileNameWithoutExtension(FormProject.Path)}-{DateTime.Now:yyyyMMddhhmmss}.ckt";

            FormProject.Save(FormProject.Path);
            CurrentChtPath = Form.Services.ChartPaths.ForProject(FormProject, ConfigFile?.ChtRootPath, CurrentChtPath);
            SaveProjectOrRollback(null, "保存工程");
        }
        #endregion

        #endregion

        #region  自动生成
        /// <summary>
        /// 静默保存工程（不弹框）
        /// </summary>
        private void PersistProjectQuiet()
        {
            // Points the helper's current project at FormProject only when the helper already
            // holds one. Without a path, the project is saved with null and nothing else runs.
            // Otherwise it is saved to its path, and the config is also saved when the user config
            // file exists.
            if (GlobalVariableHelper.CurrentFormProject != null) GlobalVariableHelper.CurrentFormProject = FormProject;
            if (string.IsNullOrWhiteSpace(FormProject?.Path))
            {
                if (FormProject != null) FormProject.Save(null);
                return;
            }
            FormProject.Save(FormProject.Path);
            if (File.Exists(ReferencePaths.ConfigFile)) ConfigFile.Save();
        }

        /// <summary>
        /// 添加全局变量 - 打开变量管理弹窗
        /// </summary>
        public void AddGlobalVariable(object sender, RoutedEventArgs e)
        {
            AppLog.Info("[Var] Add variable");
            OpenVarManager();
        }

        /// <summary>打开/刷新变量总览。</summary>
        public void OpenVarManager()
        {
            // Both opening and refreshing go through the shared Current instance of the variables
            // page view model, as do the forwarding members below.
            AppLog.Info("[Var] Open variable GridView");
            GlobalVariablesViewModel.Current.OpenVarManager();
        }

        /// <summary>保存变量列表。</summary>
        public void SaveVariables()
        {
            AppLog.Info("[Var] Save variables to reference folder");
            GlobalVariablesViewModel.Current.SaveVariables();
        }

        /// <summary>移动，上移一位。</summary>
        public void MoveGlobalVariableUp(GlobalVariable gv) => GlobalVariablesViewModel.Current.MoveGlobalVariableUp(gv);
        /// <summary>移动，下移一位。</summary>
        public void MoveGlobalVariableDown(GlobalVariable gv) => GlobalVariablesViewModel.Current.MoveGlobalVariableDown(gv);
        /// <summary>拷贝变量。</summary>
        public void CopyGlobalVariable(GlobalVariable gv) => GlobalVariablesViewModel.Current.CopyGlobalVariable(gv);
        /// <summary>粘贴变量（独立项）。</summary>
        public void PasteGlobalVariable() => GlobalVariablesViewModel.Current.PasteGlobalVariable();
        /// <summary>编辑当前全局变量。</summary>
        public void EditGlobalVariable(GlobalVariable gv) => GlobalVariablesViewModel.Current.EditGlobalVariable(gv);
        /// <summary>删除当前全局变量。</summary>
        public void DeleteGlobalVariable(GlobalVariable gv) => GlobalVariablesViewModel.Current.DeleteGlobalVariable(gv);
        /// <summary>批量删除（DataGrid 右键 / 两处删除按钮）。</summary>
        public int DeleteGlobalVariablesBulk(IReadOnlyList<GlobalVariable> gvs) => GlobalVariablesViewModel.Current.DeleteGlobalVariablesBulk(gvs);
        /// <summary>刷新绑定到该变量的控件。</summary>
        public void SyncControlsBoundTo(GlobalVariable gv) => GlobalVariablesViewModel.Current.SyncControlsBoundTo(gv);

        // ---- 变量引用预览 --------------------------------------------

        /// <summary>已创建的引用预览窗口（同一时间只开一个）。</summary>
        private VarRefPreviewViewModel _varRefVm;

        /// <summary>预览一个变量被哪些控件引用。</summary>
        public void ShowVarRefPreview(string varName)
        {
            // Needs a current sheet. It collects and groups the references to the variable, closes
            // any earlier preview window and opens a new one. The Closed handler clears _varRefVm
            // only when it still points at this instance, so closing an older window cannot drop a
            // newer one. Errors from Preview are swallowed.
            AppLog.Info($"[Var] Ref preview name={varName}");
            var sheet = CurSheet;
            if (sheet == null) return;
            var items = VarStructureGrouper.Build(CollectVariableRefs(varName));

            if (_varRefVm != null)
            {
                _varRefVm.RequestClose();
                _varRefVm = null;
            }

            var vm = ReflectionHelper.CreateInstance(
                typeof(VarRefPreviewViewModel),
                new object[] { 
                    varName,
                    items
                 } 
                ) as VarRefPreviewViewModel;
            vm.Closed += (s, e) => { if (ReferenceEquals(_varRefVm, vm)) _varRefVm = null; };
            _varRefVm = vm;
            try { _varRefVm.Preview(); } catch { }
        }

        // ---- 变量自动生成 ------------------------------------------

        /// <summary>文字框：文字文本非空 → 新建 string 变量</summary>
        public void AutoCreateVarFromTextControl(SaveControl sc)
        {
            // A blank or reserved control name is rejected with a message. Otherwise the method
            // acts only when the control is in AUTO mode and has non-blank text. The derived name
            // is made unique, and a string variable is built and shown with the text as its value.
            // When the dialog is confirmed, the control switches to MANUAL and binds to gv.Name as
            // it stands after the dialog.
            if (sc == null) return;
            string src = (sc.Name ?? "").Trim();
            if (string.IsNullOrWhiteSpace(src) || Form.Services.VarNameRules.IsSpecialName(src))
            {
                handyMessageDialog("控件名不能为空，且不能包含 PLCNumber/图纸编号等特殊保留字。请先在属性面板修改。");
                return;
            }
            if (sc.VarSource != VarSourceMode.AUTO) return;
            string text = (sc.TextValue ?? "").Trim();
            if (string.IsNullOrWhiteSpace(text)) return;
            DeriveVarNameDesc(src, out string name, out string desc);
            // 预检查重名
            name = EnsureUniqueName(name);
            var gv = NewStringVar(name, desc);
            if (!handyShowDialog(gv, text)) return;
            sc.VarSource = VarSourceMode.MANUAL;
            sc.BoundGlobalVar = gv.Name;
            FillDescriptionFromBinding(sc);
        }

        /// <summary>下拉框：有下拉选项 → 新建 list 变量</summary>
        public void AutoCreateVarFromDropdownControl(SaveControl sc)
        {
            // Works like the text-control variant but needs a non-empty option list and builds a
            // list variable from it. Cancelling the dialog leaves the control in AUTO mode with no
            // binding.
            if (sc == null) return;
            string src = (sc.Name ?? "").Trim();
            if (string.IsNullOrWhiteSpace(src) || Form.Services.VarNameRules.IsSpecialName(src))
            {
                handyMessageDialog("控件名不能为空，且不能包含 PLCNumber/图纸编号等特殊保留字。请先在属性面板修改。");
                return;
            }
            if (sc.VarSource != VarSourceMode.AUTO) return;
            var opts = sc.Items;
            if (opts == null || opts.Count == 0)
            {
                handyMessageDialog("请先在「下拉选项列表」中填入选项后再点击生成。");
                return;
            }
            DeriveVarNameDesc(src, out string name, out string desc);
            name = EnsureUniqueName(name);
            var gv = NewListVar(name, desc, sc);
            if (!handyShowDialog(gv)) return;
            sc.VarSource = VarSourceMode.MANUAL;
            sc.BoundGlobalVar = gv.Name;
            FillDescriptionFromBinding(sc);
        }

        /// <summary>两份列表的选项内容（Name）是否一致。</summary>
        private static bool OptionsSetEqual(BindableCollection<SaveControlItem> a,
                                            BindableCollection<SaveControlItem> b)
            => string.Join("\n", (a ?? Enumerable.Empty<SaveControlItem>()).Select(it => it?.Name ?? ""))
            == string.Join("\n", (b ?? Enumerable.Empty<SaveControlItem>()).Select(it => it?.Name ?? ""));

        /// <summary>选项列表摘要（逗号分隔，前 12 项）。</summary>
        private static string OptionsPreview(BindableCollection<SaveControlItem> items)
            => string.Join(", ", items.Select(it => it.Name).Take(12)) + (items.Count > 12 ? " …" : "");

        /// <summary>
        /// Only a MANUAL control is unbound: it returns to AUTO with no bound name. Otherwise a
        /// message says nothing is bound. The variable itself stays in the project.
        /// </summary>
        public void UnbindDropdownControl(SaveControl sc)
        {
            if (sc == null) return;
            if (sc.VarSource != VarSourceMode.MANUAL)
            {
                handyMessageDialog("当前未绑定任何变量。");
                return;
            }
            sc.VarSource = VarSourceMode.AUTO;
            sc.BoundGlobalVar = null;
            handyMessageDialog("已解除变量绑定。");
        }

        // 由控件名推导变量名与描述
        private void DeriveVarNameDesc(string ctlName, out string name, out string desc)
        {
            // Reserved names come back unchanged with no description, and '出图令' maps to itself for
            // both values. Otherwise the name is split around digit runs; if the first non-blank
            // part has two or more characters, the name becomes those two characters plus '序' and
            // the description is the same. Example: 'AB12CD' gives 'AB序', and '12X' gives '12序'.
            name = ctlName; desc = null;
            if (Form.Services.VarNameRules.IsSpecialName(ctlName)) return;
            if (ctlName == "出图令") { name = "出图令"; desc = "出图令"; return; }
            var parts = System.Text.RegularExpressions.Regex
                .Split(ctlName, @"(\d+)").Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
            if (parts.Length > 0 && parts[0].Length >= 2)
            {
                name = $"{parts[0].Substring(0, 2)}序"; desc = name;
            }
            else
                name = ExtractLeadingVarNamePrefix(ctlName);
        }

        // 名称与已有变量重复时追加序号
        private string EnsureUniqueName(string name)
        {
            // Loops while any project variable already has the candidate name, appending '-' (or
            // '_' in the English locale) and a four-digit counter each time. Suffixes build up, so
            // a second clash extends the previous candidate. With no project the name is returned
            // as given.
            string cand = name;
            while (FormProject?.GlobalVariables.Any(v => v.Name == cand) == true)
            {
                // 中文名用 -0001 后缀；英文名用 _0001
                cand = LocaleHelper.IsEnglish ? $"{cand}_{NextNumberedName(cand)}" : $"{cand}-{NextNumberedName(cand)}";
            }
            return cand;
        }

        /// <summary>取下一个四位序号：基于最后一个变量名的序号加一。</summary>
        private string NextNumberedName(string baseName)
        {
            // Reads the last variable in the project list, not one related to baseName. Its name
            // is split on '_' (English) or '-', and the second part is parsed and increased by
            // one, in four digits. Example: a last name of 'Temp-0007' gives '0008'. No variables,
            // or no numeric second part, gives '0001'.
            var lastVar = FormProject?.GlobalVariables.LastOrDefault();
            if (lastVar == null) return "0001";
            string[] parts = (lastVar.Name ?? "").Split(LocaleHelper.IsEnglish ? '_' : '-');
            return ((parts.Length > 1 && int.TryParse(parts[1], out int lastNo) ? lastNo + 1 : 1).ToString("D4"));
        }

        /// <summary>
        /// The Id is a GUID in format N, 32 hex digits without dashes. Array starts as an empty
        /// two-row rectangular string array.
        /// </summary>
        private GlobalVariable NewStringVar(string name, string desc)
        {
            var gv = new GlobalVariable
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = name,
                Description = desc,
                DefaultValue = "",
                Type = VarStructureGrouper.TYPE_STRING,
                Visible = true,
                Lock = false,
                ListItems = new List<string>(),
                Array = new string[2, 0]
            };
            return gv;
        }

        /// <summary>
        /// ListItems takes each option's Name. Array holds one two-element [KeyName, Name] array
        /// per option, with nulls replaced by empty strings. A null SelectList gives empty lists.
        /// </summary>
        private GlobalVariable NewListVar(string name, string desc, SaveControl sc)
        {
            var gv = new GlobalVariable
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = name,
                Description = desc,
                DefaultValue = "",
                Type = VarStructureGrouper.TYPE_LIST,
                ListItems = new List<string>((sc.Items ?? new System.Collections.ObjectModel.ObservableCollection<SaveControlItem>()).Select(it => it.Name)),
                Visible = true,
                Lock = false,
                Array = (sc.Items ?? new System.Collections.ObjectModel.ObservableCollection<SaveControlItem>())
                            .Select(it => new[] { it.KeyName ?? "", it.Name ?? "" })
                            .ToArray()
            };
            return gv;
        }
        #endregion

        #region 加载显示

        /// <summary>抽取控件公式里的变量标识符（[A-Za-z_][A-Za-z0-9_]*，去重）。</summary>
        private static IEnumerable<string> ExtractFormulaIdentifiers(string formula)
        {
            // Scans left to right. A letter or underscore starts an identifier that runs on over
            // letters, digits and underscores. Each distinct identifier is yielded once,
            // case-sensitively, in the order first seen. char.IsLetter also accepts non-Latin
            // letters. Example: 'a1+b_2*a1' yields 'a1' and 'b_2', and '2*x' yields only 'x'.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < formula.Length; i++)
            {
                char c = formula[i];
                if (!(char.IsLetter(c) || c == '_')) continue;
                int start = i;
                while (i + 1 < formula.Length && (char.IsLetterOrDigit(formula[i + 1]) || formula[i + 1] == '_'))
                    i++;
                string id = formula.Substring(start, i - start + 1);
                if (seen.Add(id)) yield return id;
            }
        }

        /// <summary>公式中的字面量与关键字不视为变量。</summary>
        private static bool IsWhitelistedToken(string id) => id switch
        {
            "true" or "false" or "null" or "if" or "else" or "then"
              or "choose" or "max" or "min" or "abs" or "round" or "ceil" or "floor" or "and" or "or" or "not" => true,
            _ => false
        };
        #endregion

        #region 全局变量编辑相关

        /// <summary>创建一条 pair-key 字串，用 '|' 分隔宏路径与变量名。</summary>
        private static string PairKey(string macroFilePath, string varName)
            => (macroFilePath ?? "") + "|" + (varName ?? "");

        /// <summary>
        /// Walks checked controls depth first, children before their parent. Every SaveControl with
        /// a bound name adds its control, macro path and owner sheet to refMap under the trimmed
        /// name. When macrosByName is given, non-blank macro paths are stored as 'path|name' keys
        /// in a case-insensitive set for each variable. An unchecked group is skipped together with
        /// all its children.
        /// </summary>
        private void CollectVarRefs(
            IEnumerable<GroupModel> controls,
            Dictionary<string, List<System.ValueTuple<SaveControl, string, Sheet>>> refMap,
            Dictionary<string, HashSet<string>> macrosByName,
            Dictionary<string, List<System.ValueTuple<MacroModel, Sheet>>> countRefMap = null,
            Sheet ownerSheet = null)
        {
            if (controls == null) return;
            foreach (GroupModel g in controls)
            {
                if (g == null || !g.IsChecked) continue;

                // 递归检查子控件
                if (g.Controls != null && g.Controls.Count > 0)
                    CollectVarRefs(g.Controls, refMap, macrosByName, countRefMap, ownerSheet);

                if (!(g is SaveControl sc) || string.IsNullOrWhiteSpace(sc.BoundGlobalVar)) continue;
                string varName = sc.BoundGlobalVar.Trim();

                if (!refMap.TryGetValue(varName, out List<System.ValueTuple<SaveControl, string, Sheet>> list))
                {
                    list = new List<System.ValueTuple<SaveControl, string, Sheet>>();
                    refMap[varName] = list;
                }
                list.Add((sc, sc.MacroFilePath ?? "", ownerSheet));

                if (macrosByName != null)
                {
                    if (!macrosByName.TryGetValue(varName, out var macroSet))
                    {
                        macroSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        macrosByName[varName] = macroSet;
                    }
                    string macroPath = sc.MacroFilePath ?? "";
                    if (!string.IsNullOrWhiteSpace(macroPath))
                        macroSet.Add(PairKey(macroPath, varName));
                }

                // 计数引用：控件按自身名称从所属图纸取值
                if (countRefMap is null) continue;
                {
                    string ctlName = sc.Name ?? "";
                    // For a few control names the value comes from the owner sheet; a null owner
                    // gives no value. Example: '代宽' reads ReservedWidth, so a sheet with 40 gives
                    // '40'.
                    string valueStr = ctlName switch
                    {
                        "分隔线宽度"  => ownerSheet?.Separator_Width_Px.ToString(),
                        "回路组权限"  => ownerSheet?.LoopGroupAccess,
                        "回路组权限]" => ownerSheet?.LoopGroupAccess,
                        "代宽"        => ownerSheet?.ReservedWidth.ToString(),
                        "图纸权限"    => ownerSheet?.SheetAccess,
                        _             => null
                    };
                    if (valueStr is not null && !string.IsNullOrWhiteSpace(valueStr))
                    {
                        valueStr = valueStr.Trim();
                        bool isAllDigits = !string.IsNullOrEmpty(valueStr) && valueStr.All(char.IsDigit);
                        if (isAllDigits)
                        {
                            // An all-digit value adds a placeholder MacroModel, holding the
                            // control name and the value, only under a key that already exists,
                            // and only when that sheet is not yet listed under it. No new keys are
                            // created here.
                            if (countRefMap.TryGetValue(valueStr, out var macroList)
                             && !(ownerSheet is not null
                                  && macroList.Any(t => t.Item2 == ownerSheet)))
                            {
                                macroList.Add((new MacroModel { Name = ctlName, FileName = ctlName,
                                                                AbsolutePath = valueStr }, ownerSheet));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Mark every non-duplicate pair as reconciled, skipping the rename/merge/keep prompt.</summary>
        private void MarkAllPairsReconciled(IEnumerable<GroupModel> controls)
        {
            if (controls == null) return;
            foreach (GroupModel g in controls)
            {
                if (g == null || !g.IsChecked) continue;
                if (g.Controls != null && g.Controls.Count > 0)
                    MarkAllPairsReconciled(g.Controls);

                if (!(g is SaveControl sc) || string.IsNullOrWhiteSpace(sc.BoundGlobalVar)) continue;
                string varName = sc.BoundGlobalVar.Trim();

                // Base global variables are system-owned — never rename them.
                var existing = GlobalVariableHelper.Current?.Variables.FirstOrDefault(
                    x => string.Equals(x.Name?.Trim(), varName, StringComparison.OrdinalIgnoreCase));
                if (existing?.IsBase == true) continue;
            }
        }
        #endregion

        #region 打开工程

        #region 工程操作

        #region 选择Common分配


        /// <summary>
        /// Asks for a .ckt file. Unless that leaves no project (a cancel with none open, or a file
        /// that does not load, changes nothing), the command set is marked dirty, the command
        /// tabs are cleared, Load runs and the current page is bound again. A chosen file is loaded
        /// on a pool thread while the loading dialog shows. When InterceptMissingProjectForLoad
        /// returns true, the method stops here and the action passed to it holds the follow-up
        /// steps.
        /// </summary>
        public async void OpenProject()
        {
            string path = OpenChoose(".ckt");
            // 重新打开时无论是否选中路径都执行完整清理
            if (!string.IsNullOrWhiteSpace(path))
            {
                AppLog.Info($"[Project] Open path={path}");
            }
            else
            {
                AppLog.Info("[Project] Open project requested");
            }

            LoadProjectDialog loading = new LoadProjectDialog(() =>
                {
                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                        FormProject = FormProject.Load(path);
                });
            loading.Show();
            FormProject loaded = string.IsNullOrWhiteSpace(path) ? FormProject : await Task.Run(() => FormProject.Load(path));
            loading.Close();
            // A cancel with no project open, or a file that does not load, leaves all as it was.
            if (loaded == null) return;
            FormProject = loaded;

            // 路径非法时由 InterceptMissingProjectForLoad 处理，这里只清空当前图纸
            if (!string.IsNullOrWhiteSpace(path) && !File.Exists(path))
            {
                // A path that no longer exists on disk only clears the current sheet before the
                // shared steps below.
                CurSheet = null;
            } else if (!string.IsNullOrWhiteSpace(path) && FormProject != null)
            {
                if (InterceptMissingProjectForLoad(FormProject, () =>
                {
                    if (DrawAutoEntry.SingletonCommands is not null)
                        DrawAutoEntry.SingletonCommands.IsDirty = true;
                    else
                        AppLog.Warn("[Project] SingletonCommands is null — cannot mark dirty by ckt reload.");
                    ProjectFilePath = path;
                    try { FormProject.LastOpenedAt = DateTime.Now; } catch { }
                    try { FormProject.Save(FormProject.Path); } catch { }
                    UserControl.Cast<MainMenuView>().CommandTab.TabItems.Clear();

                    Load();
                    PreSelectFirstPageForCommands();
                    Bind(ReflectionHelper.CreateInstance(Tab, "Form.Page"));
                })) return;
                // ProjectFilePath changes only after a successful load that was not intercepted.
                ProjectFilePath = path;
                // 每次成功打开都记录最近打开时间，供最近列表排序
                try { FormProject.LastOpenedAt = DateTime.Now; } catch { }
                try { FormProject.Save(FormProject.Path); } catch { }
            }

            // The command set is marked dirty on every path, including a cancelled choice, so
            // command state is rebuilt from the project now in memory.
            if (DrawAutoEntry.SingletonCommands is not null)
                DrawAutoEntry.SingletonCommands.IsDirty = true;
            else
                AppLog.Warn("[Project] SingletonCommands is null — cannot mark dirty by ckt reload.");
            UserControl.Cast<MainMenuView>().CommandTab.TabItems.Clear();

            Load();
            // 预选第一页，使命令区按图纸类型可用
            PreSelectFirstPageForCommands();
            Bind(ReflectionHelper.CreateInstance(Tab, "Form.Page"));
        }

        #endregion
        #endregion

        private void ExportToJson()
        {
            string path = OpenChoose(".json");
            if (string.IsNullOrWhiteSpace(path)) return;
        }
        #region  工程配置参数管理

        /// <summary>
        /// 加载配置参数
        /// </summary>
        public void LoadConfigFile()
        {
            // Loads the project's embedded ConfigData when present; otherwise it loads the user
            // config file, or the reference copy when that file does not exist. For embedded data,
            // empty layout, function-area and drawing-standard values get their defaults. A
            // project whose drawing standard is a legacy reference takes the config's default
            // standard.
            ConfigFile = FormProject?.ConfigData != null
                ? ConfigFile.Load(FormProject.ConfigData)
                : ConfigFile.Load(File.Exists(ReferencePaths.ConfigFile) ? ReferencePaths.ConfigFile : ReferencePaths.ConfigFileReference);
            if (FormProject?.ConfigData != null && ConfigFile != null)
            {
                ConfigFile.LayoutScheme ??= ConfigFile.DefaultLayoutScheme;
                ConfigFile.FunctionAreaSchemes ??= ConfigFile.DefaultFunctionAreaSchemes;
                ConfigFile.DrawingStandard ??= ConfigFile.ResolveDefaultDrawingStandard();
            }
            if (ConfigFile != null && FormProject?.DrawingStandard?.Kind == DrawingStandardKind.LegacyRef)
                FormProject.DrawingStandard = ConfigFile.ResolveDefaultDrawingStandard();
            // After the config is chosen, the branch and loop merge lock is reset and the page
            // settings are copied into the view model's selections.
            ConfigFile.ResetBranchAndLoopMergeLock();
            GroupModels = ConfigFile.GroupModels;
            pageType = ConfigFile.CabinetSheets;
            DrawingType = ConfigFile.IsShowAttributes;
            IOallocationMethod = ConfigFile.Common;
            AttrSource = ConfigFile.EquipmentLayer;

            // A null or empty list becomes an empty collection. The list is then rebuilt sorted by
            // Sort, so the config's own collection is not reordered in place.
            if (GroupModels == null || GroupModels.Count == 0)
                GroupModels = new BindableCollection<GroupModel>();
            GroupModels = new BindableCollection<GroupModel>(
                GroupModels.OrderBy(x => x.Sort));


            // Setting Normal attributes on the reference file clears flags such as read-only
            // before it is loaded again. Failures are ignored.
            if (File.Exists(ReferencePaths.ConfigFileReference))
                try
                {
                    File.SetAttributes(ReferencePaths.ConfigFileReference, FileAttributes.Normal);
                }
                catch { }
            {
                ConfigFile loadedConfig = null;
                string xmlErr = null;
                try { loadedConfig = JsonConvert.DeserializeObject<ConfigFile>(File.ReadAllText(ReferencePaths.ConfigFileReference)); }
                catch (Exception ex) { xmlErr = ex.Message; AppLog.Error("[Config] 引崧 config.xml 异常: " + ex); }

                // The reference file is only checked here: the config chosen above (the
                // project's, the user's or the reference) and its sorted groups stay in use, as
                // does ConfigFile.Instance. When the check fails, the error is logged and shown.
                if (loadedConfig == null)
                {
                    AppLog.Error("[Config] 不堆 config.xml 捕底 + SchemaAutoFixer 兼容修正后加载异常: " + (xmlErr ?? "绑定约束检查失败") + "。");
                    HandyControl.Controls.MessageBox.Show(
                        "当前操作所需的配置文件无法加载：" + (xmlErr ?? "对象不是 config.xml 可连续执行的") + "。\r\n\r\n请关闭弹窗后手动修改；保存须由用户主动完成。",
                        "配置加载", MessageBoxButton.OK);
                }
            }

            // The drawing standard and the legacy taxonomy are resolved against the final config
            // before any skin is applied.
            ConfigFile.DrawingStandard = Form.Services.FormadeV3Action.ResolveForProjectLoad(ConfigFile, FormProject);
            ConfigFile = Form.Services.FormadeV3Action.ResolveLegacyCrTaxonomyForLoad(ConfigFile);
            if (!string.IsNullOrWhiteSpace(ConfigFile.CustomQssPath))
            {
                var resolvedPath = Form.Services.FormadeV3Action.ResolveAssetText(ConfigFile, ConfigFile.CustomQssPath);
                // A custom QSS path is accepted only when the resolved file exists and its path
                // starts with the config's DocumentFolder, ignoring case. Otherwise the custom
                // path is cleared and the default skin is used.
                bool customValid = System.IO.File.Exists(resolvedPath) &&
                                   resolvedPath.StartsWith(ConfigFile.DocumentFolder, StringComparison.OrdinalIgnoreCase);
                if (!customValid)
                {
                    AppLog.Warn($"[Config] 自定义 QSS 路径无效: {ConfigFile.CustomQssPath}, 回退到默认: {Resource.QssPath}");
                    ConfigFile.CustomQssPath = null;
                }
            }
            // Removes merged dictionaries whose source contains 'Form/Resource/Style/' before a
            // skin is applied, so skins do not pile up.
            System.Windows.Application.Current?.Resources?
                .MergedDictionaries?.OfType<ResourceDictionary>()
                .Where(x => x.Source?.OriginalString?.IndexOf("Form/Resource/Style/", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList().ForEach(d => ControlHelper.RemoveResourceDictionary(d.Source.OriginalString));
            if (!string.IsNullOrWhiteSpace(ConfigFile.CustomQssPath))
            {
                ControlHelper.UseCustomSkins(ConfigFile.CustomQssPath);
                Form.Services.NoteColorHelper.LoadScheme(ConfigFile.CustomQssPath);
            }
            else
            {
                ControlHelper.UseCustomSkins(Resource.QssPath);
                Form.Services.NoteColorHelper.LoadDefaultScheme();
            }
            // Preferences load and the cht rendering runs last, using the final ConfigFile.
            Form.Services.PoetPreferences.Load(ConfigFile);
            Form.Services.PoetXmlChtProjector.EnsureRenderedFromXml();
        }

        /// <summary>
        /// 保存配置参数
        /// </summary>
        public void SaveConfigFile()
        {
            // Starts from the reference config on disk, not the in-memory ConfigFile, so every
            // setting except the four copied here comes from that file. The user config file is
            // deleted before the save.
            ConfigFile = ConfigFile.Load(ReferencePaths.ConfigFileReference);
            ConfigFile.IsShowAttributes = DrawingType;
            ConfigFile.EquipmentLayer = AttrSource;
            ConfigFile.CabinetSheets = pageType;
            ConfigFile.Common = IOallocationMethod;

            if (File.Exists(ReferencePaths.ConfigFile)) File.Delete(ReferencePaths.ConfigFile);
            ConfigFile.Save();
        }
        #endregion

        #region 创建工程文件
        /// <summary>
        /// 创建工程
        /// </summary>
        /// <param name="name">工程名字</param>
        /// <param name="save">保存路径</param>
        /// <param name="template">图纸模板</param>
        /// <param name="project">EPlan 工程</param>
        public void CreateFile(string name, string save, string template, Eplan.EplApi.DataModel.Project project)
        {
            // Builds a FormProject from the EPLAN project, the config, the template source, the
            // save folder and the name. It saves it, takes over its TemplateRoot and path, runs
            // Load and binds the current page. When the config holds a CabinetSheets value, the
            // side menu switches to the index resolved from the project's PageType; a negative
            // index means no match. Any exception shows a warning and leaves the earlier
            // assignments in place.
            try
            {
            // The EPLAN project is the open one, so closing it (as a rename does) reaches it.
            EPLAN.EPLAN.Project = project;
            FormProject = new FormProject().ToProject(project, ConfigFile, ReferencePaths.TemplatesSource, save, name);
            if (GlobalVariableHelper.CurrentFormProject != null) GlobalVariableHelper.CurrentFormProject = FormProject;
            FormProject.Save(FormProject.Path);

            TemplateRoot = FormProject.TemplateRoot;
            ProjectFilePath = FormProject.Path;

            Load();
            Bind(ReflectionHelper.CreateInstance(Tab, "Form.Page"));

                var sideMenu = UserControl.Get("SideMenu").Model as Form.Page.SideMenu.SideMenuViewModel;
                var lastPageType = ConfigFile?.CabinetSheets;
                var projectPageType = FormProject?.PageType;
                if (!string.IsNullOrWhiteSpace(lastPageType))
                {
                    var menuPageType = ResolvePageTypeFromProject(projectPageType, ConfigFile);
                    if (menuPageType >= 0)
                        sideMenu.SetPage(menuPageType);
                }
            }
            catch (Exception ex)
            {
                HandyControl.Controls.MessageBox.Show(
                    $"创建工程失败：\r\n{ex.Message}",
                    "创建异常",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 加载工程文件
        /// </summary>
        public async void LoadProject()
        {
            // A cancelled file choice returns at once here. The file is loaded on a pool thread
            // while the loading dialog shows, and the dialog's callback loads it again if invoked.
            string path = OpenChoose(".ckt");
            if (string.IsNullOrWhiteSpace(path)) return;
            AppLog.Info($"[Project] Load path={path}");
            LoadProjectDialog loading = new LoadProjectDialog(() =>
                {
                    FormProject = FormProject.Load(path);
                });
            loading.Show();
            // 在后台线程异步加载工程文件
            FormProject loaded = await Task.Run(() => FormProject.Load(path));
            //  关闭弹窗后再跳转界面 以免出现黑屏
            loading.Close();
            // A file that does not load leaves the open project as it was.
            if (loaded == null) return;
            FormProject = loaded;

            if (FormProject != null)
            {
                // Missing paths are reported; the project then opens as usual.
                InterceptMissingProjectForLoad(FormProject, null);
                ProjectFilePath = path;
                try { FormProject.LastOpenedAt = DateTime.Now; } catch { }
                try { FormProject.Save(FormProject.Path); } catch { }
            }

            // Load runs only when ProjectFilePath names an existing file. Command enablement and
            // the first-page preselection follow on every path that gets this far.
            if (!string.IsNullOrWhiteSpace(ProjectFilePath) && File.Exists(ProjectFilePath)) Load();
            Form.Page.CommandTab.CommandTabControl.RefreshEnabledByPage();
            PreSelectFirstPageForCommands();
            Bind(ReflectionHelper.CreateInstance(Tab, "Form.Page"));
        }

        #endregion

        #region 修改和保存工程文件
        /// <summary>保存工程：失败时回滚并弹框。</summary>
        /// <returns>false 表示保存过程中发生异常，已自动回滚到保存前状态；调用方需据此中断后续操作</returns>
        public bool SaveProjectOrRollback(List<Sheet> beforeSheets, string what, bool forceBatchConfirm = false)
            => SaveProjectOrRollback(beforeSheets, what, forceBatchConfirm, null);

        /// <summary>保存工程，同时写入给定的变量定义。</summary>
        public bool SaveProjectOrRollback(List<Sheet> beforeSheets, string what, bool forceBatchConfirm, IEnumerable<GlobalVariableDef> craftVariableDefs)
        {
            // On failure (SaveProject throwing or returning false) the sheet list is restored from
            // beforeSheets when one is given, a warning is shown, and false is returned.
            // forceBatchConfirm adds a completion message after a successful save. The snapshot
            // is no batch of new sheets, so the save itself is a plain one.
            bool saved;
            try { saved = SaveProject(null, craftVariableDefs); }
            catch (Exception ex) { AppLog.Error("[Save] " + what, ex); saved = false; }
            if (!saved)
            {
                if (FormProject != null && beforeSheets != null) FormProject.Sheets = beforeSheets;
                HandyControl.Controls.MessageBox.Show("保存过程中发生异常，已回滚到保存前状态", "保存异常",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                AppLog.Error("[Save] Project save failed and rolled back");
                return false;
            }
            if (forceBatchConfirm) HandyControl.Controls.MessageBox.Show("保存完成", "完成", MessageBoxButton.OK);
            return true;
        }

        /// <summary>保存FormProject到文件并同步chart文件</summary>
        /// <param name="batchNewSheets">批量新建的图纸；null 表示普通保存。</param>
        public bool SaveProject(List<Sheet> batchNewSheets = null)
            => SaveProject(batchNewSheets, null);

        /// <summary>保存FormProject，并在保存前写入给定的变量定义。</summary>
        /// <param name="batchNewSheets">批量新建的图纸；null 表示普通保存。</param>
        /// <param name="craftVariableDefs">需写入参数文件的变量定义。</param>
        public bool SaveProject(List<Sheet> batchNewSheets, IEnumerable<GlobalVariableDef> craftVariableDefs)
        {
            // Saves in a fixed order: the optional parameter file from the given definitions, the
            // chart (cht) sync against a snapshot of the current sheets, the project file, and
            // finally the config through SaveConfigFile. A project without a path is saved with
            // null after Sheets is made non-null, and nothing else runs.
            if (GlobalVariableHelper.CurrentFormProject != null) GlobalVariableHelper.CurrentFormProject = FormProject;
            if (string.IsNullOrWhiteSpace(FormProject?.Path))
            {
                if (FormProject != null && FormProject.Sheets == null)
                    FormProject.Sheets = new Chart.SegregationList<Sheet>(new List<Sheet>());
                if (FormProject != null) FormProject.Save(null);
                return true;
            }
            AppLog.Info($"[Save] Save path={FormProject.Path}");
            // 先写入参数文件，再保存工程文件
            if (craftVariableDefs != null)
            {
                // Definitions are copied with their formulas canonicalised. A string DefaultValue
                // is replaced only when CanonicalizeFormula changes it, and every string list item
                // is canonicalised. The text is written as UTF-8 with a byte order mark, and the
                // target folder is created if needed. Any failure is logged, and the save
                // continues.
                try
                {
                    // 写文件前先规范化公式中的标识符
                    var canonDefs = ((Func<IEnumerable<GlobalVariableDef>, IEnumerable<GlobalVariableDef>>)(src =>
                    {
                        return src?.Where(v => v != null).Select(v => new GlobalVariableDef
                        {
                            Name = v.Name,
                            Description = v.Description,
                            Type = v.Type,
                            Value = v.Value is string text
                                ? (CanonicalizeFormula(text) is string canon && !string.Equals(canon, text, StringComparison.Ordinal) ? canon : v.Value)
                                : v.Value,
                            Items = v.Items?.Select(it => it is string itemText
                                ? CanonicalizeFormula(itemText)
                                : it).ToList()
                        });
                    }))(craftVariableDefs);
                    // A null baseline path skips writing the parameter file.
                    string paramPath = ParameterImportPaths.BaselineFile;
                    if (paramPath != null)
                    {
                        var loader = new ParameterDefinitionFile();
                        var text = loader.WriteParameterText(paramPath, canonDefs);
                        var targetDir = Path.GetDirectoryName(ReferencePaths.EplanParameterFile);
                        if (!string.IsNullOrWhiteSpace(targetDir) && !Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
                        File.WriteAllText(ReferencePaths.EplanParameterFile, text, new System.Text.UTF8Encoding(true));
                    }
                }
                catch (Exception writeEx)
                {
                    AppLog.Warn($"[Save] 写 A9 WATCH XML 失败 (存盘继续): {writeEx.Message}");
                }
            }

            // 以保存前的图纸为基准同步 cht
            var prevSheetsClone = (FormProject.Sheets ?? Enumerable.Empty<Sheet>()).ToList();

            // cht 同步必须在 FormProject.Save() 之前完成
            {
                // The directory cache is cleared before the project folder is created and the
                // paths below are checked.
                Form.Services.DirectoryUtil.ClearCache();
                try { Form.Services.DirectoryUtil.CreateDirectory(Path.GetDirectoryName(FormProject.Path)); } catch { }
                try
                {
                    // ChtRootPath is updated from the canonical chart path. A blank path, or one
                    // ending in 'cht', falls back to the project path. The folder two levels up,
                    // if it exists, gives its parent as the new root. Example:
                    // 'D:\Root\cht\Proj\x.cht' gives the folder 'D:\Root\cht' and the root
                    // 'D:\Root'. Errors leave the old value.
                    var chtBasePath = Form.Services.ChartPaths.CanonPath(
                        0, FormProject.Path, FormProject.ChtRootPath, ConfigFile?.ChtRootPath);
                    if (string.IsNullOrWhiteSpace(chtBasePath) || chtBasePath.EndsWith(Path.DirectorySeparatorChar + "cht") || chtBasePath.EndsWith("cht" + Path.DirectorySeparatorChar))
                        chtBasePath = FormProject.Path;
                    var chtDir = Path.GetDirectoryName(Path.GetDirectoryName(chtBasePath));
                    if (string.IsNullOrWhiteSpace(chtDir))
                        chtDir = Path.GetDirectoryName(chtBasePath);
                    if (!string.IsNullOrWhiteSpace(chtDir) && Directory.Exists(chtDir))
                        FormProject.ChtRootPath = Path.GetDirectoryName(chtDir);
                }
                catch { }
                // The chart file path is resolved from the macro paths in the snapshot, with the
                // project and config roots as fallbacks, and then normalised.
                string elkPath = FormProject.Path;
                // 根据已绑定的宏路径推断 cht 根；没有依据时回退到 FormProject.ChtRootPath
                string chtFilePathForLoad = Form.EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(
                    prevSheetsClone,
                    FormProject.ChtRootPath,
                    ConfigFile?.ChtRootPath);
                string chtFilePath = Form.Services.ChartPaths.CanonPath(
                    0, elkPath, chtFilePathForLoad, ConfigFile?.ChtRootPath);
                try { chtFilePath = ChartDirectoryLayout.NormalizeChtDir(chtFilePath); } catch { }
                // FormProject.ChtRootPath 可能已过期：依次尝试无文件夹与文件夹两种布局
                if (string.IsNullOrWhiteSpace(chtFilePath) || !File.Exists(chtFilePath))
                {
                    var fallbackFolderless = Form.Services.ChartPaths.GetPath(
                        Form.Services.ChartPaths.ToFolderless(elkPath, FormProject.ChtRootPath));
                    if (string.IsNullOrWhiteSpace(fallbackFolderless) || !File.Exists(fallbackFolderless))
                    {
                        var fallbackFolder = Form.Services.ChartPaths.GetPath(
                            Form.Services.ChartPaths.ToFolder(elkPath, FormProject.ChtRootPath));
                        if (!string.IsNullOrWhiteSpace(fallbackFolder) && File.Exists(fallbackFolder))
                            chtFilePath = fallbackFolder;
                    }
                    else
                        chtFilePath = fallbackFolderless;
                    try { chtFilePath = ChartDirectoryLayout.NormalizeChtDir(chtFilePath); } catch { }
                }
                // Without an existing chart file only a warning is logged. The project and the
                // config are still saved.
                if (string.IsNullOrWhiteSpace(chtFilePath) || !File.Exists(chtFilePath))
                    AppLog.Warn($"[Save] cht 未同步 chtFilePath 为空或文件不存在: '{chtFilePath}'");
                if (!string.IsNullOrWhiteSpace(chtFilePath) && File.Exists(chtFilePath))
                {
                    try
                    {
                        AppLog.Info($"[Cht] 同步 = {chtFilePath}, 业务县 = {prevSheetsClone.Count}");
                        // An existing chart whose loaded Path is blank is replaced by a new chart
                        // at that path; otherwise the loaded chart is used. SyncWithSheets
                        // receives the snapshot taken before the save and whether this is a batch
                        // creation.
                        var cht = File.Exists(chtFilePath) ? (string.IsNullOrWhiteSpace(Chart.Load(chtFilePath).Path) ? Chart.New(true, chtFilePath) : Chart.Load(chtFilePath)) : Chart.New(true, chtFilePath);
                        cht.SyncWithSheets(prevSheetsClone, batchNewSheets != null, FormProject.Path);

                        var bindablePlcCount = 0;
                        {
                            // Collects the distinct trimmed PLCNumber values. Binding runs only
                            // when some modular has a PLCNumber, a bind source exists (the chart's
                            // own file, or else the project's ConfigPath), and the list is not
                            // empty. The chart is then saved with a single marker ImportData.
                            var newNames = prevSheetsClone.SelectMany(s => s.Columns ?? Enumerable.Empty<Modular.Column>())
                                .SelectMany(c => c.Modulars ?? Enumerable.Empty<Modular>())
                                .Select(m => m.PLCNumber ?? "").Where(p => !string.IsNullOrWhiteSpace(p))
                                .Select(p => p.Trim()).Distinct().ToList();
                            var bindPath = File.Exists(cht.Path) ? cht.Path
                                : (!string.IsNullOrWhiteSpace(FormProject.ConfigPath) && File.Exists(FormProject.ConfigPath) ? FormProject.ConfigPath : null);
                            AppLog.Info($"[Bind] baseSheets={prevSheetsClone.Count}, newNames={newNames.Count}, bindPath={bindPath}");
                            foreach (var sheet in prevSheetsClone ?? new System.Collections.Generic.List<Form.Model.Sheet>())
                            foreach (var col in sheet?.Columns ?? new System.Collections.Generic.List<Modular.Column>())
                            foreach (var modular in col?.Modulars ?? new System.Collections.Generic.List<Modular>())
                            {
                                if (string.IsNullOrWhiteSpace(modular.PLCNumber)) continue;
                                bindablePlcCount++;
                            }
                            AppLog.Info($"[Bind] 可绑定 PLC 总数={bindablePlcCount}");
                            if (bindablePlcCount > 0 && bindPath != null && File.Exists(bindPath) && newNames.Count > 0)
                            {
                                cht.BindMarkedDDPositions(bindPath, newNames);
                                cht.Save(chtFilePath, new List<dorsaRio.Model.ImportData>
                                {
                                    new dorsaRio.Model.ImportData { Desc = "Save - Bind PLC positions" }
                                });
                            }
                            else
                            {
                                AppLog.Warn($"[Bind] 未绑P：count={bindablePlcCount}, bindPath={bindPath}, exists={bindPath != null && File.Exists(bindPath)}, names={newNames.Count}");
                            }
                        }

                        // When the project folder holds an .elk file, every '*tb.xml' file below
                        // it is read in parallel, using the half-CPU worker count. A PLC whose
                        // FilePath equals the file's FunctionText, and whose file's
                        // ManagingProject is that .elk file name, gives its modular the file's
                        // base name as PLCNumber. A failure on one file is ignored.
                        var projectDir = Path.GetDirectoryName(elkPath);
                        var elkFile = Directory.GetFiles(projectDir ?? "", "*.elk").FirstOrDefault();
                        if (!string.IsNullOrEmpty(elkFile) && File.Exists(elkFile))
                        {
                            Parallel.ForEach(Directory.GetFiles(projectDir ?? "", "*tb.xml", SearchOption.AllDirectories),
                                               new ParallelOptions { MaxDegreeOfParallelism = PreferencesProvider.GetOrDefault().HalfCpuWorkerCount }, filePath =>
                                               {
                                                   try
                                                   {
                                                       var plcData = PLCFileService.ReadAsPLCData(filePath);
                                                       foreach (var sheet in prevSheetsClone)
                                                           foreach (var col in sheet.Columns)
                                                               foreach (var modular in col.Modulars)
                                                                   modular.EachPLCs(p =>
                                                                   {
                                                                       if (plcData.FunctionText == p.ToPLCAttribute().FilePath?.AbsolutePath
                                                                        && plcData.ManagingProject == Path.GetFileName(elkFile))
                                                                           modular.ToModularAttribute().PLCNumber = Path.GetFileNameWithoutExtension(filePath);
                                                                   });
                                                   }
                                                   catch
                                                   {
                                                   }
                                               });
                        }
                    }
                    catch (Exception syncEx) { AppLog.Warn($"业务取数盘同步异常 (保存继续): {syncEx.Message}"); }

                    {
                        AppLog.Info("[Save] cht 文件同步完成");
                    }
                }
            }

            // The project file is written only after the chart sync has finished or failed, and
            // before the config is saved.
            FormProject.Save(FormProject.Path);

            SaveConfigFile();
            // A batch creation saves the project once more after the config has been written.
            // Errors in that save are ignored.
            if (batchNewSheets != null && batchNewSheets.Count > 0) try { FormProject.Save(FormProject.Path); } catch { }
            return true;
        }
        #endregion

        #endregion

        public void SelectedInterrupt(string IdentifierItemPostive, string Postive, string IdentifierItemNegative, string Negative, string No)
        {
            MacroModel macro = SelectedMacro();
            if (macro == null) return;
            macro.PostiveIdentifier = Postive;
            macro.NegativeIdentifier = Negative;
            macro.IdentifierNo = No;
            PersistFormProject();
        }

        private sealed class RenameWork
        {
            public string NewName;
            public string NewTemplate;
            public string NewPath;
            public string NewChtRoot;
            public string NormalizedNew;
            public string NormalizedChtRoot;
            public bool RootChanged;
            public bool ChtRootChanged;
            public bool NeedRefresh;
            public string OldName;
            public string OldTemplate;
            public string OldPath;
            public string OldMacroRoot;
            public string OldChtRoot;
            public List<MacroModel> AllMacros;
            public List<string> OldAbsPaths;
            public List<Sheet> ChtSheets;
            public List<string> OldChtPaths;
        }

        private sealed class VarRef
        {
            public Sheet Sheet;
            public string ControlName;
            public VarStructureGrouper.RefKind Kind;
            public string MacroFilePath;
            public string TextValue;
        }
    }
}
