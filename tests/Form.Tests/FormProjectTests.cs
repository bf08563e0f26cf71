/*
 * Covers the project model. FormProject is saved to and loaded from a .ckt file, numbers its
 * sheets and finds them by page token, and is built from a template and config or from selected
 * sheets. SegregationList inserts and replaces in page order and renumbers on removal. ConfigFile
 * loads from the reference file and saves to the user file. Tests build projects through NewSheet,
 * which creates a sheet with one modular and inserts it in page order, so sheet numbers follow the
 * order of the calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorsaRio.Model;
using Form.Model;
using Xunit;
using TreeViewItem = Form.Model.TreeViewItem;

namespace Form.Tests
{
    public class FormProjectTests
    {
        /// <summary>
        /// Each call gives a path inside its own new folder that does not exist yet, so no two
        /// tests share a file. Load therefore first meets a missing file, and Save has to create
        /// the folder.
        /// </summary>
        private static string TempFile(string ext) =>
            Path.Combine(Path.GetTempPath(), "fp-" + System.Guid.NewGuid().ToString("N"), "p" + ext);

        private static Sheet NewSheet(FormProject project, string component)
        {
            var sheet = new Sheet().New(null, null, project);
            sheet.AddModular(new ImportData { ComponentName = component, PartsName = component + "-P", Desc = "d" });
            project.Sheets.AddSorted(sheet);
            return sheet;
        }

        [Fact]
        public void SaveThenLoad_KeepsSheetsAndModulars()
        {
            var project = new FormProject { Name = "A" };
            NewSheet(project, "A1-1");
            string path = TempFile(".ckt");

            project.Save(path);
            FormProject loaded = FormProject.Load(path);

            Assert.Equal(path, loaded.Path);
            Sheet sheet = Assert.Single(loaded.Sheets);
            Assert.Equal("A1-1", sheet.Columns.Single().Modulars.Single().ToModularAttribute().ComponentName);
        }

        [Fact]
        public void SaveThenLoad_KeepsFormControlsInsideTheSheetGroups()
        {
            var project = new FormProject();
            Sheet sheet = NewSheet(project, "A1-1");
            // A save control placed next to a sub-group checks that loading restores each
            // control's concrete type, not only GroupModel.
            var group = new GroupModel { GroupName = "G", Controls = new Stylet.BindableCollection<GroupModel>
            {
                new SaveControl { Name = "长度1", BoundGlobalVar = "Len", VarSource = VarSourceMode.MANUAL },
                new GroupModel { GroupName = "Sub" }
            } };
            sheet.Controls = new Stylet.BindableCollection<GroupModel> { group };
            string path = TempFile(".ckt");

            project.Save(path);
            var controls = FormProject.Load(path).Sheets.Single().Controls.Single().Controls;

            var sc = Assert.IsType<SaveControl>(controls[0]);
            Assert.Equal(("长度1", "Len", VarSourceMode.MANUAL), (sc.Name, sc.BoundGlobalVar, sc.VarSource));
            Assert.IsType<GroupModel>(controls[1]);
        }

        [Fact]
        public void Load_MissingOrBrokenFileGivesNull_SaveWithoutPathWritesNothing()
        {
            string path = TempFile(".ckt");
            // First the file does not exist, then it holds unparseable text; both cases must give
            // null rather than an exception.
            Assert.Null(FormProject.Load(path));

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "{ broken");
            Assert.Null(FormProject.Load(path));

            // Passes only if saving with a null path returns without throwing.
            new FormProject().Save(null);
        }

        [Fact]
        public void NewSheets_TakeTheNextNumbers_AndTokensFindThem()
        {
            var project = new FormProject();
            Sheet first = NewSheet(project, "A1-1");
            Sheet second = NewSheet(project, "B1-1");

            // Sheets created in turn get No 1 and 2 with matching SheetNo strings. The second
            // sheet's token resolves back to that same instance, while a number no sheet has gives
            // null.
            Assert.Equal((1, "1"), (first.No, first.SheetNo));
            Assert.Equal((2, "2"), (second.No, second.SheetNo));
            Assert.Same(second, project.GetByToken(second.GetPageToken()));
            Assert.Null(project.GetByToken("99"));
        }

        [Fact]
        public void NewSheetNames_StayUniqueAfterASheetIsRemoved()
        {
            var project = new FormProject();
            NewSheet(project, "A1-1");
            Sheet middle = NewSheet(project, "B1-1");
            NewSheet(project, "C1-1");
            // Removing the middle sheet moves C down. The sheet added afterwards must still get a
            // name that none of the remaining sheets has, giving three distinct names.
            project.Sheets.ReorderAfterRemove(middle, null);
            NewSheet(project, "D1-1");

            Assert.Equal(3, project.Sheets.Select(s => s.SheetName).Distinct().Count());
        }

        [Fact]
        public void ToProject_TakesNameFolderTemplateAndConfig()
        {
            string folder = Path.GetDirectoryName(TempFile(""));
            string template = Path.Combine(folder, "t.json");
            Directory.CreateDirectory(folder);
            File.WriteAllText(template, "{ \"Name\": \"T\", \"PageCount\": 2 }");
            var config = new ConfigFile { DrawingType = "原理图", Common = "2", DefaultDrawingStandard = "IEC" };

            // With folder and name N, the path is folder/N.ckt. The template's PageCount of 2
            // creates sheets 1 and 2. Common "2" becomes IOallocationMethod 2 and also stays
            // readable in ConfigData.
            FormProject project = new FormProject().ToProject(null, config, template, folder, "N");

            Assert.Equal(Path.Combine(folder, "N.ckt"), project.Path);
            Assert.Equal("T", project.TemplateRoot.Name);
            Assert.Equal(new[] { "1", "2" }, project.Sheets.Select(s => s.SheetNo));
            Assert.Equal(("原理图", 2, "IEC"), (project.DrawingType, project.IOallocationMethod, project.DrawingStandard.Name));
            Assert.Equal("2", (string)project.ConfigData["Common"]);
        }

        [Fact]
        public void ConvertFrom_KeepsSheetsPlacingTheItems_CopiesWhenAsked()
        {
            var project = new FormProject();
            Sheet a = NewSheet(project, "A1-1");
            NewSheet(project, "B1-1");
            // Only the part A1-1-P is selected, so only sheet A is kept and it becomes sheet 1.
            // With true the kept sheet is a new instance; with false it is the same object.
            var items = new List<TreeViewItem> { new TreeViewItem { MenuName = "A1-1-P" } };

            FormProject copied = project.ConvertFrom(items, true);
            FormProject shared = project.ConvertFrom(items, false);

            Assert.Equal("1", Assert.Single(copied.Sheets).SheetNo);
            Assert.NotSame(a, copied.Sheets[0]);
            Assert.Same(a, Assert.Single(shared.Sheets));
        }
    }

    public class SegregationListTests
    {
        private static Sheet S(string no) => new Sheet { SheetNo = no };

        [Fact]
        public void AddSortedAndReplace_KeepPageOrder()
        {
            // Adding sheet "2" between "1" and "3" lands it in the middle, and Replace puts a
            // different sheet with the same number into that same slot.
            var list = new Chart.SegregationList<Sheet>(new[] { S("1"), S("3") });
            Sheet two = S("2"), other = S("2");

            list.AddSorted(two);
            list.Replace(two, other);

            Assert.Equal(new[] { "1", "2", "3" }, list.Select(s => s.SheetNo));
            Assert.Same(other, list[1]);
        }

        [Fact]
        public void ReorderAfterRemove_GivesTheRemovedSheetAndMovesLaterSheetsDown()
        {
            Sheet one = S("1"), two = S("2"), three = S("3");
            var list = new Chart.SegregationList<Sheet>(new[] { one, two, three });

            // DeleteSheet finds the removed sheet's tree node through the result, also for the
            // last sheet, which moves nothing.
            Assert.Equal(new[] { two, three }, list.ReorderAfterRemove(two, null));
            // After sheet 2 is removed, the sheet that was 3 is renumbered 2.
            Assert.Equal(new[] { "1", "2" }, list.Select(s => s.SheetNo));
            Assert.Equal(new[] { three }, list.ReorderAfterRemove(three, null));
            // A sheet that is not in the list changes nothing and gives an empty result.
            Assert.Empty(list.ReorderAfterRemove(S("9"), null));
        }

        [Fact]
        public void AListSnapshotCanBeAssignedBack()
        {
            var project = new FormProject();
            // Assigning a plain List to Sheets must be accepted and keep its one sheet.
            project.Sheets = new List<Sheet> { S("1") };

            Assert.Single(project.Sheets);
        }
    }

    [Collection("AppData")]
    public class ConfigFileTests
    {
        [Fact]
        public void ReferenceConfigLoads_SavesToTheUserFile_GetValueDefaultsToEmpty()
        {
            // Loading makes the loaded object ConfigFile.Instance. Save then writes to
            // ReferencePaths.ConfigFile rather than back to the reference file, which the reload
            // below checks.
            ConfigFile config = ConfigFile.Load(Form.Services.ReferencePaths.ConfigFileReference);
            Assert.Same(config, ConfigFile.Instance);
            config.Values["GnfpPath"] = "G";
            config.Common = "3";

            config.Save();
            ConfigFile saved = ConfigFile.Load(Form.Services.ReferencePaths.ConfigFile);

            Assert.Equal(("G", "3"), (saved.GetValue("GnfpPath"), saved.Common));
            // A key absent from Values gives an empty string, not null or an exception.
            Assert.Equal("", saved.GetValue("DefaultLabel_Name_9"));
            // Removed so the saved user file does not outlive this test.
            File.Delete(Form.Services.ReferencePaths.ConfigFile);
        }

        [Fact]
        public void LoadOfBrokenFileThrows()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ broken");

            // Unlike FormProject.Load, which returns null for such a file, ConfigFile.Load lets
            // the parse error surface.
            Assert.ThrowsAny<System.Exception>(() => ConfigFile.Load(path));
        }
    }
}
