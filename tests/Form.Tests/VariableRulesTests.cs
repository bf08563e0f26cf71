/*
 * Covers VarStructureGrouper's grouping of references by variable and by sheet structure, and
 * VarNameRules.IsSpecialName. The fixture has two sheets whose text controls reference Len/LEN and
 * Mode, plus three global variables, of which only Spare is unreferenced.
 */
using System.Collections.Generic;
using System.Linq;
using dorsaRio.Model;
using Form.Model;
using Form.Page.VarManager;
using Form.Services;
using Stylet;
using Xunit;

namespace Form.Tests
{
    public class VariableRulesTests
    {
        private static Sheet SheetUsing(string type, string name, params string[] texts)
        {
            // Controls are named in reverse order, so the last text gets c1. Build's order can
            // then be seen to follow control names rather than insertion.
            return new Sheet { DrawingType = type, SheetName = name, Controls = new BindableCollection<GroupModel>(
                texts.Select((t, i) => new SaveControl { Name = "c" + (texts.Length - i), MacroFilePath = "m", TextValue = t })) };
        }

        private static FormProject Project()
        {
            var project = new FormProject();
            project.Sheets.Add(SheetUsing("A", "S2", "{Len}"));
            project.Sheets.Add(SheetUsing("", "S1", "{LEN}", "{Mode}"));
            foreach (var name in new[] { "len", "Spare", "MODE" })
                project.GlobalVariables.Add(new GlobalVariable { Name = name });
            return project;
        }

        [Fact]
        public void GroupByRef_PutsOnlyUnreferencedVariablesUnderUnused()
        {
            var groups = new VarStructureGrouper().GroupByRef(Project());

            // Spare is the only unreferenced variable and sits under KeyUnused with a null sheet.
            // The len bucket gathers both Len and LEN.
            Assert.Equal(new[] { "Spare" }, groups[StructNode.KeyUnused].Select(r => r.VarName));
            Assert.Equal(2, groups["len"].Count);
            Assert.Null(groups[StructNode.KeyUnused][0].Sheet);
        }

        [Fact]
        public void BuildVarStructMap_GivesEachVariablesStructureKeys_WithoutUnused()
        {
            var map = VarStructureGrouper.BuildVarStructMap(new VarStructureGrouper().GroupByRef(Project()));

            // Lookups ignore case, and the keys follow sheet order, A/S2 before /S1. An empty
            // DrawingType leaves a leading slash.
            Assert.Equal(new[] { "A/S2", "/S1" }, map["LEN"]);
            Assert.Equal(new[] { "/S1" }, map["mode"]);
            Assert.False(map.ContainsKey(StructNode.KeyUnused));
        }

        [Fact]
        public void Build_OrdersByStructureThenControl_NullGivesEmpty()
        {
            var refs = VarStructureGrouper.CollectAllRefs(Project());

            var built = VarStructureGrouper.Build(refs);

            // Sorting by structure key ordinally ("/" before "A") and then by control name
            // reverses both the sheet order and each sheet's insertion order.
            Assert.Equal(new[] { "/S1:c1", "/S1:c2", "A/S2:c1" },
                built.Select(r => VarStructureGrouper.StructKey(r.Sheet) + ":" + r.ControlName));
            Assert.Empty(VarStructureGrouper.Build(null));
        }

        [Theory]
        [InlineData("柜1_plcnumber", true)]
        [InlineData("图纸编号2", true)]
        [InlineData("DI", true)]
        [InlineData("DI1", false)]
        [InlineData(" ", false)]
        public void IsSpecialName_RejectsReservedWordsInsideAndReservedSymbols(string name, bool special)
        {
            // The first two names are expected to count as special and " " not to; "DI" counts
            // alone but "DI1" does not.
            Assert.Equal(special, VarNameRules.IsSpecialName(name));
        }
    }
}
