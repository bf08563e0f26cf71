/*
 * The sheet list of a project, kept in page-number order. It wraps a plain list, so a List<Sheet>
 * snapshot can be assigned back to a project's Sheets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Form.Model
{
    public partial class Chart
    {
        public class SegregationList<T> : Collection<T> where T : Sheet
        {
            public SegregationList() : base(new List<T>()) { }

            public SegregationList(IEnumerable<T> items) : base(new List<T>(items)) { }

            public static implicit operator SegregationList<T>(List<T> list) =>
                list == null ? null : new SegregationList<T>(list);

            public void Sort(Comparison<T> comparison) => ((List<T>)Items).Sort(comparison);

            /// <summary>Puts item in the place of existing.</summary>
            public void Replace(T existing, T item)
            {
                int index = IndexOf(existing);
                if (index < 0) Add(item);
                else this[index] = item;
            }

            /// <summary>Inserts item before the first sheet with a larger page number.</summary>
            public void AddSorted(T item)
            {
                int no = PageNo(item);
                int index = this.TakeWhile(x => PageNo(x) <= no).Count();
                Insert(index, item);
            }

            /// <summary>
            /// Removes sheet and moves every later sheet one page number down; returns the removed
            /// sheet followed by the sheets whose numbers moved.
            /// </summary>
            public List<T> ReorderAfterRemove(T sheet, ConfigFile config)
            {
                var moved = new List<T>();
                int index = IndexOf(sheet);
                if (index < 0) return moved;
                RemoveAt(index);
                moved.Add(sheet);
                for (int i = index; i < Count; i++)
                {
                    if (int.TryParse(this[i].SheetNo, out int no))
                    {
                        this[i].SheetNo = (no - 1).ToString();
                    }
                    moved.Add(this[i]);
                }
                return moved;
            }

            private static int PageNo(T sheet) => int.TryParse(sheet?.SheetNo, out int no) ? no : int.MaxValue;
        }
    }
}
