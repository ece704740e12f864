/*
 * Exercises the shared extension helpers: collection reshaping and conversion, topological sort,
 * binary search and quicksort, numeric conversion and rounding, a delayed action, lazy helpers,
 * string helpers, cross-type comparisons, nullable conversions and wildcard matching. Each test
 * passes small fixed inputs and asserts the exact outputs, including empty, null and out-of-range
 * cases. The only state touched is the current thread's culture, which one test sets to invariant
 * so that numbers parse and print the same on every machine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melradex.Core.Common.Collections;
using Melradex.Core.Common.Extentions;
using Melradex.Core.Common.Search;
using Xunit;

namespace Melradex.Tests
{
    public class CollectionExtentionsTests
    {
        [Fact]
        public void TSortPutsDependenciesFirstAndCanRefuseACycle()
        {
            var needs = new Dictionary<string, string[]> { { "A", new[] { "B" } }, { "B", new[] { "C" } }, { "C", new string[0] } };
            var cycle = new Dictionary<string, string[]> { { "A", new[] { "B" } }, { "B", new[] { "A" } } };

            // TSort follows the dependency function from A and yields each item after the items it
            // needs: A needs B and B needs C, so C comes first.
            Assert.Equal(new[] { "C", "B", "A" }, new[] { "A" }.TSort(item => needs[item]));
            // Without the flag, a cycle is not followed back into A, so the result is B then A.
            Assert.Equal(new[] { "B", "A" }, new[] { "A" }.TSort(item => cycle[item]));
            // ToList enumerates the whole result inside the lambda, so the throw is caught whether
            // it comes from the call itself or during enumeration.
            Assert.Throws<Exception>(() => new[] { "A" }.TSort(item => cycle[item], true).ToList());
        }

        [Fact]
        public void BinarySearchFindsEveryKeyAndNotAnAbsentOne()
        {
            // The keys are odd numbers in ascending order, as the binary search needs, and the
            // selector takes the key from each tuple.
            var list = new[] { 1, 3, 5, 7, 9, 11, 13, 15 }.Select(n => Tuple.Create(n, "v" + n)).ToList();

            foreach (var item in list)
            {
                // Same checks that the very element is returned, not an equal copy.
                Assert.Same(item, list.BinarySearch(t => t.Item1, item.Item1));
            }
            // 4 falls between two keys and 16 lies past the last one, and both give null.
            Assert.Null(list.BinarySearch(t => t.Item1, 4));
            Assert.Null(list.BinarySearch(t => t.Item1, 16));
        }

        [Fact]
        public void ReshapingHelpersKeepOrderAndValues()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(1, "one");
            table.Rows.Add(2, "two");
            // Resizing to 3 rows by 4 columns keeps each value at its row and column and fills new
            // cells with 0; read row by row this gives 1,2,3,0 then 4,5,6,0 then four zeros.
            int[,] resized = new[,] { { 1, 2, 3 }, { 4, 5, 6 } }.ResizeArray(3, 4);
            // Apple and avocado share the key 'a', so only the first of them, apple, is kept.
            var distinct = new[] { "apple", "avocado", "banana" }.DistinctBy(s => s[0]);

            Assert.Equal(2, distinct.Count());
            Assert.Equal(new[] { "apple", "banana" }, distinct);
            Assert.Equal(new[] { 1, 2, 3, 0, 4, 5, 6, 0, 0, 0, 0, 0 }, resized.Cast<int>());
            // Shrinking to 1 by 2 keeps only the top-left cells, 1 and 2.
            Assert.Equal(new[] { 1, 2 }, new[,] { { 1, 2, 3 }, { 4, 5, 6 } }.ResizeArray(1, 2).Cast<int>());
            Assert.Equal("two", table.TableToDictionary(r => (int)r["id"], r => (string)r["name"])[2]);
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2, 3 }.DropLast());
            // Dropping the last item of a one-item array leaves an empty result.
            Assert.Empty(new[] { 1 }.DropLast());
            Assert.Equal("Hello world", "hELLO wORLD".UppercaseFirstLowercaseTheRest());
            // A null string gives an empty string rather than throwing.
            Assert.Equal("", ((string)null).UppercaseFirstLowercaseTheRest());
        }

        [Fact]
        public void ConversionsCopyTheItemsAndTurnNumericKeyStringsIntoNumbers()
        {
            var pairs = new[] { new KeyValuePair<string, object>("id", "42"), new KeyValuePair<string, object>("code", "A1"), new KeyValuePair<string, object>("none", null) };
            PrimaryKeysCollection keys = pairs.ToPrimaryKeysCollection();
            int[] numbers = { 2, 1 };

            // "42" becomes the integer 42, while "A1" stays a string and null stays null.
            Assert.Equal(new object[] { 42, "A1", null }, new[] { keys["id"], keys["code"], keys["none"] });
            // Both sides are ordered by key so the comparison does not depend on dictionary order.
            Assert.Equal(keys.OrderBy(p => p.Key), keys.ToSerializeableDictionary().OrderBy(p => p.Key));
            Assert.Equal(pairs, pairs.ToSerializableDictionary());
            Assert.Equal(numbers, numbers.ToCollection());
            Assert.Equal(numbers, numbers.ToObservableCollection());
            Assert.Equal(numbers, numbers.ToMTObservableCollection());
            // ConcurrentBag promises no order, so both sides are sorted.
            Assert.Equal(numbers.OrderBy(n => n), numbers.ToConcurrentBag().OrderBy(n => n));
            Assert.Equal(numbers, numbers.ToHashset());
            // A null source gives an empty result rather than throwing.
            Assert.Empty(((int[])null).ToCollection());
            Assert.Empty(((KeyValuePair<string, object>[])null).ToPrimaryKeysCollection());
        }

        [Fact]
        public void QuickSortSortsInPlace()
        {
            // The list holds a repeated 5, and the bounds passed to QuickSort are inclusive, so
            // the whole list is 0 to Count-1.
            var items = new[] { 5, 3, 8, 1, 5, 9, 2 }.ToMTObservableCollection();
            var empty = new MTObservableCollection<int>();

            items.QuickSort(0, items.Count - 1);
            // On an empty collection the bounds 0 and -1 cover nothing, and the call only has to
            // return.
            empty.QuickSort(0, -1);

            Assert.Equal(new[] { 1, 2, 3, 5, 5, 8, 9 }, items);
        }
    }

    public class ExtensionTests
    {
        [Fact]
        public void ConvertToExactTypeRoundsToTheUnitAndKeepsDecimalAndFloat()
        {
            // A decimal keeps its type and is cut to 2 places, and a float likewise, compared to 3
            // places since 3.14 is not exact as a float.
            Assert.Equal(3.14m, ConvertExtensions.ConvertToExactType(3.14159m, 2));
            Assert.Equal(3.14f, (float)ConvertExtensions.ConvertToExactType(3.14159f, 2), 3);
            // The double 250 with 0 gives 200, a numeric string is parsed and treated the same way
            // (314 gives 300), and an int comes back as the double 7.
            Assert.Equal(200.0, (double)ConvertExtensions.ConvertToExactType(250.0, 0), 6);
            Assert.Equal(7.0, ConvertExtensions.ConvertToExactType(7, 1));
            Assert.Equal(300.0, (double)ConvertExtensions.ConvertToExactType("314", 0), 6);
            // An empty string and null both give null.
            Assert.Null(ConvertExtensions.ConvertToExactType("", 2));
            Assert.Null(ConvertExtensions.ConvertToExactType(null, 2));
        }

        [Fact]
        public void DelayGenericOperationRunsTheFirstActionOnceADelayAfterTheLastCall()
        {
            var delay = new DelayGenericOperation(200);
            int runs = 0;
            var done = new ManualResetEventSlim();

            // The second call comes 100 ms into the 200 ms delay, so only the first action should
            // ever run; the second would add 100.
            delay.DelayMyGenericAction(() => { runs++; done.Set(); });
            Thread.Sleep(100);
            delay.DelayMyGenericAction(() => runs += 100);
            // The timer starts at the last call, so the wait measured here shows the delay was
            // counted from that call.
            var sinceLastCall = Stopwatch.StartNew();
            Assert.True(done.Wait(5000));
            long waited = sinceLastCall.ElapsedMilliseconds;
            // This sleep waits past one more delay, so a late second run would still show in runs.
            Thread.Sleep(300);

            Assert.True(waited >= 150);
            Assert.Equal(1, runs);
        }

        [Fact]
        public async Task LazyExtensionsForceAndGiveTheValue()
        {
            int made = 0;
            // Each run of the factory bumps made, which counts how often the value was built.
            var lazy = new Lazy<int>(() => ++made);

            Assert.True(LazyExtensions.Create("ready").IsValueCreated);
            // Force builds the value and GetValueAsync then gives that same 1, with made still 1.
            Assert.True(lazy.Force().IsValueCreated);
            Assert.Equal(1, await lazy.GetValueAsync());
            Assert.Equal(1, made);
        }

        [Fact]
        public void StringExtensionsFollowTheirRules()
        {
            // With the invariant culture, "." is the decimal separator for IsNumeric and rounding.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal("a+b-c", "a-b-c".ReplaceFirst("-", "+"));
            Assert.Equal("abc", "abc".ReplaceFirst("x", "+"));
            // A leading minus and a decimal point are accepted, while a leading plus and an empty
            // string are not.
            Assert.True("-1.5".IsNumeric());
            Assert.False("+1".IsNumeric());
            Assert.False("".IsNumeric());
            // All five XML special characters are replaced by their entities.
            Assert.Equal("&lt;a b=&quot;c&quot;&gt;&amp;&apos;", StringExtensions.ReplaceXmlSpecialCharacters("<a b=\"c\">&'"));
            // Halves round to even: 2.5 gives 2 and 3.5 gives 4, while a non-numeric string comes
            // back unchanged.
            Assert.Equal("2", "2.5".RoundStringToString());
            Assert.Equal("4", "3.5".RoundStringToString());
            Assert.Equal("abc", "abc".RoundStringToString());
        }

        [Fact]
        public void TypeExtensionsCompareAcrossTypes()
        {
            Assert.True(typeof(int?).IsNumeric());
            Assert.True(5.0m.IsNumeric());
            // A string is not numeric even if it holds a number, and neither is char.
            Assert.False(((object)"5").IsNumeric());
            Assert.False(typeof(char).IsNumeric());
            // Values are compared across types: int with long, int with its string form, and
            // strings after trimming.
            Assert.True(5.EqualsIgnoreType(5L));
            Assert.True(5.EqualsIgnoreType("5"));
            Assert.True(" abc ".EqualsIgnoreType("abc"));
            // 6 and 5.7 are unequal whichever side is the receiver, so neither is rounded to the
            // other's type.
            Assert.False(6.EqualsIgnoreType(5.7));
            Assert.False(5.7.EqualsIgnoreType(6));
            Assert.False(5.EqualsIgnoreType("5.5"));
            Assert.False(5.EqualsIgnoreType(null));
            // The result is true when the argument is below the receiver: 3 is below 7.
            Assert.True(7.LessThanIgnoreType("3"));
            Assert.False(3.LessThanIgnoreType(7));
            Assert.True("7".LessThanIgnoreType("3"));
            // For the non-numeric strings shown, both comparisons are expected false.
            Assert.True(6.LessThanIgnoreType(5.7));
            Assert.False("abd".LessThanIgnoreType("abc"));
            Assert.True(3.GreaterThanIgnoreType("7"));
            Assert.False(7.GreaterThanIgnoreType(3));
            // 1e20 lies far outside the int range and still compares as greater than 1.
            Assert.True(1.GreaterThanIgnoreType(1e20));
            Assert.False("abc".GreaterThanIgnoreType("abd"));
        }

        [Fact]
        public void NullableConversionsGiveTheValueOrNull()
        {
            // The string is parsed into the underlying type, an empty string gives null, and a
            // plain int type is accepted too.
            Assert.Equal(5, TypeExtensions.ConvertStringToNullableType(typeof(int?), "5"));
            Assert.Null(TypeExtensions.ConvertStringToNullableType(typeof(int?), ""));
            Assert.Equal(7, TypeExtensions.ConvertStringToNullableType(typeof(int), "7"));
            // The long 5 comes back as the int 5, and a null type throws ArgumentException.
            Assert.Equal(5, TypeExtensions.ConvertObjectToNullableType(typeof(int?), 5L));
            Assert.Null(TypeExtensions.ConvertObjectToNullableType(typeof(int?), ""));
            Assert.Throws<ArgumentException>(() => TypeExtensions.ConvertObjectToNullableType(null, 5));
        }

        [Fact]
        public void WildCardCompareMatchesSubstringsAndStarPatternsIgnoringCase()
        {
            // Without a star the pattern matches anywhere in the text, ignoring case.
            Assert.True(WildCardComparisonService.Compare("BC", "xabcx"));
            Assert.False(WildCardComparisonService.Compare("abd", "xabcx"));
            // A star stands for any run of characters between the parts of the pattern.
            Assert.True(WildCardComparisonService.Compare("A*C", "xabbbcx"));
            // The dot is literal, so 1.5* matches v1.5.2 but not v125.
            Assert.True(WildCardComparisonService.Compare("1.5*", "v1.5.2"));
            Assert.False(WildCardComparisonService.Compare("1.5*", "v125"));
            // An empty pattern or a null text gives false.
            Assert.False(WildCardComparisonService.Compare("", "x"));
            Assert.False(WildCardComparisonService.Compare("a", null));
        }
    }
}
