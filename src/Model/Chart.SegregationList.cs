/*
 * The sheet list of a project, kept in page order.
 */
using System.Collections.Generic;

namespace Form.Model
{
    public partial class Chart
    {
        public class SegregationList<T> : List<T>
        {
            public SegregationList() { }

            public SegregationList(IEnumerable<T> items) : base(items) { }
        }
    }
}
