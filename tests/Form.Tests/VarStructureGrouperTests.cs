/*
 * Builds a project the way the program does, by serialising a template of form controls to JSON
 * and loading it through ToProject, then adding macro references to its sheet. It then checks
 * which variable references VarStructureGrouper collects and how they group: text placeholders,
 * dropdown bindings, count controls and confirmed refreshable formulas. It also checks StructKey's
 * format.
 */
using System.IO;
using System.Linq;
using dorsaRio.Model;
using dorsaRio.Util;
using Form.Model;
using Newtonsoft.Json;
using Stylet;
using Xunit;

namespace Form.Tests
{
    public class VarStructureGrouperTests
    {
        // A project made as the program makes one: its sheet's form controls come from the design tree's groups.
        private static FormProject Project()
        {
            var controls = new BindableCollection<GroupModel>
            {
                new SaveControl { Name = "t", MacroFilePath = "m1", ComponentType = MarcoOperation.TextType, TextValue = "{Len}x{ Width }{LEN}" },
                new GroupModel { GroupName = "G", Controls = new BindableCollection<GroupModel>
                {
                    new SaveControl { Name = "d", MacroFilePath = "m1", ComponentType = MarcoOperation.DropDownType, BoundGlobalVar = "Mode" },
                    new SaveControl { Name = "c", MacroFilePath = "m1", ComponentType = MarcoOperation.CountType, SelectTag = "N" }
                } },
                new SaveControl { Name = "x", TextValue = "{NoPath}", BoundGlobalVar = "NoPath" }
            };
            string folder = Path.Combine(Path.GetTempPath(), "vsg-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string template = Path.Combine(folder, "templates.json");
            // A PageCount of 1 gives the single sheet that the assertions expect to be named
            // Page-1.
            File.WriteAllText(template, JsonConvert.SerializeObject(new TemplateRootModel { PageCount = 1, Groups = controls }));
            var project = new FormProject().ToProject(null, null, template, folder, "P");
            // Only the first reference is both refreshable and confirmed, and its formula is
            // expected without the leading "==". The unconfirmed and the non-refreshable
            // references contribute nothing.
            project.Sheets[0].MarcoReferenceList.AddRange(new[]
            {
                new MarcoReference { MacroPath = "m2", GetCommonPropertyValue = "==len+Height", CanRefreshByGlobalVariable = true, IsConfirmed = true },
                new MarcoReference { GetCommonPropertyValue = "=Unconfirmed", CanRefreshByGlobalVariable = true },
                new MarcoReference { GetCommonPropertyValue = "=Fixed", IsConfirmed = true }
            });
            return project;
        }

        [Fact]
        public void CollectAllRefs_TakesPlaceholdersDropdownsCountsAndConfirmedFormulas()
        {
            var refs = VarStructureGrouper.CollectAllRefs(Project());

            // Placeholders are trimmed ("{ Width }" gives Width) and kept once per occurrence with
            // their own case. Control x has no macro path and adds nothing, and the count control
            // yields the prefix plus its SelectTag.
            Assert.Equal(new[] { "Len", "Width", "LEN", "Mode", MarcoOperation.CountControlNamePrefix + "N", "len", "Height" },
                refs.Select(r => r.VarName));
            Assert.Equal(VarStructureGrouper.RefKind.Count, refs[4].Kind);
            Assert.Equal("N", refs[4].Formula);
            Assert.Equal("len+Height", refs[5].Formula);
            Assert.Equal("m2", refs[5].MacroFilePath);
            Assert.Equal("Page-1", refs[0].Sheet.SheetName);
        }

        [Fact]
        public void GroupByVar_BucketsIgnoringCase_StructKeyJoinsTypeAndName()
        {
            var groups = VarStructureGrouper.GroupByVar(Project());

            // Len, LEN and len share one bucket keyed by the first spelling, giving five buckets:
            // Len, Width, Mode, the count name and Height.
            Assert.Equal(3, groups["len"].Count);
            Assert.Equal("Len", groups.Keys.First());
            Assert.Equal(5, groups.Count);
            // StructKey joins DrawingType and SheetName with "/", so a null sheet gives just "/".
            Assert.Equal("/", VarStructureGrouper.StructKey(null));
            Assert.Equal("A/S1", VarStructureGrouper.StructKey(new Sheet { DrawingType = "A", SheetName = "S1" }));
        }
    }
}
