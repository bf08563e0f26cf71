/*
 * Finds the variable names used in a formula.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace dorsaRio.Util
{
    public static class VariableStore
    {
        /// <summary>A variable name: a letter or underscore, then letters, digits or underscores.</summary>
        public static readonly Regex Identifier = new Regex(@"[\p{L}_][\p{L}\p{Nd}_]*");

        /// <summary>Each distinct identifier of the formula, in order of first use.</summary>
        public static List<string> ExtractVariableNames(string formula) =>
            Identifier.Matches(formula ?? string.Empty).Select(m => m.Value).Distinct().ToList();
    }
}
