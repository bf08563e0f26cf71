/*
 * Choices for the cabinet (zone) number of a page: blank for none, then 1 to 20.
 */
using System.Collections.Generic;
using System.Linq;

namespace Form
{
    public static class ZoneHelper
    {
        public static List<string> OptionsList =>
            new[] { "" }.Concat(Enumerable.Range(1, 20).Select(x => x.ToString())).ToList();
    }
}
