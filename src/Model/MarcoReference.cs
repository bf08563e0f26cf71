/*
 * One table value of a macro whose geometry formula may refer to global variables.
 */
namespace Form.Model
{
    public class MarcoReference
    {
        public string MacroPath { get; set; }
        public string MacroName { get; set; }

        /// <summary>The formula text, led by MarcoOperation.PrefixChar.</summary>
        public string GetCommonPropertyValue { get; set; }

        public bool CanRefreshByGlobalVariable { get; set; }
        public bool IsConfirmed { get; set; }
    }
}
