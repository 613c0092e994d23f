/*
 * Sequence helpers: aggregating without throwing on empty input, picking or shuffling with a given
 * Random, and cloning items into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ZalteVan.DORVADEX
{
    static class LinqExtensions
    {
        /// <summary>
        /// An empty source returns default(TSource) instead of the InvalidOperationException that
        /// Aggregate throws. Count enumerates the source once before Aggregate enumerates it again.
        /// </summary>
        public static TSource SafeAggregate<TSource>(this IEnumerable<TSource> source, Func<TSource, TSource, TSource> func)
        {
            if (Enumerable.Count(source) == 0)
            {
                return default(TSource);
            }
            else
            {
                return source.Aggregate(func);
            }
        }
        /// <summary>
        /// An empty target gives r.Next(0), which is 0, and ElementAt(0) then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static T GetSingleRandom<T>(this IEnumerable<T> target, Random r)
        {
            int rand = r.Next(target.Count());
            return target.ElementAt(rand);
        }
        
        /// <summary>
        /// Fisher–Yates shuffle over an array copy, so the source is not changed. Being an
        /// iterator, it copies and shuffles only when enumeration starts, and each enumeration
        /// shuffles anew.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
        {
            T[] elements = source.ToArray();
            for (int i = elements.Length - 1; i > 0; i--)
            {
                // Swap element "i" with a random earlier element it (or itself)
                int swapIndex = rng.Next(i + 1);
                T tmp = elements[i];
                elements[i] = elements[swapIndex];
                elements[swapIndex] = tmp;
            }
            // Lazily yield (avoiding aliasing issues etc)
            foreach (T element in elements)
            {
                yield return element;
            }
        }

        /// <summary>
        /// Items whose Clone does not return a T become null entries.
        /// </summary>
        static public List<T> CloneList<T>(this IEnumerable<T> t) where T : class, ICloneable
        {
            return t.Select(item => item.Clone() as T).ToList();
        }
    }
}
