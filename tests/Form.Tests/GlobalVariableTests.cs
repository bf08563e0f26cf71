/*
 * Pins two GlobalVariable rules. Reserved names match case-sensitively with surrounding spaces
 * ignored. WordBoundaryPattern accepts a token only at the start of the text or after an
 * underscore or digit, and only when a digit follows it.
 */
using System.Text.RegularExpressions;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class GlobalVariableTests
    {
        [Theory]
        [InlineData("DI", true)]
        [InlineData(" y ", true)]
        [InlineData("di", false)]
        [InlineData(" ", false)]
        public void IsReservedName_MatchesDeviceCodesAndTokensExactly(string name, bool reserved) =>
            Assert.Equal(reserved, GlobalVariable.IsReservedName(name));

        [Theory]
        [InlineData("Y", "Out_Y1_CTRL", true)]
        [InlineData("Y", "2Y3", true)]
        [InlineData("Y", "XY1", false)]
        [InlineData("Y", "Y_", false)]
        [InlineData("A.B", "AxB1", false)]
        public void WordBoundaryPattern_FindsTheTokenAfterStartUnderscoreOrDigitAndBeforeADigit(string token, string text, bool match) =>
            Assert.Equal(match, Regex.IsMatch(text, GlobalVariable.WordBoundaryPattern(token)));
    }
}
