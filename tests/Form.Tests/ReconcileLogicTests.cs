/*
 * Pins down ReconcileLogic.Classify, which sorts referenced names against the project's table, a
 * library and already confirmed names. The cases cover conflict versus undefined, the Ｎ文字 prefix
 * being stripped or added when matching, and case-insensitive deduplication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class ReconcileLogicTests
    {
        private static List<ReconcileLogic.Item> Classify(string[] refs, string[] table, string[] lib, string[] confirmed) =>
            ReconcileLogic.Classify(refs, new HashSet<string>(table), new HashSet<string>(lib), new HashSet<string>(confirmed));

        [Fact]
        public void NamesInTheTableOrConfirmedConflict_OthersAreUndefined()
        {
            // The blank reference " " yields no item. Width exists only in the library, so it
            // stays Undefined but has HasLibDef set.
            var items = Classify(new[] { "Len", "Width", "Done", " " }, new[] { "Len" }, new[] { "Width" }, new[] { "Done" });

            Assert.Equal(new[] { "Len", "Width", "Done" }, items.Select(i => i.Name));
            Assert.Equal(ReconcileLogic.Kind.Conflict, items[0].Kind);
            Assert.Equal(ReconcileLogic.Kind.Undefined, items[1].Kind);
            Assert.True(items[1].HasLibDef);
            Assert.Equal(ReconcileLogic.Kind.Conflict, items[2].Kind);
        }

        [Fact]
        public void PrefixFallsBackBothWays()
        {
            // Ｎ文字A conflicts with table entry A once the prefix is removed, and B finds library
            // entry Ｎ文字B once the prefix is added.
            var items = Classify(new[] { "Ｎ文字A", "B" }, new[] { "A" }, new[] { "Ｎ文字B" }, Array.Empty<string>());

            Assert.Equal(ReconcileLogic.Kind.Conflict, items[0].Kind);
            Assert.True(items[1].HasLibDef);
        }

        [Fact]
        public void ConfirmedNamesMatchOnlyAsReferenced()
        {
            // Confirmed names get no prefix fallback, so confirmed C doesn't cover Ｎ文字C.
            var items = Classify(new[] { "Ｎ文字C" }, Array.Empty<string>(), Array.Empty<string>(), new[] { "C" });

            Assert.Equal(ReconcileLogic.Kind.Undefined, items[0].Kind);
        }

        [Fact]
        public void DuplicatesIgnoringCaseKeepTheFirstSpelling()
        {
            // The helper's sets are case-sensitive, yet the references still collapse to one item
            // spelled as the first, "len".
            var items = Classify(new[] { "len", "LEN", "Len" }, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>());

            Assert.Equal("len", Assert.Single(items).Name);
        }
    }
}
