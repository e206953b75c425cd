using System.Collections.Generic;
using System.Linq;




namespace AcaPreparer
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Finds the first element that meets a certain criteria. 
        /// </summary>
        /// <param name="items">The list of items to search.</param>
        /// <param name="predicate">The criteria used to search.</param>
        /// <returns>The index of the first element that meets the criteria, or -1 if none are found.</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, System.Predicate<T> predicate)
        {
            // Count() walks the whole sequence before the search walks it again. The sequence must
            // therefore give the same items when it is enumerated twice.
            return FindIndex(items, predicate, 0, items.Count());
        }

        /// <summary>
        /// Finds the first element that meets a certain criteria, starting at a given index. 
        /// </summary>
        /// <param name="items">The list of items to search.</param>
        /// <param name="predicate">The criteria used to search.</param>
        /// <param name="index">The index to start the search at.</param>
        /// <returns>The index of the first element that meets the criteria, or -1 if none are found.</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, System.Predicate<T> predicate, int index)
        {
            return FindIndex(items, predicate, index, items.Count());
        }

        /// <summary>
        /// Finds the first element that meets a certain criteria, starting at a given index 
        /// and only searching up to the given count. 
        /// </summary>
        /// <param name="items">The list of items to search.</param>
        /// <param name="predicate">The criteria used to search.</param>
        /// <param name="index">The index to start the search at.</param>
        /// <param name="count">The number of items to search.</param>
        /// <returns>The index of the first element that meets the criteria, or -1 if none are found.</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, System.Predicate<T> predicate, int index, int count)
        {
            // Throw exceptions for invalid inputs
            if (items == null) throw new System.ArgumentNullException("items");
            if (predicate == null) throw new System.ArgumentNullException("predicate");
            // An index at or past the end of the list is allowed. Skip then yields nothing and the
            // result is -1.
            if (index < 0) throw new System.ArgumentOutOfRangeException("index");
            // A count of -1 gets past this check, but Take(-1) yields nothing, so the search then
            // always returns -1.
            if (count != -1 && count < 0) throw new System.ArgumentOutOfRangeException("count");

            // The result counts from the start of the list, not from the start of the skipped
            // range. With index 3, a match at list position 5 returns 5, and a match at position 3
            // returns 3.
            int currentIndex = index;
            // Get the items at the given index, then limit the search to the given count.
            foreach (T item in items.Skip(index).Take(count))
            {
                // Find the first item that matches the predicate.
                if (predicate(item))
                {
                    return currentIndex;
                }
                currentIndex++;
            }

            return -1;
        }

        /// <summary>
        /// Finds the first element that meets a certain criteria. 
        /// </summary>
        /// <param name="items">The list of items to search.</param>
        /// <param name="item">The item to compare against.</param>
        /// <returns>The index of the first element that meets the criteria, or -1 if none are found.</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, T item)
        {
            // This uses the default equality comparer, so IEquatable<T> or Equals is used when the
            // type provides it. Passing a null item matches the first null element.
            return items.FindIndex((i) => EqualityComparer<T>.Default.Equals(item, i));
        }

        /// <summary>
        /// Convenience function for getting an element out of a dictionary safely. If the element does not exist, returns default(TValue).
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> @this, TKey key)
        {
            // A missing key gives default(TValue), such as 0 for int or null for a reference type.
            // That result cannot be told apart from a stored default value. A null key makes
            // ContainsKey throw.
            if (!@this.ContainsKey(key)) return default(TValue);
            return @this[key];
        }


    }
}
