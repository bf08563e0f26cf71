/*
 * The device codes that index tokens in macro names stand for, and regex escaping of a token.
 */
using System.Text.RegularExpressions;

namespace dorsaRio.Model
{
    public static class RegexIndexToken
    {
        /// <summary>Device codes that may not be used as global variable names.</summary>
        public static readonly string[] AllDevices = { "PLCNumber", "DI", "DO", "AI", "AO" };

        public static string EscapeRegex(string token) => Regex.Escape(token ?? string.Empty);
    }
}
