using System.Collections.Generic;
using System.Linq;
using dorsaRio.Util;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class VarStructureGrouperTests
    {
        private static FormProject Project()
        {
            var sheet = new Sheet { SheetName = "S1" };
            sheet.MarcoList.Add(new List<MarcoControl>
            {
                new MarcoControl { Name = "t", MacroFilePath = "m1", Text = "{Len}x{ Width }{LEN}" },
                new MarcoControl { Name = "d", MacroFilePath = "m1", SelectText = "Mode" },
                new MarcoControl { Name = "c", MacroFilePath = "m1", Type = MarcoOperation.CountType, SelectTag = "N" },
                new MarcoControl { Name = "x", Text = "{NoPath}", SelectText = "NoPath" }
            });
            sheet.MarcoReferenceList.AddRange(new[]
            {
                new MarcoReference { MacroPath = "m2", GetCommonPropertyValue = "==len+Height", CanRefreshByGlobalVariable = true, IsConfirmed = true },
                new MarcoReference { GetCommonPropertyValue = "=Unconfirmed", CanRefreshByGlobalVariable = true },
                new MarcoReference { GetCommonPropertyValue = "=Fixed", IsConfirmed = true }
            });
            var project = new FormProject();
            project.Sheet.Add(sheet);
            return project;
        }

        [Fact]
        public void CollectAllRefs_TakesPlaceholdersDropdownsCountsAndConfirmedFormulas()
        {
            var refs = VarStructureGrouper.CollectAllRefs(Project());

            Assert.Equal(new[] { "Len", "Width", "LEN", "Mode", MarcoOperation.CountControlNamePrefix + "N", "len", "Height" },
                refs.Select(r => r.VarName));
            Assert.Equal(VarStructureGrouper.RefKind.Count, refs[4].Kind);
            Assert.Equal("N", refs[4].Formula);
            Assert.Equal("len+Height", refs[5].Formula);
            Assert.Equal("m2", refs[5].MacroFilePath);
            Assert.Equal("S1", refs[0].Sheet.SheetName);
        }

        [Fact]
        public void GroupByVar_BucketsIgnoringCase_StructKeyJoinsTypeAndName()
        {
            var groups = VarStructureGrouper.GroupByVar(Project());

            Assert.Equal(3, groups["len"].Count);
            Assert.Equal("Len", groups.Keys.First());
            Assert.Equal(5, groups.Count);
            Assert.Equal("/", VarStructureGrouper.StructKey(null));
            Assert.Equal("A/S1", VarStructureGrouper.StructKey(new Sheet { DrawingType = "A", SheetName = "S1" }));
        }
    }
}
