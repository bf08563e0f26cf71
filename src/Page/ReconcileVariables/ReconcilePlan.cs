/*
 * The plain part of the variable refresh: turns ReconcileLogic.Classify results into the rows of
 * the reconcile dialog, and applies the chosen actions to the project (new variables, confirmed
 * names), returning the definitions to merge into the macro value library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Form.Model;
using Stylet;

namespace Form.Page.ReconcileVariables
{
    public static class ReconcilePlan
    {
        /// <summary>
        /// One row per classified name not yet confirmed: an undefined name offers create / cancel,
        /// a name already in the table offers same / different / cancel. Def is the library's
        /// definition of the name (with or without the "Ｎ文字" prefix), else a bare string one.
        /// </summary>
        public static List<ReconcileItem> BuildItems(IEnumerable<ReconcileLogic.Item> classified,
            IEnumerable<VarStructureGrouper.VarRefDetail> refs, ICollection<string> confirmed, IList<GlobalVariableDef> libDefs)
        {
            var items = new List<ReconcileItem>();
            foreach (ReconcileLogic.Item c in classified.Where(c => !confirmed.Contains(c.Name)))
            {
                bool conflict = c.Kind == ReconcileLogic.Kind.Conflict;
                GlobalVariableDef def = (c.HasLibDef ? libDefs?.FirstOrDefault(d => d != null && IsSameName(d.Name, c.Name)) : null)
                    ?? new GlobalVariableDef { Name = c.Name, Type = VarStructureGrouper.TYPE_STRING };
                items.Add(new ReconcileItem
                {
                    Name = c.Name,
                    Source = string.Join("; ", refs.Where(r => string.Equals(r.VarName, c.Name, StringComparison.OrdinalIgnoreCase))
                        .Select(r => r.MacroFilePath).Distinct()),
                    Description = def.Description,
                    Actions = conflict
                        ? new List<string> { ReconcileItem.ActionSame, ReconcileItem.ActionDiff, ReconcileItem.ActionCancel }
                        : new List<string> { ReconcileItem.ActionCreate, ReconcileItem.ActionCancel },
                    SelectedAction = conflict ? ReconcileItem.ActionSame : ReconcileItem.ActionCreate,
                    IsConflict = conflict,
                    Def = def
                });
            }
            return items;
        }

        /// <summary>
        /// Applies each row's action to project: create adds the row's definition as a variable
        /// (unless the table has that name already); same keeps the table variable pickSame chooses
        /// among those of the row's name (null skips the row); different adds the definition under
        /// a free name with diffPrefix before its description; cancel creates nothing. Each applied
        /// row's name joins ReconciledMacroVars; a row with an unknown action is skipped. Returns
        /// the definitions of the created and kept variables, for MacroValueStore.Merge.
        /// </summary>
        public static List<GlobalVariableDef> Apply(IEnumerable<ReconcileItem> items, string diffPrefix, FormProject project,
            Func<ReconcileItem, List<GlobalVariable>, GlobalVariable> pickSame)
        {
            var defs = new List<GlobalVariableDef>();
            BindableCollection<GlobalVariable> vars = project.GlobalVariables;
            foreach (ReconcileItem item in items)
            {
                GlobalVariableDef def = item.Def ?? new GlobalVariableDef { Name = item.Name, Type = VarStructureGrouper.TYPE_STRING };
                switch (item.SelectedAction)
                {
                    case ReconcileItem.ActionCreate:
                        if (vars.Any(v => string.Equals(v.Name, def.Name, StringComparison.OrdinalIgnoreCase))) break;
                        defs.Add(ToDef(Add(vars, def, def.Name, def.Description)));
                        break;
                    case ReconcileItem.ActionSame:
                        GlobalVariable same = pickSame(item, vars.Where(v => IsSameName(v.Name, item.Name)).ToList());
                        if (same == null) continue;
                        defs.Add(ToDef(same));
                        break;
                    case ReconcileItem.ActionDiff:
                        string name = def.Name;
                        for (int n = 1; vars.Any(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                            name = $"{def.Name}_{n}";
                        defs.Add(ToDef(Add(vars, def, name, diffPrefix + def.Description)));
                        break;
                    case ReconcileItem.ActionCancel:
                        break;
                    default:
                        continue;
                }
                if (!project.ReconciledMacroVars.Contains(item.Name, StringComparer.OrdinalIgnoreCase))
                    project.ReconciledMacroVars.Add(item.Name);
            }
            return defs;
        }

        /// <summary>The library form of a table variable.</summary>
        public static GlobalVariableDef ToDef(GlobalVariable v) => new GlobalVariableDef
        {
            Name = v.Name,
            Description = v.Description,
            Type = v.Type,
            Value = v.Value,
            Items = v.ListItems?.ToList(),
            SelectValue = v.SelectValue
        };

        private static GlobalVariable Add(BindableCollection<GlobalVariable> vars, GlobalVariableDef def, string name, string description)
        {
            var gv = new GlobalVariable
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = name,
                Description = description,
                Type = def.Type ?? VarStructureGrouper.TYPE_STRING,
                Value = def.Value,
                DefaultValue = def.Value,
                ListItems = new List<string>(def.Items ?? new List<string>()),
                SelectValue = def.SelectValue,
                AddedOrder = vars.Count == 0 ? 0 : vars.Max(v => v.AddedOrder) + 1
            };
            vars.Add(gv);
            return gv;
        }

        // 名称相同（忽略大小写），或只差 "Ｎ文字" 前缀（同 ReconcileLogic 的双向 fallback）
        private static bool IsSameName(string a, string b)
        {
            if (a == null || b == null) return false;
            string alt = b.StartsWith("Ｎ文字", StringComparison.Ordinal) ? b.Substring(3) : "Ｎ文字" + b;
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase) || string.Equals(a, alt, StringComparison.OrdinalIgnoreCase);
        }
    }
}
