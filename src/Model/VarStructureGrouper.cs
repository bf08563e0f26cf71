/*
 * Walks every sheet of a FormProject and turns each variable use into a VarRefDetail that records
 * the name, the kind of use, the sheet, the macro file, the control and the formula text. Control
 * references come from each macro control's text placeholders, from its SelectText and, for count
 * controls, from its SelectTag; table references come from confirmed, refreshable reference
 * entries whose formulas are parsed for names. GroupByVar buckets the details by variable name
 * ignoring case, and StructKey joins a sheet's type and name, giving "/" for a null sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorsaRio.Model;
using dorsaRio.Util;

namespace Form.Model
{
    // ---- 变量引用扫描 + 结构分组 ----
    public class VarStructureGrouper
    {
        // GlobalVariable.Type 的取值
        public const string TYPE_STRING = nameof(VariableType.STRING);
        public const string TYPE_LIST = nameof(VariableType.LIST);

        // 引用种类
        public enum RefKind { Text, Dropdown, Count }

        // 一次引用的完整来源信息
        public sealed class VarRefDetail
        {
            public string VarName;
            public RefKind Kind;
            public Sheet Sheet;
            public string MacroFilePath;    // 控件所在宏文件（相对库根）
            public string ControlName;      // Eplan 控件名
            public string Formula;          // 原始公式或控件文本
        }

        // 收集所有引用，保留来源 sheet 与控件信息
        public static List<VarRefDetail> CollectAllRefs(FormProject project)
        {
            var refs = new List<VarRefDetail>();
            foreach (Sheet sheet in project.Sheets)
            {
                // 类型 1：控件文本占位符
                foreach (List<MarcoControl> macroGroup in sheet.MarcoList)
                {
                    foreach (MarcoControl mc in macroGroup)
                    {
                        // A control with no macro path gives no references at all, not even its
                        // dropdown or count references.
                        if (string.IsNullOrWhiteSpace(mc.MacroFilePath))
                        {
                            continue;
                        }
                        // Each placeholder name becomes one Text reference, so a name used twice
                        // in one control gives two entries.
                        foreach (string varName in mc.GetOriginValueList())
                        {
                            refs.Add(new VarRefDetail
                            {
                                VarName = varName,
                                Kind = RefKind.Text,
                                Sheet = sheet,
                                MacroFilePath = mc.MacroFilePath,
                                ControlName = mc.Name,
                                Formula = mc.Text
                            });
                        }

                        // XDropDown 的 SelectText
                        if (!string.IsNullOrWhiteSpace(mc.SelectText))
                        {
                            // SelectText is taken as a variable name just as it stands, with no
                            // parsing.
                            refs.Add(new VarRefDetail
                            {
                                VarName = mc.SelectText,
                                Kind = RefKind.Dropdown,
                                Sheet = sheet,
                                MacroFilePath = mc.MacroFilePath,
                                ControlName = mc.Name,
                                Formula = mc.SelectText
                            });
                        }

                        // XCount 的计数名
                        if (mc.Type == MarcoOperation.CountType
                            && !string.IsNullOrWhiteSpace(mc.SelectTag))
                        {
                            // The variable name gets the count prefix, while Formula keeps the
                            // bare tag; for example, the tag "N" is stored as the prefix followed
                            // by "N".
                            refs.Add(new VarRefDetail
                            {
                                VarName = MarcoOperation.CountControlNamePrefix + mc.SelectTag,
                                Kind = RefKind.Count,
                                Sheet = sheet,
                                MacroFilePath = mc.MacroFilePath,
                                ControlName = mc.Name,
                                Formula = mc.SelectTag
                            });
                        }
                    }
                }

                // 类型 2：表格几何值公式
                foreach (var refData in sheet.MarcoReferenceList)
                {
                    // 不可按全局变量刷新或未确认的跳过
                    if (!refData.CanRefreshByGlobalVariable || !refData.IsConfirmed)
                    {
                        // These entries add no references at all, even when their formulas name
                        // variables.
                        continue;
                    }
                    // TrimStart removes every leading PrefixChar, not just one, and Formula stores
                    // this trimmed text.
                    string formula = refData.GetCommonPropertyValue
                        .TrimStart(MarcoOperation.PrefixChar);
                    foreach (string varName in VariableStore.ExtractVariableNames(formula))
                    {
                        refs.Add(new VarRefDetail
                        {
                            VarName = varName,
                            Kind = RefKind.Text,
                            Sheet = sheet,
                            MacroFilePath = refData.MacroPath,
                            ControlName = refData.MacroName,
                            Formula = formula
                        });
                    }
                }
            }
            return refs;
        }

        // 按 (变量名) 去重分组
        public static Dictionary<string, List<VarRefDetail>> GroupByVar(FormProject project)
        {
            var refs = CollectAllRefs(project);

            // Keys compare ignoring case, so "Len" and "LEN" share one list, keyed by whichever
            // spelling came first.
            var grouped = new Dictionary<string, List<VarRefDetail>>(StringComparer.OrdinalIgnoreCase);
            foreach (VarRefDetail r in refs)
            {
                if (!grouped.ContainsKey(r.VarName))
                {
                    grouped[r.VarName] = new List<VarRefDetail>();
                }
                grouped[r.VarName].Add(r);
            }
            return grouped;
        }

        // 按变量名分组引用；工程中没有任何引用的变量逐个放进 StructNode.KeyUnused 组
        public Dictionary<string, List<VarRefDetail>> GroupByRef(FormProject project)
        {
            var grouped = GroupByVar(project);
            var unused = (project.GlobalVariables ?? Enumerable.Empty<GlobalVariable>())
                .Where(v => !string.IsNullOrEmpty(v?.Name) && !grouped.ContainsKey(v.Name))
                .Select(v => new VarRefDetail { VarName = v.Name })
                .ToList();
            grouped[Form.Page.VarManager.StructNode.KeyUnused] = unused;
            return grouped;
        }

        // 变量名 → 其引用出现的结构键集合（不含未使用组）
        public static Dictionary<string, HashSet<string>> BuildVarStructMap(Dictionary<string, List<VarRefDetail>> refsByVar)
        {
            var map = new Dictionary<string, HashSet<string>>(refsByVar.Comparer);
            foreach (var kv in refsByVar)
            {
                if (kv.Key == Form.Page.VarManager.StructNode.KeyUnused) continue;
                map[kv.Key] = new HashSet<string>(kv.Value.Select(r => StructKey(r.Sheet)));
            }
            return map;
        }

        // 按结构分组排列一个变量的引用：同一结构键的引用相邻，结构内按控件名
        public static List<VarRefDetail> Build(IEnumerable<VarRefDetail> refs) =>
            (refs ?? Enumerable.Empty<VarRefDetail>())
                .OrderBy(r => StructKey(r.Sheet), StringComparer.Ordinal)
                .ThenBy(r => r.ControlName ?? "", StringComparer.Ordinal)
                .ToList();

        // 近似结构键（种类/名称）
        public static string StructKey(Sheet s) =>
            (s?.DrawingType ?? "") + "/" + (s?.SheetName ?? "");
    }
}
