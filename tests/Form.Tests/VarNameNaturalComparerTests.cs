/*
 * Checks that VarNameNaturalComparer orders Var9 before Var10 by their trailing numbers, handles a
 * trailing space, very long digit runs and a missing number, and treats null as equal to empty.
 */
using System;
using Form.Page.VarManager;
using Xunit;

namespace Form.Tests
{
    public class VarNameNaturalComparerTests
    {
        [Theory]
        [InlineData("Var9", "Var10", -1)]
        [InlineData("B1", "A2 ", -1)]
        [InlineData("b2", "a", 1)]
        [InlineData(null, "", 0)]
        [InlineData("b99999999999", "a1", 1)]
        public void ComparesTrailingNumbersElseOrdinal(string x, string y, int sign) =>
            Assert.Equal(sign, Math.Sign(VarNameNaturalComparer.Instance.Compare(x, y)));
    }
}
