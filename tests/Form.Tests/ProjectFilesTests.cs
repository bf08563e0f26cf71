/*
 * Exercises FormProject creation and saving together with ChartPaths and Chart, in a temp folder
 * that is unique to each test and is removed by Dispose. The tests expect ToProject to create the
 * chart file and Save to repoint the project's Path. After the project file moves, ForProject
 * should give a new chart seeded from the previous one.
 */
using System;
using System.IO;
using dorsaRio.Model;
using Form.Model;
using Form.Services;
using Xunit;

namespace Form.Tests
{
    public class ProjectFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own folder name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pf-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void ANewProjectsChartIsMade_WhereItsSaveSyncsTheChart()
        {
            var config = new ConfigFile { ChtRootPath = "" };
            FormProject project = new FormProject().ToProject(null, config, "", _dir, "N");

            string cht = ChartPaths.ForProject(project, config.ChtRootPath);

            // The chart file SaveProject syncs first.
            Assert.Equal(ChartPaths.CanonPath(0, project.Path,
                EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(project.Sheets, project.ChtRootPath, config.ChtRootPath), config.ChtRootPath), cht);
            Assert.True(File.Exists(cht));
        }

        [Fact]
        public void AnImportRowsPage_IsTheNumberInItsStructureName()
        {
            // For "A12-3" the expected page is "12", the digits after the letter, not the 3 after
            // the dash.
            Assert.Equal("12", new ImportData { ComponentName = "A12-3" }.Page);
        }

        [Fact]
        public void SaveToAnotherFile_MakesItTheProjectsFile()
        {
            var project = new FormProject { Path = Path.Combine(_dir, "Old.ckt") };
            // The target sits in a "New" subfolder that doesn't exist yet; only the resulting Path
            // is checked.
            string renamed = Path.Combine(_dir, "New", "New.ckt");

            project.Save(renamed);

            Assert.Equal(renamed, project.Path);
        }

        [Fact]
        public void AfterTheProjectsFileMoves_ItsChartAtTheNewPlaceStartsAsACopyOfTheCurrentOne()
        {
            var config = new ConfigFile { ChtRootPath = "" };
            FormProject project = new FormProject().ToProject(null, config, "", _dir, "Line1");
            string current = ChartPaths.ForProject(project, config.ChtRootPath);
            // Saving one row into the current chart makes a copied chart recognisable by its
            // single FourParts entry.
            Chart.Load(current).Save(current, new System.Collections.Generic.List<ImportData> { new ImportData { ComponentName = "A1-1" } });

            project.Save(Path.Combine(_dir, "Moved", "Line2.ckt"));
            // The previous chart path is passed as the third argument, and the test expects the
            // chart at the moved location to hold that saved row.
            string moved = ChartPaths.ForProject(project, config.ChtRootPath, current);

            Assert.NotEqual(current, moved);
            Assert.Single(Chart.Load(moved).FourParts);
        }
    }
}
