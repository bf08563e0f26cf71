/*
 * Checks Chart end to end. Import rows are saved to a .cht file and then tied to sheets by
 * SyncWithSheets while sheets are removed, renumbered and reordered. Other tests load a missing or
 * broken file and bind DD positions against a marked chart. Each test works in its own temp
 * folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorsaRio.Model;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class ChartTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cht-" + Guid.NewGuid().ToString("N"));

        private string ChtPath => Path.Combine(_dir, "cht", "P", "P.cht");

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Each sheet's four-part name is the title and its three-part name is the title plus
        /// "-parts", matching the ComponentName and PartsName of the import rows below.
        /// </summary>
        private static Sheet SheetOf(int no, string seq, string title) =>
            new Sheet { No = no, SheetNo = no.ToString(), PageSeq = seq, FourPartNames = new[] { title, null, null, null }, ThreePartNames = new[] { title + "-parts", null, null } };

        [Fact]
        public void ImportedRowsTieToTheirSheets_AndFollowRemovalAndRenumbering()
        {
            Chart.New(true, ChtPath).Save(ChtPath, new List<ImportData>
            {
                new ImportData { ComponentName = "A1-1", PartsName = "A1-1-parts" },
                new ImportData { ComponentName = "B2-1", PartsName = "B2-1-parts" },
                new ImportData { ComponentName = "C3-1", PartsName = "C3-1-parts" },
                new ImportData { Desc = "Save - Bind PLC positions" }
            });
            var sheets = new List<Sheet> { SheetOf(1, "0", "A1-1"), SheetOf(2, "1", "B2-1"), SheetOf(3, "2", "C3-1") };
            // The first sync ties the rows A1-1, B2-1 and C3-1 to sheets 1, 2 and 3.
            Chart.Load(ChtPath).SyncWithSheets(sheets, false, "P.ckt");

            // Sheet 2 is deleted; sheet 3 moves up to page 2, sequence 1, and is listed first.
            sheets.RemoveAt(1);
            sheets[1].SheetNo = "2";
            sheets[1].PageSeq = "1";
            sheets.Reverse();
            // The chart is reloaded from the file, so the second sync works only from what the
            // first one saved.
            Chart.Load(ChtPath).SyncWithSheets(sheets, false, "P.ckt");

            Chart chart = Chart.Load(ChtPath);
            Assert.Equal(ChtPath, chart.Path);
            Assert.Equal("P.ckt", chart.Project);
            // B2-1's rows go with its deleted sheet, and the rows follow the new sheet order.
            Assert.Equal(new[] { "C3-1", "A1-1" }, chart.FourParts.Select(r => r.Name));
            Assert.Equal(new[] { "C3-1-parts", "A1-1-parts" }, chart.ThreeParts.Select(r => r.Name));
            Chart.Row moved = chart.FourParts[0];
            // The row keeps the sheet's No 3 as SheetNo, while PageSeq "1" and PageNo "2" come
            // from the renumbered sheet.
            Assert.Equal((3, "1", "2"), (moved.SheetNo, moved.PageSeq, moved.PageNo));
        }

        [Fact]
        public void RowsNamingNoSheetAreDropped_BatchGivesUnchartedSheetsRows()
        {
            Chart chart = Chart.New(false, ChtPath);
            chart.Save(ChtPath, new List<ImportData> { new ImportData { ComponentName = "Z9-9" } });
            var sheets = new List<Sheet> { SheetOf(4, "0", "A1-1"), SheetOf(5, "1", null) };

            chart.SyncWithSheets(sheets, false, null);
            // Z9-9 matches no sheet, so its row is dropped, and a sync that is not a batch adds no
            // rows for sheets without one.
            Assert.Empty(chart.FourParts);

            // A batch sync gives every sheet a row, even sheet 5 with a null title, and saves
            // them, since a fresh Load sees them.
            chart.SyncWithSheets(sheets, true, null);
            Assert.Equal(new[] { 4, 5 }, Chart.Load(ChtPath).FourParts.Select(r => r.SheetNo));
            Assert.Equal(new[] { 4, 5 }, chart.ThreeParts.Select(r => r.SheetNo));
        }

        [Fact]
        public void MissingOrUnreadableFileLoadsWithoutPath()
        {
            // A missing file and a file that is not valid JSON both load with a null Path and no
            // rows.
            Assert.Null(Chart.Load(ChtPath).Path);
            Directory.CreateDirectory(Path.GetDirectoryName(ChtPath));
            File.WriteAllText(ChtPath, "{ not json");
            Chart chart = Chart.Load(ChtPath);
            Assert.Null(chart.Path);
            Assert.Empty(chart.FourParts);
        }

        [Fact]
        public void BindKeepsMarkedPositions_NewNumbersFollowTheHighest()
        {
            Chart marked = Chart.New(false, ChtPath);
            marked.BindMarkedDDPositions(ChtPath, new List<string> { "PLC1", "PLC2", "PLC3" });
            marked.Save(ChtPath, new List<ImportData>());

            Chart chart = Chart.New(false, Path.Combine(_dir, "other.cht"));
            // The marked file holds PLC1 to PLC3 at 1 to 3. PLC1 and PLC3 keep their positions,
            // and PLC2, which is absent from the new list, is dropped. The new PLC4 gets 4, one
            // above the highest position, 3.
            chart.BindMarkedDDPositions(ChtPath, new List<string> { "PLC4", "PLC3", "PLC1" });

            Assert.Equal(new Dictionary<string, int> { ["PLC1"] = 1, ["PLC3"] = 3, ["PLC4"] = 4 }, chart.DDPositions);
        }
    }
}
