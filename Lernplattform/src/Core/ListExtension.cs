/*
 * Provides extension helpers for sequences and lists: a shuffle into a new list, chainable
 * conditional add and insert, grouping into a dictionary of lists, and picking elements by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lernplattform.Core
{
    public static class ListExtension
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static List<T> Shuffle<T>(this IEnumerable<T> source)
        {
            ArgumentNullException.ThrowIfNull(source);
            // ToList copies the input, so the source keeps its order. Empty or one-item input
            // comes back unchanged.
            var data = source.ToList();
            var n = data.Count;
            while (n > 1)
            {
                // Next(n--) draws k below the old n, then swaps it into the new last slot. For
                // three items, k in 0..2 swaps with index 2, then k in 0..1 swaps with index 1.
                var k = Random.Shared.Next(n--);
                (data[k], data[n]) = (data[n], data[k]);
            }

            return data;
        }
        public static List<T> AddIf<T>(this List<T> list, bool condition, Func<T> createItem)
        {
            // createItem runs only when condition is true, and the same list is returned for
            // chaining.
            if (condition)
                list.Add(createItem());
            return list;
        }
        public static List<T> InsertIf<T>(this List<T> list, bool condition, int insertIndex, Func<T> createItem)
        {
            // An out-of-range index throws only when condition is true, because Insert is skipped
            // otherwise.
            if (condition)
                list.Insert(insertIndex, createItem());
            return list;
        }
        public static Dictionary<TKey, List<T>> SplitListByEquality<T, TKey>(this IEnumerable<T> inputList, Func<T, TKey> keySelector) where TKey : notnull
        {
            // Each distinct key maps to its items in input order.
            return inputList.ToLookup(keySelector).ToDictionary(group => group.Key, group => group.ToList());
        }
        public static IEnumerable<T> GetValuesByIndex<T>(this IEnumerable<T> source, IEnumerable<int> indexList)
        {
            // Yields in source order rather than indexList order, and skips out-of-range or
            // repeated indexes. For example, indexes 2, 0, 2 over a, b, c give a, then c.
            for (var i = 0; i < source.Count(); i++)
            {
                if (indexList.Contains(i))
                    yield return source.ElementAt(i);
            }
        }
    }
}
