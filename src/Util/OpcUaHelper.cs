/*
 * Reads the function-category cell of an import row. The cell holds the category text itself, so
 * Info gives it back trimmed, and an empty cell as an empty string.
 */
namespace Form
{
    public static class OpcUaHelper
    {
        public static string Info(string value)
        {
            return (value ?? "").Trim();
        }
    }
}
