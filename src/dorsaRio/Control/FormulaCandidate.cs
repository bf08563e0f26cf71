/*
 * One entry of the formula editor's candidate list: Kind groups the entries (变量, 工艺库, ...),
 * Label is the shown text and Token the text inserted into the formula.
 */
namespace dorsaRio.Control
{
    public class FormulaCandidate
    {
        public string Kind { get; set; }
        public string Label { get; set; }
        public string Token { get; set; }
    }
}
