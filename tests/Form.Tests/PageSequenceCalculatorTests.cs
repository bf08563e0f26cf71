/*
 * Tests PageSequenceCalculator, which plans page sequence numbers for sheets. FromSheets turns
 * sheets into one item per page. Preview groups items into segments per project code and zone,
 * numbers them one after another, and flags pending segments that overlap reserved ones. Apply
 * writes the planned starts back to the sheets. Page fixes Gnfp and Wzdh, so only code, group,
 * sequence, pending flag, width and zone vary.
 */
using System.Collections.Generic;
using System.Linq;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class PageSequenceCalculatorTests
    {
        private static PageSeqItem Page(string gcdh, string group, int? seq, bool generate, int width = 0, int? zone = null) =>
            new PageSeqItem { Gcdh = gcdh, Gnfp = "F", Wzdh = "W", PageGroup = group, Seq = seq, WillGenerate = generate, Width = width, Zone = zone };

        [Fact]
        public void Preview_NumbersSegmentsConsecutivelyPerDomainAndZone()
        {
            // In P1 without a zone, A's two pages take 0 and 1, and B's one page takes 2. C's
            // width of 3 takes 3 to 5 although it has one page.
            var rows = PageSequenceCalculator.Preview(new List<PageSeqItem>
            {
                Page("P1", "B", 2, true), Page("P1", "A", 1, true), Page("P1", "A", 1, true),
                Page("P1", "C", null, true, width: 3),
                Page("P2", "A", 5, true), Page("P1", "A", 1, true, zone: 2),
            });

            var p1 = rows.Where(r => r.Domain == "P1" && r.Zone == null).ToList();
            Assert.Equal(new[] { "A", "B", "C" }, p1.Select(r => r.GroupName));
            Assert.Equal(new[] { (0, 1), (2, 2), (3, 5) }, p1.Select(r => (r.StartNo, r.EndNo)));
            Assert.Equal(2, p1[0].Pages);
            // Another project code or zone starts its own numbering.
            Assert.Equal(0, rows.Single(r => r.Domain == "P2").StartNo);
            Assert.Equal(0, rows.Single(r => r.Zone == 2).StartNo);
            Assert.DoesNotContain(rows, r => r.HasConflict);
        }

        [Fact]
        public void Preview_MarksPendingSegmentsOverlappingAReservedOne()
        {
            var rows = PageSequenceCalculator.Preview(new List<PageSeqItem>
            {
                Page("P", "Old", 2, false, width: 2),
                Page("P", "New", 1, true), Page("P", "New", 1, true), Page("P", "New", 1, true),
                Page("P", "Tail", 9, true),
            });

            // Old is reserved with Seq 2 and width 2, so it holds 2 and 3. New's three pending
            // pages overlap it and get a note naming Old. Tail starts at 4, right after Old.
            var old = rows.Single(r => r.GroupName == "Old");
            Assert.False(old.InScope);
            Assert.Equal((2, 3), (old.StartNo, old.EndNo));
            var added = rows.Single(r => r.GroupName == "New");
            Assert.True(added.InScope);
            Assert.True(added.HasConflict);
            Assert.Contains("Old", added.ConflictNote);
            // A pending segment after the reserved one continues behind it.
            var tail = rows.Single(r => r.GroupName == "Tail");
            Assert.Equal(4, tail.StartNo);
            Assert.False(tail.HasConflict);
        }

        [Fact]
        public void FromSheets_GivesOnePagePerSheetPageWithParsedSequenceAndZone()
        {
            var sheets = new[]
            {
                new Sheet { Gcdh = "P", PageGroup = "A", PageCount = 2, PageSeq = "4", Zone = "1", ReservedWidth = 3 },
                new Sheet { Gcdh = "P", PageGroup = "B", PageCount = 0, PageSeq = "x", Zone = "" },
            };

            // Sheet A, with PageCount 2, yields two items with Seq 4, Zone 1 and width 3. Sheet B,
            // with PageCount 0, still yields one item, and its unparseable "x" and empty zone
            // become null.
            var items = PageSequenceCalculator.FromSheets(sheets, willGenerate: false);

            Assert.Equal(3, items.Count);
            Assert.All(items.Take(2), i => Assert.Equal((4, 1, 3), (i.Seq.Value, i.Zone.Value, i.Width)));
            Assert.Null(items[2].Seq);
            Assert.Null(items[2].Zone);
            Assert.False(items[2].WillGenerate);
        }

        [Fact]
        public void Apply_WritesPlannedStartsToTheSheetsOfPendingSegmentsOnly()
        {
            var kept = new Sheet { Gcdh = "P", Gnfp = "F", Wzdh = "W", PageGroup = "Old", PageSeq = "1", PageCount = 2 };
            var added = new Sheet { Gcdh = "P", Gnfp = "F", Wzdh = "W", PageGroup = "New", PageSeq = "1" };
            var other = new Sheet { Gcdh = "P", Gnfp = "F", Wzdh = "W", PageGroup = "New", PageSeq = "1", Zone = "2" };
            var items = PageSequenceCalculator.FromSheets(new[] { kept }, false);
            items.AddRange(PageSequenceCalculator.FromSheets(new[] { added, other }, true));

            // kept is reserved with Seq 1 and two pages, so it holds 1 and 2, and added in the
            // same lane starts at 3.
            PageSequenceCalculator.Apply(PageSequenceCalculator.Preview(items), new[] { added, other, kept });

            Assert.Equal("3", added.PageSeq);
            // Another zone is its own lane and starts at 0; the reserved sheet keeps its sequence.
            Assert.Equal("0", other.PageSeq);
            Assert.Equal("1", kept.PageSeq);
        }

        [Fact]
        public void ProgramSheets_PlanWithoutFalseConflict_EverySheetOfACheckedSegmentGetsItsSequence()
        {
            var project = new FormProject();
            Sheet Add(string group)
            {
                Sheet s = new Sheet().New(null, null, project);
                s.PageGroup = group;
                project.Sheets.AddSorted(s);
                return s;
            }
            Sheet a1 = Add("A"), a2 = Add("A"), a3 = Add("A"), a4 = Add("A"), b = Add("B");
            var chosen = new List<Sheet> { a3 };

            // As 页序预览 joins them: a checked sheet puts its whole segment in scope, the other
            // segments keep theirs, and the plan is written to the project's sheets.
            var rows = PageSequenceCalculator.Preview(project.Sheets.SelectMany(s => PageSequenceCalculator.FromSheets(new[] { s }, chosen.Contains(s))));
            // Only a3 is checked, yet all four A sheets receive 0 to 3 and b receives 4, and the A
            // sheets' items must not be reported as conflicting with each other.
            PageSequenceCalculator.Apply(rows, project.Sheets);

            Assert.DoesNotContain(rows, r => r.HasConflict);
            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, new[] { a1, a2, a3, a4, b }.Select(s => s.PageSeq));
        }
    }
}
