/*
 * Drives ReconcilePlan from classification through to changes in the project. Items classifies
 * references with case-insensitive sets and builds ReconcileItems with per-name macro sources.
 * Apply then writes the chosen actions into GlobalVariables and ReconciledMacroVars, calling a
 * delegate to pick among existing candidates for the Same action. A final test round-trips a
 * converted definition through MacroValueStore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Form.Model;
using Form.Page.ReconcileVariables;
using Xunit;

namespace Form.Tests
{
    public class ReconcilePlanTests
    {
        private static readonly StringComparer IgnoreCase = StringComparer.OrdinalIgnoreCase;

        private static FormProject Project(params string[] names)
        {
            var project = new FormProject();
            foreach (string n in names) project.GlobalVariables.Add(new GlobalVariable { Name = n });
            return project;
        }

        private static List<ReconcileItem> Items(FormProject project, string[] refs, List<GlobalVariableDef> lib, params string[] confirmed)
        {
            // The confirmed names serve as Classify's done set and are also preloaded into
            // ReconciledMacroVars, as if a project had confirmed them earlier.
            var done = new HashSet<string>(confirmed, IgnoreCase);
            project.ReconciledMacroVars.AddRange(confirmed);
            var classified = ReconcileLogic.Classify(refs, new HashSet<string>(project.GlobalVariables.Select(v => v.Name), IgnoreCase),
                new HashSet<string>(lib.Select(d => d.Name), IgnoreCase), done);
            // Each reference's MacroFilePath is "m/" plus its name, so W's item is expected to
            // show Source "m/W".
            var details = refs.Select(r => new VarStructureGrouper.VarRefDetail { VarName = r, MacroFilePath = "m/" + r });
            return ReconcilePlan.BuildItems(classified, details, done, lib);
        }

        [Fact]
        public void CreateDifferentAndCancel_FillTheTableAndConfirmedNames_ConfirmedNamesAreNotAskedAgain()
        {
            var project = Project("Len");
            var lib = new List<GlobalVariableDef> { new GlobalVariableDef { Name = "Ｎ文字W", Description = "宽", Type = "LIST", Items = new List<string> { "a", "b" } } };
            // Done is already confirmed and drops out. W reaches library entry Ｎ文字W through the
            // prefix, defaulting to Create and taking its description.
            var items = Items(project, new[] { "Len", "W", "Cut", "Done" }, lib, "Done");

            Assert.Equal(new[] { "Len", "W", "Cut" }, items.Select(i => i.Name));
            Assert.Equal((true, ReconcileItem.ActionSame), (items[0].IsConflict, items[0].SelectedAction));
            Assert.Equal((false, ReconcileItem.ActionCreate, "宽", "m/W"), (items[1].IsConflict, items[1].SelectedAction, items[1].Description, items[1].Source));
            items[0].SelectedAction = ReconcileItem.ActionDiff;
            items[2].SelectedAction = ReconcileItem.ActionCancel;

            // The picker throws, which shows Apply never asks for a candidate when no item uses
            // Same.
            var defs = ReconcilePlan.Apply(items, "【外部】", project, (i, c) => throw new InvalidOperationException());

            // Diff adds Len_1 with the given description, Create adds Ｎ文字W with the library's list
            // items, and Cancel adds nothing. Only new variables come back as defs, but every
            // handled name, Cancel included, is appended after Done.
            Assert.Equal(new[] { "Len", "Len_1", "Ｎ文字W" }, project.GlobalVariables.Select(v => v.Name));
            Assert.Equal("【外部】", project.GlobalVariables[1].Description);
            Assert.Equal(new[] { "a", "b" }, project.GlobalVariables[2].ListItems);
            Assert.Equal(new[] { "Len_1", "Ｎ文字W" }, defs.Select(d => d.Name));
            Assert.Equal(new[] { "Done", "Len", "W", "Cut" }, project.ReconciledMacroVars);
        }

        [Fact]
        public void Same_KeepsThePickedCandidate_NoPickOrUnknownActionLeavesTheNameUnconfirmed()
        {
            var project = Project("Ｎ文字Len", "LEN", "Other", "X");
            var items = Items(project, new[] { "Len", "Other", "X" }, new List<GlobalVariableDef>());
            items[2].SelectedAction = "?";
            List<string> offered = null;

            // Returning null for Other leaves it unconfirmed. For Len the picker receives both
            // matching variables in table order and picks LEN at index 1.
            var defs = ReconcilePlan.Apply(items, "", project, (i, c) =>
            {
                if (i.Name == "Other") return null;
                offered = c.Select(v => v.Name).ToList();
                return c[1];
            });

            Assert.Equal(new[] { "Ｎ文字Len", "LEN" }, offered);
            // The picked candidate is the only def and no variable is added, so there are still 4.
            // Of Other, X and Len, only Len is confirmed.
            Assert.Equal("LEN", Assert.Single(defs).Name);
            Assert.Equal(new[] { "Len" }, project.ReconciledMacroVars);
            Assert.Equal(4, project.GlobalVariables.Count);
        }

        [Fact]
        public void ToDef_TakesAListVariablesOptionsIntoTheMacroValueLibrary()
        {
            string root = Path.Combine(Path.GetTempPath(), "rp-" + Guid.NewGuid().ToString("N"));
            var mode = new GlobalVariable { Name = "Mode", Type = VarStructureGrouper.TYPE_LIST, ListItems = new List<string> { "A", "B" } };

            // Merge writes into a fresh root with null as the second argument. Load is then
            // expected to return the list options as the definition's Items.
            MacroValueStore.Merge(root, null, new List<GlobalVariableDef> { ReconcilePlan.ToDef(mode) });

            Assert.Equal(new[] { "A", "B" }, Assert.Single(MacroValueStore.Load(root).GlobalVariables).Items);
        }
    }
}
