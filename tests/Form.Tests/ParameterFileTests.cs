/*
 * Checks that ParameterDefinitionFile.WriteParameterText turns variable definitions into
 * tab-separated lines. One test writes with no baseline file and the other merges the definitions
 * into an existing baseline file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Form.Model;
using Form.Services;
using Xunit;

namespace Form.Tests
{
    public class ParameterFileTests
    {
        private static string Text(string baselinePath, params GlobalVariableDef[] defs) =>
            new ParameterDefinitionFile().WriteParameterText(baselinePath, defs);

        [Fact]
        public void StringAndListDefinitionsEachWriteOneLine()
        {
            // The baseline path is a fresh random name that doesn't exist, so only the definitions
            // are written. The name is trimmed, each line has five tab-separated fields with list
            // items joined by "|", and the nameless and null entries are dropped.
            string text = Text(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt"),
                new GlobalVariableDef { Name = " Len ", Type = "string", Value = "{W}*2", Description = "Length" },
                new GlobalVariableDef { Name = "Mode", Type = "list", Value = "A", Items = new List<string> { "A", "B" } },
                new GlobalVariableDef { Name = "" },
                null);

            Assert.Equal("Len\tstring\t{W}*2\tLength\t" + Environment.NewLine + "Mode\tlist\tA\t\tA|B" + Environment.NewLine, text);
        }

        [Fact]
        public void BaselineLinesAreKept_ADefinedNameIsReplacedInPlace()
        {
            string baseline = Path.GetTempFileName();
            File.WriteAllLines(baseline, new[] { "# Name\tType", "MODE\tlist\tX\t\tX", "Keep\tstring\t1\t\t" });
            try
            {
                string text = Text(baseline, new GlobalVariableDef { Name = "New", Type = "string" }, new GlobalVariableDef { Name = "Mode", Type = "list", Value = "A" });
                // The MODE line is replaced at its own position, matched ignoring case but written
                // with the new spelling Mode. The comment and Keep lines stay, New is appended
                // after them, and the final newline yields the trailing empty element.
                Assert.Equal(new[] { "# Name\tType", "Mode\tlist\tA\t\t", "Keep\tstring\t1\t\t", "New\tstring\t\t\t", "" },
                    text.Split(Environment.NewLine));
            }
            finally { File.Delete(baseline); }
        }
    }
}
