/*
 * Sort for bound collections: puts the items in ascending order of a key in place, moving them,
 * so a view bound to the collection follows. Items with equal keys keep their order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Form
{
    public static class CollectionExtensions
    {
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> key)
        {
            var sorted = collection.OrderBy(key).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                int from = collection.IndexOf(sorted[i]);
                if (from != i) collection.Move(from, i);
            }
        }
    }
}
