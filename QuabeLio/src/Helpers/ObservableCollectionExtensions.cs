using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuabeLio.Helpers
{
    /// <summary>
    /// Sorting in place for an ObservableCollection: the items keep their collection (and its
    /// bindings) and are moved to their sorted positions, each move raising its change event.
    /// </summary>
    internal static class ObservableCollectionExtensions
    {
        public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector, bool descending = false)
        {
            List<T> sorted = descending ? collection.OrderByDescending(keySelector).ToList() : collection.OrderBy(keySelector).ToList();

            for (int i = 0; i < sorted.Count; i++)
            {
                int oldIndex = i;
                while (!EqualityComparer<T>.Default.Equals(collection[oldIndex], sorted[i]))
                {
                    oldIndex++;
                }

                if (oldIndex != i)
                {
                    collection.Move(oldIndex, i);
                }
            }
        }
    }
}
