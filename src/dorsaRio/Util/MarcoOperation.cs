/*
 * Constants and helpers for macro form controls: control type names, binding tags and the debug
 * log.
 */
using System;
using System.IO;

namespace dorsaRio.Util
{
    public static class MarcoOperation
    {
        public const string TextType = "XLabel";
        public const string DropDownType = "XDropDown";
        public const string CountType = "XCount";

        /// <summary>Prefix of the variable name under which a count control's tag is referenced.</summary>
        public const string CountControlNamePrefix = "Ｎ文字";

        /// <summary>Leading character of a formula that refers to global variables.</summary>
        public const char PrefixChar = '=';

        /// <summary>Tag of a dropdown or count control whose items come from a global variable.</summary>
        public static string BuildLKVBindingTag(string varName) => "#" + varName;

        /// <summary>Tag of a count control that takes the selected index of a global variable.</summary>
        public static string BuildLKVIndexBindingTag(string varName) => "%" + varName;

        public static string DebugLogPath =>
            Path.Combine(Infrastructure.AppData.RootPath, "Log", "macro_debug.log");

        /// <summary>Appends one time-stamped line to the debug log; a failing write is dropped.</summary>
        public static void AppendDebugLog(string message)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DebugLogPath));
                File.AppendAllText(DebugLogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
