using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AcaPreparer
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Puts the items in the comparison's order (List.Sort, so equal items keep no particular
        /// order), moving them in place so that bound views follow.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sorted = collection.ToList();
            sorted.Sort(comparison);
            for (int i = 0; i < sorted.Count; i++)
            {
                // The items before i are in place, so the item is looked for from i on.
                int index = i;
                while (!EqualityComparer<T>.Default.Equals(collection[index], sorted[i]))
                    index++;
                if (index != i)
                    collection.Move(index, i);
            }
        }
    }
}
