/*
 * The structure project that copied structure rows are checked against: StructureEditGrid flattens
 * its structure tree under the cover number and reads its sheets. Whoever opens the copy grid sets
 * it; while it is null no cover-order check runs.
 */
namespace Form.Model
{
    public static class StructureData
    {
        public static FormProject StructureExcel { get; set; }
    }
}
