/*
 * The drawing standard a project is drawn to. A legacy reference is a value from an older project
 * file that only names a standard and is replaced by the configuration's default on load.
 */
namespace Form.Model
{
    public enum DrawingStandardKind
    {
        Standard,
        LegacyRef
    }

    public class DrawingStandard
    {
        public DrawingStandardKind Kind { get; set; }
        public string Name { get; set; }
    }
}
