using Melradex.Core.Common.Collections;
using Melradex.Core.Common.Serialize;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Melradex.Core.Common.Extentions
{
    public static class CollectionExtentions
    {
        /// <summary>
        /// A topological sort - system.linq - Order your list by dependency
        /// </summary>
        public static IEnumerable<T> TSort<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle = false)
        {
            // Depth-first: each item goes into the result after all its dependencies. Dependencies
            // not in source are included too. Example: A needs B and B needs C gives C, B, A.
            var sorted = new List<T>();
            var visited = new HashSet<T>();

            foreach (var item in source)
                Visit<T>(item, visited, sorted, dependencies, throwOnCycle);

            return sorted;
        }

        // private to TSort<T>(IEnumerable<T>, Func<T, IEnumerable<T>>, bool)
        private static void Visit<T>(T item, HashSet<T> visited, List<T> sorted, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle)
        {
            if (visited.Contains(item))
            {
                // An item that is visited but not yet sorted is still being expanded, so reaching
                // it again means a cycle. Without throwOnCycle the cycle is cut at that point and
                // the items still come out.
                if (throwOnCycle && !sorted.Contains(item)) throw new Exception("Cyclic dependency found");
            }
            else
            {
                visited.Add(item);
                foreach (var dep in dependencies(item))
                    Visit<T>(dep, visited, sorted, dependencies, throwOnCycle);
                sorted.Add(item);
            }
        }

        /// <summary>
        /// An iterative binary search | Really fast search on big collection
        /// </summary>
        public static T BinarySearch<T, TKey>(this IList<T> list, Func<T, TKey> keySelector, TKey key)
                                                        where TKey : IComparable<TKey>
        {
            // The list must be sorted ascending by keySelector, or matches can be missed.
            int min = 0;        // lowest index to be examined
            int max = list.Count; // highest + 1
            // Quickly converges to a single element, or an empty set
            while (min < max)
            {
                int med = (min + max) / 2;
                T mv = list[med];
                TKey mk = keySelector(mv);
                int comp = mk.CompareTo(key);

                if (comp < 0)
                    min = med + 1;
                else if (comp > 0)
                    max = med - 1;
                else
                    return mv;  // found
            }

            // If min != max, the location was a pivot, not found
            if (min == max && min < list.Count)
                if (keySelector(list[min]).CompareTo(key) == 0)
                    return list[min];

            // default(T) here cannot be told apart from a stored element whose value is
            // default(T).
            return default(T); // not found
        }

        /// <summary>
        /// A distinct list
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
                                                                     Func<TSource, TKey> keySelector)
        {
            // A null comparer makes the HashSet use the default equality comparer for TKey.
            return source.DistinctBy(keySelector, null);
        }

        /// <summary>
        /// A distinct list
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
                                                           Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            return DistinctByImpl(source, keySelector, comparer);
        }

        // Is called by the above
        private static IEnumerable<TSource> DistinctByImpl<TSource, TKey>(IEnumerable<TSource> source,
                                                          Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            var knownKeys = new HashSet<TKey>(comparer);
            // Deferred and order-preserving: the first element seen for each key is kept. The key
            // set is created anew by each enumeration of the returned sequence.
            foreach (var element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Resizes an array | When items need to se sorted in a different way
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="original"></param>
        /// <param name="newCoNum"></param>
        /// <param name="newRoNum"></param>
        /// <returns></returns>
        public static T[,] ResizeArray<T>(this T[,] original, int newCoNum, int newRoNum)
        {
            // The first size argument sets dimension 0 and the second sets dimension 1. Array.Copy
            // treats both arrays as flat row-major data, so row j moves to offset j * newRoNum.
            // Example: 2x3 into 3x4 copies elements 0..2 to 0..2 and 3..5 to 4..6. Rows and
            // columns past the new sizes are dropped.
            var newArray = new T[newCoNum, newRoNum];
            int columnCount = original.GetLength(1);
            for (int i = Math.Min(original.GetUpperBound(0), newCoNum - 1), j = 0; j <= i; j = j + 1)
            {
                Array.Copy(original, j * columnCount, newArray, j * newRoNum, Math.Min(columnCount, newRoNum));
            }
            // The caller's array is unchanged, so the return value must be used.
            return newArray;
        }

        public static Dictionary<TKey, TRow> TableToDictionary<TKey, TRow>(this DataTable table, Func<DataRow, TKey> getKey, Func<DataRow, TRow> getRow)
        {
            // ToDictionary throws ArgumentException when two rows give the same key.
            return table.Rows.OfType<DataRow>().ToDictionary(getKey, getRow);
        }

        /// <summary>
        /// Creates a Collection from a general list
        /// </summary>
        public static Collection<T> ToCollection<T>(this IEnumerable<T> coll)
        {
            var c = new Collection<T>();
            // A null source gives an empty collection rather than an exception. The converters
            // below keep the same rule.
            if (coll != null)
                foreach (var cur in coll)
                    c.Add(cur);
            return c;
        }

        public static ConcurrentBag<T> ToConcurrentBag<T>(this IEnumerable<T> coll)
        {
            var c = new ConcurrentBag<T>();
            if (coll != null)
                foreach (var cur in coll)
                    c.Add(cur);
            return c;
        }

        /// <summary>
        /// Converts a general list to a HashSet
        /// </summary>
        public static HashSet<T> ToHashset<T>(this IEnumerable<T> coll)
        {
            var hashSet = new HashSet<T>();
            if (coll != null)
                foreach (var cur in coll)
                    hashSet.Add(cur);
            return hashSet;
        }

        public static MTObservableCollection<T> ToMTObservableCollection<T>(this IEnumerable<T> coll)
        {
            // http://stackoverflow.com/questions/670577/observablecollection-doesnt-support-addrange-method-so-i-get-notified-for-each
            var c = new MTObservableCollection<T>();
            if (coll != null)
                foreach (var cur in coll)
                    c.Add(cur);
            return c;
        }

        /// <summary>
        /// Converts general list to a observable collection | Alternativ x.ToList<DataRow>().AsReadOnly();
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> coll)
        {
            // http://stackoverflow.com/questions/670577/observablecollection-doesnt-support-addrange-method-so-i-get-notified-for-each
            var c = new ObservableCollection<T>();
            if (coll != null)
                foreach (var cur in coll)
                    c.Add(cur);
            return c;
        }

        public static SerializableDictionary ToSerializableDictionary(
            this IEnumerable<KeyValuePair<string, object>> coll)
        {
            var c = new SerializableDictionary();
            if (coll != null)
                foreach (var cur in coll)
                    c.Add(cur.Key, cur.Value);
            return c;
        }

        public static PrimaryKeysCollection ToPrimaryKeysCollection(this IEnumerable<KeyValuePair<string, object>> coll)
        {
            PrimaryKeysCollection returnPkCollection;
            if (coll != null)
            {
                var pkArray = coll.ToArray();
                returnPkCollection = new PrimaryKeysCollection();
                for (int i = 0; i < pkArray.Length; i++)
                {
                    // A string that passes IsNumeric is stored as an int, so "42" becomes 42 while
                    // "A1" stays a string. Non-string values, including null, are stored as they
                    // are.
                    var pkStringVal = pkArray[i].Value as string;
                    if (pkStringVal != null)
                        if (pkStringVal.IsNumeric())
                            returnPkCollection[pkArray[i].Key] = Convert.ToInt32(pkStringVal);
                        else
                            returnPkCollection[pkArray[i].Key] = pkStringVal;
                    else
                        returnPkCollection[pkArray[i].Key] = pkArray[i].Value;
                }
            }
            else
                returnPkCollection = new PrimaryKeysCollection();
            return returnPkCollection;
        }

        public static SerializableDictionary ToSerializeableDictionary(this PrimaryKeysCollection collection)
        {
            var c = new SerializableDictionary();
            foreach (var cur in collection)
                c.Add(cur.Key, cur.Value);
            return c;
        }

        /// <summary>
        /// Example: "hELLO wORLD" becomes "Hello world". Lowering uses the invariant culture, while
        /// the first letter is raised with the current culture.
        /// </summary>
        public static String UppercaseFirstLowercaseTheRest(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            s = s.ToLowerInvariant();

            char[] strArray = s.ToCharArray();

            strArray[0] = char.ToUpper(strArray[0]);

            return new string(strArray);
        }

        /// <summary>
        /// Lazy, holding one element back: everything but the last is yielded. An empty or
        /// one-element source yields nothing.
        /// </summary>
        public static IEnumerable<T> DropLast<T>(this IEnumerable<T> source)
        {
            bool hasPrev = false;
            T prev = default(T);
            foreach (var x in source)
            {
                if (hasPrev)
                    yield return prev;
                prev = x;
                hasPrev = true;
            }
        }

        /// <summary>
        /// In-place sort of the inclusive range left..right, so call it with (0, Count - 1). For an
        /// empty collection that is right = -1: the pivot is not read and the loop does not run.
        /// </summary>
        public static void QuickSort<T>(this MTObservableCollection<T> elements, int left, int right) where T : IComparable
        {
            int i = left, j = right;
            T pivot = default(T);

            if (right >= 0)
                pivot = elements[(left + right) / 2];

            while (i <= j)
            {
                while (elements[i].CompareTo(pivot) < 0)
                {
                    i++;
                }

                while (elements[j].CompareTo(pivot) > 0)
                {
                    j--;
                }

                // Moving i and j past a swapped pair is what makes the partition progress when
                // both equal the pivot.
                if (i <= j)
                {
                    // Swap
                    T tmp = elements[i];
                    elements[i] = elements[j];
                    elements[j] = tmp;

                    i++;
                    j--;
                }
            }

            // Recursive calls
            if (left < j)
            {
                QuickSort(elements, left, j);
            }

            if (i < right)
            {
                QuickSort(elements, i, right);
            }
        }
    }
}
