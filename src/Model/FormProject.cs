/*
 * Holds the state of a form project: its name and template, the two library roots, the project
 * structure, the sheets, the global variables, the variable names confirmed in a past refresh and
 * a case map for variable names. The constructor fills every collection and sets the roots to
 * empty strings, so a new object has no null members, and the roots are left out of the JSON only
 * when null.
 */
using dorsaRio.Model;
using dorsaRio.Util;
using Newtonsoft.Json;
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Form.Model
{
    /// <summary>
    /// The class derives from the EPLAN action context and declares PropertyChanged, but no code
    /// shown here raises that event.
    /// </summary>
    public class FormProject : Eplan.EplApi.ApplicationFramework.ActionCallingContext, INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Template { get; set; }
        public string Path { get; set; }

        // 中文库根目录
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ChtRootPath { get; set; }

        // 宏库根目录
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MacroRootPath { get; set; }
        public BindableCollection<ProjectStructure> ProjectStructure { get; set; }
        public List<Sheet> Sheet { get; set; }

        /// <summary>
        /// Bindable collection, so a bound view sees items being added and removed.
        /// </summary>
        public BindableCollection<GlobalVariable> GlobalVariables { get; set; }

        // 上次刷新 reconcile 已处理（确认）的变量名集合（持久化）。
        public List<string> ReconciledMacroVars { get; set; }

        // UI 变量名大小写 tolerance：canonical case-key -> 权威显示名。
        public Dictionary<string, string> VarCanonicalMap { get; set; }

        // 图纸（按页号排序）
        public Chart.SegregationList<Sheet> Sheets { get; set; }

        [JsonIgnore]
        public IEnumerable<Sheet> GetSheets => Sheets;

        // 设计树、工程内嵌配置与相关文件
        public TemplateRootModel TemplateRoot { get; set; }
        public JObject ConfigData { get; set; }
        public string ConfigPath { get; set; }
        public string ImportPath { get; set; }
        public DateTime? LastOpenedAt { get; set; }

        // 图纸默认设置
        public DrawingStandard DrawingStandard { get; set; }
        public string DrawingType { get; set; }
        public int IOallocationMethod { get; set; }
        public bool IsShowAttributes { get; set; }
        public int InstalltionAttributes { get; set; }
        public string GroupCabinetArrangement { get; set; }
        public string PageType { get; set; }
        public string PageWidth { get; set; }

        // 封面结构编号：其子树决定封面顺序
        public string TotalCoverNo { get; set; }

        // 变量有未保存的修改
        [JsonIgnore]
        public bool IsProjectDirty { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reads a .ckt file; null when it is missing or unreadable.</summary>
        public static FormProject Load(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
            try
            {
                FormProject project = JsonConvert.DeserializeObject<FormProject>(File.ReadAllText(path));
                if (project == null) return null;
                project.Path = path;
                project.Sheets ??= new Chart.SegregationList<Sheet>();
                return project;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the project to path, which becomes its file (Path); with no path there is nowhere
        /// to write.
        /// </summary>
        public void Save(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            Path = path;
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Fills this project for a new EPLAN project: name (as its file name, with .ckt), file in
        /// folder, design tree read from templatesSource, settings, chart root (the configured one,
        /// else the project's folder) and an embedded copy of config, and the design tree's pages.
        /// </summary>
        public FormProject ToProject(Eplan.EplApi.DataModel.Project project, ConfigFile config, string templatesSource, string folder, string name)
        {
            Name = name + ".ckt";
            Path = System.IO.Path.Combine(folder, Name);
            if (File.Exists(templatesSource))
            {
                TemplateRoot = JsonConvert.DeserializeObject<TemplateRootModel>(File.ReadAllText(templatesSource));
            }
            if (config != null)
            {
                ConfigData = JObject.FromObject(config);
                ConfigPath = config.Path;
                DrawingType = config.DrawingType;
                PageType = config.CabinetSheets;
                IOallocationMethod = int.TryParse(config.Common, out int method) ? method : 0;
                IsShowAttributes = bool.TryParse(config.IsShowAttributes, out bool show) && show;
                DrawingStandard = config.ResolveDefaultDrawingStandard();
                ChtRootPath = string.IsNullOrWhiteSpace(config.ChtRootPath)
                    ? System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)) : config.ChtRootPath;
            }
            Sheets = new Chart.SegregationList<Sheet>();
            for (int i = 0; i < (TemplateRoot?.PageCount ?? 0); i++)
            {
                Sheets.AddSorted(new Sheet().New(TemplateRoot, config, this));
            }
            return this;
        }

        /// <summary>
        /// A project holding the sheets on which any of items is placed, by component, parts name
        /// or description; with copy the sheets are independent copies.
        /// </summary>
        public FormProject ConvertFrom(IEnumerable<TreeViewItem> items, bool copy)
        {
            var names = new HashSet<string>(items.Select(x => x.MenuName));
            var sheets = (Sheets ?? Enumerable.Empty<Sheet>()).Where(s => s.Columns.Where(c => c.Enabled)
                .SelectMany(c => c.Modulars).Select(m => m.ToModularAttribute())
                .Any(a => names.Contains(a.ComponentName) || names.Contains(a.PartsName) || names.Contains(a.Description)));
            var result = new FormProject { Name = Name, Path = Path, TemplateRoot = TemplateRoot };
            result.Sheets = new Chart.SegregationList<Sheet>(copy
                ? sheets.Select(s => JsonConvert.DeserializeObject<Sheet>(JsonConvert.SerializeObject(s)))
                : sheets);
            return result;
        }

        /// <summary>The sheet whose page token is token, or null.</summary>
        public Sheet GetByToken(string token) => Sheets?.FirstOrDefault(s => s.GetPageToken() == token);

        public FormProject()
        {
            Name = "dorsaRio-Form";
            Template = "macro";
            // Starts from StringResources.ZeroPath rather than an empty string.
            Path = StringResources.ZeroPath;
            ChtRootPath = string.Empty;
            MacroRootPath = string.Empty;
            ProjectStructure = new BindableCollection<ProjectStructure>();
            Sheet = new List<Sheet>();
            Sheets = new Chart.SegregationList<Sheet>();
            GlobalVariables = new BindableCollection<GlobalVariable>();
            ReconciledMacroVars = new List<string>();
            // Keys compare ignoring case, so "len" and "LEN" reach the same display name.
            VarCanonicalMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
