/*
 * Compares two collections as multisets: the result is true when both hold the same items the same
 * number of times, in any order. Items of the first are counted in a dictionary, and each item of
 * the second takes one off its count.
 */
using System.Collections.Generic;

namespace ZalteVan.DORVADEX.Collections
{
    public class CollectionEquality
    {
        #region Static Methods

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; after that, a Count mismatch
        /// returns false before any counting.
        /// </summary>
        public static bool UnorderedEqual<T>(ICollection<T> a, ICollection<T> b)
        {
            if (a == null && b == null) return true;
            if (a != null && b == null) return false;
            if (a == null && b != null) return false;
            if (a.Count != b.Count) return false;

            var dict = new Dictionary<T, int>();
            int c;
            // Nulls are counted here rather than in the dictionary, because a Dictionary cannot
            // take a null key.
            int nulls = 0;
            foreach (var item in a)
            {
                if (item == null)
                {
                    nulls++;
                    continue;
                }
                if (dict.TryGetValue(item, out c))
                {
                    dict[item] = c + 1;
                }
                else
                {
                    dict.Add(item, 1);
                }
            }

            int d;
            foreach (var item in b)
            {
                if (item == null)
                {
                    nulls--;
                    continue;
                }
                if (dict.TryGetValue(item, out d))
                {
                    // A count of zero means b holds more copies than a. For a={1,1,2} and
                    // b={1,2,2}, the second 2 finds 0 and returns false.
                    if (d == 0)
                        return false;
                    dict[item] = d - 1;
                }
                else
                {
                    return false;
                }
            }

            foreach (var value in dict.Values)
            {
                if (value != 0)
                    return false;
            }
            return nulls == 0;
        }

        #endregion
    }
}
