using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Recognizer
{
    public static class Utils
    {
        static Func<double, double> ff;
        // gets all subsets of a specific size of a collection 
        // uses the IndexSubsets function to generate
        // the indexes of the elements of the existing collection
        // that are to be used in the created subsets
        // returns a list of arrays of T

        public static void Swap<T>(ref T first, ref T second)
        {
            T storageVar = first;
            first = second;
            second = storageVar; 
        }

        public static IEnumerable<T[]> Subsets<T>(IList<T> set, int subsetSize)
        {
            List<T[]> result = new List<T[]>();

            // Index subsets come in lexicographic order, so the element subsets follow the same
            // order.
            IEnumerable<int[]> idxSubsets = IndexSubsets(set.Count, subsetSize);

            foreach (int[] idxSubset in idxSubsets)
            {
                
                T[] set1 = new T[subsetSize];
                for (int j = 0; j < subsetSize; j++)
                {
                    set1[j] = set[idxSubset[j]];
                }

                result.Add(set1);
            }
            return result;
        }

        // gets all subsets of a specific size of a set of indices
        // subSetSize must be <= setSize
        public static IEnumerable<int[]> IndexSubsets(int setSize, int subSetSize)
        {
            // A subSetSize of 0 yields a single empty array.
            if (subSetSize > setSize)
            {
                throw new ArgumentException("Size of desired subsets cannont be smaller than size of the set.");
            }

            int[] from = new int[subSetSize]; // test start = previous end
            // from = 0 1 2
            for (int i = 0; i < subSetSize; i++)
            {
                from[i] = i;
            }

            int[] to = new int[subSetSize];  // test end
            // to = 2 3 4

            for (int i = 0; i < subSetSize; i++)
            {
                to[i] = setSize - subSetSize + i;
            }

            List<int[]> list = new List<int[]>();
            while (true)
            {
                // A copy is stored because from is changed in place on the next step.
                list.Add((int[])(from.Clone()));
                int n = subSetSize - 1;

                // Scans from the right for the last position that can still grow. Position i may
                // reach at most to[i], so when every position sits at its maximum the final
                // combination has already been added.
                for (; n >= 0 && from[n] == to[n]; n--) ;

                if (n == -1)
                {
                    break;
                }

                from[n]++;

                // Every position after n was at its maximum, so each is reset to one more than its
                // left neighbour. This gives the smallest combination with the new prefix. For
                // setSize 5 and subSetSize 3 the order is 012, 013, 014, 023, 024, 034, 123 and so
                // on up to 234.
                for (; n < subSetSize - 1 && from[n + 1] == to[n + 1]; n++)
                {
                    from[n + 1] = from[n] + 1;
                }
            }
            return list;
        }

        // gets all possible pairs from two collections
        // e.g. Cartesian product of sets

        public static IEnumerable<Tuple<T1, T2>> AllPairs<T1, T2>(IEnumerable<T1> collection1, IEnumerable<T2> collection2)
        {
            foreach (var element1 in collection1)
            {
                // collection2 is enumerated again for each element of collection1.
                foreach (var element2 in collection2)
                {
                    yield return Tuple.Create(element1, element2);
                }
            }
        }

        // gets all possible triplets from three collections
        // else same as above

        public static IEnumerable<Tuple<T1, T2, T3>> AllTriplets<T1, T2, T3>(IEnumerable<T1> collection1, IEnumerable<T2> collection2, IEnumerable<T3> collection3)
        {
            foreach (var element1 in collection1)
            {
                foreach (var element2 in collection2)
                {
                    foreach (var element3 in collection3)
                    {
                        yield return Tuple.Create(element1, element2, element3);
                    }
                }
            }
        }

        // gets all pairs from elements of one collection
        // anti-ordered (no repetitions)

        public static IEnumerable<Tuple<T, T>> AllPairs<T>(this IList<T> list)
        {
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                // j starts after i, so each unordered pair appears once and no item is paired with
                // itself. Four items give 6 pairs.
                for (int j = i + 1; j < count; j++)
                {
                    yield return Tuple.Create(list[i], list[j]);
                }
            }
        }

        // gets an enumerator of part of a collection
        // IMPORTANT: anyone using it should check
        // whether the collection has enough elements
        // between elements numbered from and count!

        public static IEnumerable<T> Take<T>(this IList<T> source, int from, int count)
        {
            // Lazy: an out-of-range index only throws when enumeration reaches it.
            for (int i = from; i < from + count; i++)
            {
                yield return source[i];
            }
        }

        public static IEnumerable<T> Union<T>(this IEnumerable<T> collection, T item)
        {
            // Union is a set operation. Duplicates already in collection are dropped too, and item
            // is not added if an equal one is present.
            return collection.Union(new T[] { item });
        }

        // creates a two-dimensional array

        public static T[][] CreateArray2<T>(int length1, int length2)
        {
            T[][] result = new T[length1][];
            for (int i = 0; i < length1; i++)
            {
                result[i] = new T[length2];
            }
            return result;
        }

        /// creates an array from items
        /// ensures no null items are inside
        
        public static T[] InitArray<T>(int length) where T : new()
        {
            // Value types get default(T). Reference types get a new instance per element, so no
            // two slots share an object.
            return InitArray<T>(length, i => default(T) != null ? default(T) : new T());
        }

        /// creates an array from items
        
        public static T[] InitArray<T>(int length, T init)
        {
            // The same init is stored in every slot, so for reference types all elements point to
            // one object.
            return InitArray<T>(length, i => init);
        }

        public static T[] InitArray<T>(int length, Func<int, T> initFunction)
        {
            T[] result = new T[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = initFunction(i);
            }
            return result;
        }

        public static T[][] InitArray2<T>(int length1, int length2, T init)
        {
            return InitArray2<T>(length1, length2, (i, j) => init);
        }

        public static T[][] InitArray2<T>(int length1, int length2, Func<int, int, T> initFunction)
        {
            T[][] result = new T[length1][];
            for (int i = 0; i < length1; i++)
            {
                result[i] = new T[length2];

                for (int j = 0; j < length2; j++)
                {
                    result[i][j] = initFunction(i, j);
                }
            }
            return result;
        }

        // initializes a list with the same value

        public static void Init<T>(this IList<T> list, T value)
        {
            int listSize = list.Count;
            for (int i = 0; i < listSize; i++)
            {
                list[i] = value;
            }
        }

        public static void InsertSorted<T>(this List<T> sortedList, T value) where T : IComparable<T>
        {
            // find upper bound
            int pos = 0;
            // Stops at the first element strictly greater than value, so an equal value goes after
            // those already present and equal items keep their insertion order.
            while (pos < sortedList.Count && sortedList[pos].CompareTo(value) <= 0)
            {
                pos++;
            }

            sortedList.Insert(pos, value);
        }

        public static void RemoveFirst<T>(this List<T> list, Func<T, bool> predicate)
        {
            int count = list.Count;

            for (int i = 0; i < count; i++)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    // Returning right after the removal keeps the cached count from going stale.
                    return;
                }
            }
        }

        // finds index of a searched item
        // or rather its equal counterpart
        // throws an exception if not found

        public static int GetIndex<T>(this IList<T> list, T value) where T : IEquatable<T>
        {
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                if (list[i].Equals(value))
                {
                    return i;
                }
            }

            // A missing item is reported as an exception, not as -1.
            throw new InvalidOperationException("There is no such item in the list.");
        }

        // finds the smallest element of a list
        // returns index of that element

        public static int IndexOfMin<T>(this IList<T> list) where T : IComparable<T>
        {
            int bestIdx = 0;
            T best = list[0];
            int count = list.Count;
            // The strict comparison keeps the first index on ties. An empty list throws at
            // list[0].
            for (int i = 0; i < count; i++)
            {
                if (list[i].CompareTo(best) < 0)
                {
                    bestIdx = i;
                    best = list[i];
                }
            }
            return bestIdx;
        }

        // finds the largest element of a list
        // returns index of that element

        public static int IndexOfMax<T>(this IList<T> list) where T : IComparable<T>
        {
            int bestIdx = 0;
            T best = list[0];
            int count = list.Count;
            // Ties keep the first index here too. An empty list throws at list[0].
            for (int i = 0; i < count; i++)
            {
                if (list[i].CompareTo(best) > 0)
                {
                    bestIdx = i;
                    best = list[i];
                }
            }
            return bestIdx;
        }

        // ToArray for jagged arrays

        public static T[][] ToArray2D<T>(this IEnumerable<IEnumerable<T>> source)
        {
            return source.Select(s => s.ToArray()).ToArray();
        }

        // replace a text with multiple old texts

        public static string Replace(this string text, string[] oldValues, string newValue)
        {
            foreach (var oldValue in oldValues)
            {
                // Replacements run in array order, so text produced by one replacement can be
                // matched by a later old value.
                text = text.Replace(oldValue, newValue);
            }
            return text;
        }

        // merges a sequence of enumerables

        public static IEnumerable<T> ConcatMany<T>(IEnumerable<IEnumerable<T>> collections)
        {
            // First throws when collections is empty, and collections is enumerated twice.
            IEnumerable<T> result = collections.First();
            foreach (var collection in collections.Skip(1))
            {
                result = result.Concat(collection);
            }
            return result;
        }

        // inserts an item to the head of a list
        // and shifts all existing elements

        public static void Prepend<T>(this List<T> list, T item)
        {
            // Grows the list by one slot, then shifts every element one place right before writing
            // the head.
            list.Add(default(T));
            for (int i = list.Count - 1; i > 0; i--)
            {
                list[i] = list[i - 1];
            }
            list[0] = item;
        }

        // find index by reference

        public static int FindIndex<T>(this IList<T> list, T value) where T : class
        {
            int i = 0;
            foreach (var el in list)
            {
                if (value == el)
                {
                    break;
                }
                i++;
            }
            // == is reference equality here because T is constrained to class. When value is not
            // found, the result equals the list's count.
            return i;
        }

        // Find the greatest item of a collection.

        public static T Greatest<T>(this IEnumerable<T> collection, Comparison<T> comparison)
        {
            // First throws on an empty collection. The collection is enumerated twice, and ties
            // keep the earliest item.
            T maxItem = collection.First();
            foreach (var item in collection)
            {
                if (comparison(item, maxItem) > 0)
                {
                    maxItem = item;
                }
            }
            return maxItem;
        }

        public static T Greatest<T>(this IEnumerable<T> collection, IComparer<T> comparer)
        {
            return collection.Greatest((x, y) => comparer.Compare(x, y));
        }

        public static T Greatest<T>(this IEnumerable<T> collection, Func<T, IComparable> selector)
        {
            // selector is called on both items for every comparison.
            return collection.Greatest((x, y) => selector(x).CompareTo(selector(y)));
        }

        // Find the least item of a collection.

        public static T Least<T>(this IEnumerable<T> collection, Comparison<T> comparison)
        {
            // Same rules as Greatest: an empty collection throws, and ties keep the earliest item.
            T minItem = collection.First();
            foreach (var item in collection)
            {
                if (comparison(item, minItem) < 0)
                {
                    minItem = item;
                }
            }
            return minItem;
        }

        public static T Least<T>(this IEnumerable<T> collection, IComparer<T> comparer)
        {
            return collection.Least((x, y) => comparer.Compare(x, y));
        }

        public static T Least<T>(this IEnumerable<T> collection, Func<T, IComparable> selector)
        {
            return collection.Least((x, y) => selector(x).CompareTo(selector(y)));
        }

        // finds a value for a key in a dictionary, starting a new entry if not found
        public static S FindOrCreate<T, S>(this Dictionary<T, S> dictionary, T key)
            where S : new()
        {
            S result;
            if (!dictionary.TryGetValue(key, out result))
            {
                // Value types get their default. Reference types get a new instance, stored before
                // it is returned so later lookups see the same object.
                result = default(S) != null ? default(S) : new S();
                dictionary.Add(key, result);
            }
            return result;
        }

        /// <summary>
        /// Returns a quantile of the given collection.
        /// </summary>
        /// <remarks>
        /// <para>If the exact quantile is not in the collection, the first element above it is returned.</para>
        /// <para>This method is therefore suitable for getting the nth-percentile rank of the collection.</para>
        /// </remarks>

        public static T Quantile<T>(this IEnumerable<T> collection, double quantile)
            where T : IComparable<T>
        {
            // ToArray copies, so sorting never reorders the caller's collection.
            var sortedCollection = collection.ToArray();
            Array.Sort(sortedCollection);

            int count = sortedCollection.Length;
            // The index is the floor of quantile times count, clamped to the last element. For 10
            // items, 0.5 gives index 5 (the sixth smallest) and 1.0 gives 9. An empty collection
            // makes the index -1, and the access throws.
            int idx = Math.Min(count - 1, (int)(quantile * count));

            return sortedCollection[idx];
        }

        /// <summary>
        /// Gets standard deviation for numeric values.
        /// </summary>

        public static double StdDev<T>(this IEnumerable<T> collection, double mean, Func<T, double> valueExtractor)
        {
            // Average divides by the item count, so this is the population deviation. Values 2 and
            // 4 with mean 3 give sqrt(1) = 1. Average throws on an empty collection.
            return Math.Sqrt(
                collection.Average(item => { var x = valueExtractor(item) - mean; return x * x; })
                );
        }

        public static double StdDev(this IEnumerable<double> collection, double mean)
        {
            return collection.StdDev(mean, v => v);
        }

        #region Rectangles

        public static int CenterX(this Rectangle rect)
        {
            // Integer division truncates: Left 1 and Right 4 give 2. Right is Left plus Width.
            return (rect.Left + rect.Right) / 2;
        }

        public static double CenterY(this RectangleF rect)
        {
            return (rect.Bottom + rect.Top) / 2.0f;
        }

        public static double CenterX(this RectangleF rect)
        {
            return (rect.Left + rect.Right) / 2.0f;
        }

        public static int CenterY(this Rectangle rect)
        {
            return (rect.Bottom + rect.Top) / 2;
        }

        public static double Diagonal(this Rectangle rect)
        {
            // Widening to double before multiplying keeps large sides from overflowing int; 50000
            // squared alone exceeds int.MaxValue.
            return Math.Sqrt(rect.Width * (double)rect.Width + rect.Height * (double)rect.Height);
        }

        public static double Diagonal(this RectangleF rect)
        {
            return Math.Sqrt(rect.Width * (double)rect.Width + rect.Height * (double)rect.Height);
        }

        public static Rectangle ToRectangle(this RectangleF rect)
        {
            // Each cast truncates toward zero, so an X of -1.5 becomes -1 and a Width of 2.9
            // becomes 2.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        #endregion

        public static IEnumerable<T> Except<T>(this IEnumerable<T> collection, T exceptedItem)
            where T : class
        {
            // Compares by reference, so every occurrence of that very instance is dropped while
            // equal copies stay.
            return collection.Where(item => item != exceptedItem);
        }

        // ForEach extension for many collections, including IEnumerable

        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var item in collection)
            {
                action(item);
            }
        }

        /// <summary>
        /// Prints a collection using a delimiter. Collection items are printed via ToString().
        /// </summary>
        /// <typeparam name="T">Type of items of the collection</typeparam>
        /// <param name="collection">The collection</param>
        /// <param name="delimiter">The delimiter</param>

        public static string PrintCollection<T>(IEnumerable<T> collection, string delimiter)
        {
            return PrintCollection(collection, delimiter, o => o.ToString());
        }

        /// <summary>
        /// Prints a collection using a delimiter.
        /// </summary>
        /// <typeparam name="T">Type of items of the collection</typeparam>
        /// <param name="collection">The collection</param>
        /// <param name="delimiter">The delimiter</param>
        /// <param name="stringExtractor">A method for extracting strings from single items.</param>

        public static string PrintCollection<T>(IEnumerable<T> collection, string delimiter, Func<T, string> stringExtractor)
        {
            // Output is wrapped in parentheses. Items 1, 2, 3 with ", " give "(1, 2, 3)", and an
            // empty collection gives "()".
            var sb = new StringBuilder("(");
            AppendCollection(sb, collection, delimiter, stringExtractor);
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Appends a collection with a delimiter to a StringBuilder,
        /// using the item's ToString() method.
        /// </summary>
        
        public static void AppendCollection<T>(this StringBuilder builder, IEnumerable<T> collection, string delimiter)
        {
            AppendCollection(builder, collection, delimiter, o => o.ToString());
        }

        /// <summary>
        /// Appends a collection with a delimiter to a StringBuilder using a custom string-extractor method.
        /// </summary>
        
        public static void AppendCollection<T>(this StringBuilder builder, IEnumerable<T> collection, string delimiter, Func<T, string> stringExtractor)
        {
            // The flag puts the delimiter only between items, never before the first or after the
            // last.
            bool first = true;
            foreach (var item in collection)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(delimiter);
                }

                builder.Append(stringExtractor(item));
            }
        }

        #region Parsing utils

        /// <summary>
        /// Converts a float to a string culture-invariantly.
        /// </summary>

        public static string FloatToStr(float value)
        {
            // The invariant culture always uses '.' as the decimal separator, so written numbers
            // parse back the same under any locale.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string DoubleToStr(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static float ParseFloat(string str)
        {
            return float.Parse(str, CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(string str)
        {
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        #endregion

        public static IEnumerable<Tuple<T1,T2>> Join<T1,T2>(IEnumerable<T1> x, IEnumerable<T2> y)
        {
            var xEnum = x.GetEnumerator();
            var yEnum = y.GetEnumerator();

            // Stops at the end of the shorter sequence; the remaining items of the longer one are
            // ignored.
            while (xEnum.MoveNext() && yEnum.MoveNext())
            {
                yield return Tuple.Create(xEnum.Current, yEnum.Current);
            }
        }

        public static T[][] ToJaggedArray<T>(T[,] array)
        {
            int rows = array.GetLength(0);
            int columns = array.GetLength(1);

            var result = new T[rows][];

            for (int row = 0; row < rows; row++)
            {
                result[row] = new T[columns];
                for (int col = 0; col < columns; col++)
                {
                    result[row][col] = array[row, col];
                }
            }

            return result;
        }

        public static string Print(this Rectangle rect)
        {
            return String.Format("(L={0},R={1},T={2},B={3}, CX={4},CY={5}, W={6},H={7})",
                rect.Left, rect.Right, rect.Top, rect.Bottom,
                rect.CenterX(), rect.CenterY(),
                rect.Width, rect.Height);
        }

        public static void InitTrace(string filePath)
        {
            // Deleting first makes the file hold only this run's output.
            if (File.Exists(filePath))
                File.Delete(filePath);

            // Trace output goes to both the file and the console.
            Trace.Listeners.Add(new TextWriterTraceListener(filePath));
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));

            // Flushes after every write so the log is complete even if the process ends abruptly.
            Trace.AutoFlush = true;
        }

        // Get all enum values
        public static IEnumerable<T> GetEnumValues<T>()
        {
            var enumType = typeof(T);

            if (!enumType.IsEnum)
            {
                throw new ArgumentException(String.Format("Type {0} is not enum.", enumType.Name));
            }

            // Enum.GetValues returns values sorted by their underlying numeric value. Cast is
            // lazy.
            var values = Enum.GetValues(enumType);
            return values.Cast<T>();
        }

        // Gets an enum value from its name

        public static T ParseEnum<T>(string str)
        {
            // Enum.Parse without the ignoreCase flag is case-sensitive and throws
            // ArgumentException for an unknown name.
            return (T)Enum.Parse(typeof(T), str);
        }

        /// <summary>
        /// Returns the enumeration of array indices in lexicographical order.
        /// </summary>
        /// <param name="sizes">An array of dimension sizes of the array</param>
        /// <returns>1D enumerable containing all index combinations</returns>

        public static IEnumerable<int[]> IndexCombinations(int[] sizes)
        {
            int len = sizes.Length;
            int[] indices = new int[len];
            int i;

            do
            {
                // Each yielded array is a copy, since indices keeps changing after the yield.
                int[] result = new int[len];
                Array.Copy(indices, result, len);
                yield return result;

                i = len - 1;
                // Works like an odometer: the last index moves fastest, and an index that reaches
                // its size wraps to 0 and carries left. Sizes {2, 3} give 00, 01, 02, 10, 11, 12.
                // When the carry passes the first index, i ends at -1 and the loop stops.
                while (i >= 0)
                {
                    indices[i]++;
                    if (indices[i] < sizes[i])
                    {
                        break;
                    }
                    indices[i] = 0;
                    i--;
                }
            }
            while (i >= 0);
        }
    }
}
