/*
 * Sorts the variable names found by a reference scan against the project's definition table, the
 * library definitions and the names confirmed in an earlier refresh. Each distinct name, compared
 * ignoring case, yields one Item: Conflict when it is in the table or already confirmed, otherwise
 * Undefined, with HasLibDef telling whether the library defines it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Form.Model
{
    // ---- 刷新 reconcile 引擎（单向：EPLAN → 项目文件）----
    public static class ReconcileLogic
    {
        public enum Kind { Undefined, Conflict }

        public class Item
        {
            public string Name;
            public Kind Kind;
            public bool HasLibDef;
        }

        // 纯逻辑：参照名扫描结果 × 既有信源表 → 按 Kind 分桶去重。
        public static List<Item> Classify(IEnumerable<string> referencedNames,
                                          ICollection<string> tableNames,
                                          ICollection<string> libNames,
                                          ICollection<string> confirmedNames)
        {
            // Duplicates are dropped ignoring case, and the spelling seen first is the one kept.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var result = new List<Item>();
            foreach (string r in referencedNames.Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                if (!seen.Add(r)) continue;
                // 名称可能带或不带 "Ｎ文字" 前缀，双向 fallback
                string def = r.StartsWith("Ｎ文字", StringComparison.Ordinal)
                    ? r.Substring(3) : "Ｎ文字" + r;
                bool inTable = tableNames.Contains(r) || tableNames.Contains(def);
                bool inLib = libNames.Contains(r) || libNames.Contains(def);
                // Confirmed names are checked only in the form as referenced, not with the prefix
                // added or removed; each Contains uses that collection's own comparer.
                bool isConflict = inTable || confirmedNames.Contains(r);
                result.Add(new Item
                {
                    Name = r,
                    Kind = isConflict ? Kind.Conflict : Kind.Undefined,
                    HasLibDef = inLib
                });
            }
            return result;
        }
    }
}
