/*
 * Describes one sheet to generate: its naming and location codes, page group and count, I/O
 * allocation and rule settings, template choice, terminal block parameters and control groups. The
 * JSON attributes control how it is stored with Newtonsoft.Json.
 */
using dorsaRio.Model;
using dorsaRio.Util;
using Newtonsoft.Json;
using PropertyChanged;
using Stylet;
using System.Collections.Generic;
using System.Linq;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class Sheet
    {
        public string SheetName { get; set; }
        public string SheetNo { get; set; }
        public int No { get; set; } // 图纸固有序号（图表行按此对应）
        public string PageSeq { get; set; } // 页序
        public string Gnfp { get; set; }
        public string Gcdh { get; set; }
        public string Wzdh { get; set; }
        public string PageGroup { get; set; } // 页组名称
        public int PageType { get; set; } // 行程类型
        public int PageCount { get; set; } // 页数

        public string IOallocationMethod {  get; set; } // 分配方式
        public string DrawingType { get; set; } // 原理图/接线图模板类型

        public string DevNo { get; set; } // 点位代号
        public string Zone { get; set; } // 区域
        public string SelectedTemplate { get; set; } // 模板相对路径
        public string TemplateSelected { get; set; } // 模板层级 Id
        public int AllocationMethod { get; set; } // 分配方式编号
        public string ArrangementCab { get; set; } // 柜体排列

        // 图纸内容：列（含模块）、竖线、模块与四段/三段标题
        public List<Modular.Column> Columns { get; set; } = new List<Modular.Column>();
        public List<double> VerticalLines { get; set; } = new List<double>();
        public List<Modular> Modulars { get; set; } = new List<Modular>();
        public List<string> FourPartColors { get; set; } = new List<string>();
        public List<string> ThreePartColors { get; set; } = new List<string>();
        public string[] FourPartNames { get; set; } = new string[4];
        public string[] ThreePartNames { get; set; } = new string[3];
        public bool FourPartIsShow { get; set; }
        public bool ThreePartIsShow { get; set; }
        public bool InstallationLocationIsShow { get; set; }

        // 计数控件按名称取值
        public int Separator_Width_Px { get; set; } // 分隔线宽度
        public string LoopGroupAccess { get; set; } // 回路组权限
        public int ReservedWidth { get; set; } // 代宽
        public string SheetAccess { get; set; } // 图纸权限

        // 结构标识与表头
        public string DesignationExtended { get; set; }
        public string CrossReferenceExtended { get; set; }
        public string BiaoTou { get; set; }
        public string ZhanWei { get; set; }
        public string L1 { get; set; }
        public string L2 { get; set; }
        public string L3 { get; set; }
        public string Sheet1from { get; set; }

        [JsonIgnore]
        public Chart.Row ChartView { get; set; } // 图表中对应的四段行

        public string IORule { get; set; } // 点位规则
        public string IOSour { get; set; } // 源数据来源

        // 模板配置
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SourceChtPath { get; set; } // 固定图框源图路径（CHT）


        /// <summary>
        /// This has no initializer, so it stays null until it is assigned or deserialized.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TerminalBlockInfo { get; set; } // 端子排列型参数（来自DB的Terminal行）

        public BindableCollection<GroupModel> Controls { get; set; }

        // 宏文件中读出的控件（取自本页的表单控件，按宏分组）与表格几何值引用
        [JsonIgnore]
        public List<List<MarcoControl>> MarcoList => FlattenGroups(Controls).OfType<SaveControl>().GroupBy(sc => sc.MacroFilePath)
            .Select(g => g.Select(sc => new MarcoControl { Name = sc.Name, Type = sc.ComponentType, Text = sc.TextValue,
                SelectText = sc.BoundGlobalVar, SelectTag = sc.SelectTag, MacroFilePath = sc.MacroFilePath }).ToList())
            .ToList();
        public List<MarcoReference> MarcoReferenceList { get; set; } = new List<MarcoReference>();

        /// <summary>
        /// A fresh sheet of project: the next free No and page number, its groups copied from the
        /// design tree. It is not added to the project.
        /// </summary>
        public Sheet New(TemplateRootModel templateRoot, ConfigFile config, FormProject project)
        {
            var sheets = project?.Sheets ?? new Chart.SegregationList<Sheet>();
            No = sheets.Select(x => x.No).DefaultIfEmpty(0).Max() + 1;
            SheetNo = (sheets.Select(x => int.TryParse(x.SheetNo, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
            PageSeq = sheets.Count.ToString();
            SheetName = $"Page-{No}";
            PageCount = 1;
            DrawingType = project?.DrawingType ?? templateRoot?.DrawingType;
            IOallocationMethod = templateRoot?.IOallocationMethod;
            Controls = templateRoot?.Groups == null
                ? new BindableCollection<GroupModel>()
                : JsonConvert.DeserializeObject<BindableCollection<GroupModel>>(JsonConvert.SerializeObject(templateRoot.Groups));
            return this;
        }

        /// <summary>Places the imported row as a modular in a column of its own.</summary>
        public void AddModular(ImportData data)
        {
            var modular = new Modular(data);
            Modulars.Add(modular);
            Columns.Add(new Modular.Column { Modulars = { modular } });
        }

        /// <summary>The groups and every group nested in them, each before its children.</summary>
        public static IEnumerable<GroupModel> FlattenGroups(IEnumerable<GroupModel> groups) =>
            (groups ?? Enumerable.Empty<GroupModel>()).Where(g => g != null).SelectMany(g => new[] { g }.Concat(FlattenGroups(g.Controls)));

        /// <summary>Identifies this sheet within its project, also across copies.</summary>
        public string GetPageToken() => No.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// 获取页码
        /// </summary>
        /// <returns>页码</returns>
        public int GetIndex()
        {
            // This parses PageGroup, not SheetNo. "3" gives 3, while null or "A1" fail to parse
            // and return 0.
            if (int.TryParse(PageGroup, out int res))
            {
                return res;
            }
            return default;
        }
    }
}
