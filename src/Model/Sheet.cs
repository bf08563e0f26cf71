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

        // 宏文件中读出的控件（按宏分组）与表格几何值引用
        public List<List<MarcoControl>> MarcoList { get; set; } = new List<List<MarcoControl>>();
        public List<MarcoReference> MarcoReferenceList { get; set; } = new List<MarcoReference>();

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
