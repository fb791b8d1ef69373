/*
 * Tests several extension functions by calling each one's call method directly, with a null
 * context and an array of argument sequences, and reading the result back as strings or array
 * lengths. Integers builds the input sequences from longs, and Strings turns a result into its
 * items' string values in order, so each assertion compares plain text. The cases cover Slice with
 * a range and with explicit subscripts, GroupStarting with a predicate function, and DecimalDivide
 * with a scale and with an empty first operand.
 */
using System.Collections.Generic;
using Saxon.Eej.functions.extfn;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Singulink.Numerics;
using Xunit;

namespace Tests
{
    /// <summary>The extension functions that compute their result themselves.</summary>
    public class ExtensionFunctionTests
    {
        private static GroundedValue Integers(params long[] values)
        {
            List<Item> items = new List<Item>();
            foreach (long v in values)
            {
                items.Add(new Int64Value(v));
            }
            return SequenceExtent.makeSequenceExtent(items);
        }

        /// <summary>
        /// Reads until next returns null, which marks the end of the sequence, keeping each item's
        /// string value in the order the iterator gives them.
        /// </summary>
        private static List<string> Strings(Sequence result)
        {
            List<string> strings = new List<string>();
            SequenceIterator iter = result.iterate();
            Item item;
            while ((item = iter.next()) != null)
            {
                strings.Add(item.getStringValue());
            }
            return strings;
        }

        [Fact]
        public void SliceByRangeTakesThePositionsOfTheRange()
        {
            Sequence input = Integers(10, 20, 30, 40, 50);
            // The lazy path for a positive range must agree with the item-by-item path.
            Assert.Equal(new[] { "20", "30" }, Strings(new Slice().call(null, new Sequence[] { input, new IntegerRange(2, 1, 3) })));
            Assert.Equal(new[] { "20", "30" }, Strings(new Slice().call(null, new Sequence[] { input, Integers(2, 3) })));
        }

        [Fact]
        public void SliceCountsNegativeSubscriptsFromTheEndAndSkipsZeroAndOverflow()
        {
            Sequence input = Integers(10, 20, 30, 40);
            // Traced: -1 counts back from the end to 40, 0 and 5 (past the four items) give
            // nothing, and 1 gives 10, so the output follows the order of the subscripts, not the
            // order of the input.
            Assert.Equal(new[] { "40", "10" }, Strings(new Slice().call(null, new Sequence[] { input, Integers(-1, 0, 5, 1) })));
        }

        [Fact]
        public void GroupStartingBeginsAGroupAtTheFirstItemAndAtEachMatch()
        {
            // The predicate is true for odd integers, so for 1 2 3 4 groups start at 1 and at 3,
            // each holding two items.
            Function odd = new CallableFunction(1, new CallableDelegate((context, arguments) =>
                BooleanValue.get(((Int64Value)arguments[0].head()).longValue() % 2 == 1)), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
            string GroupSizes(Sequence input)
            {
                List<string> sizes = new List<string>();
                SequenceIterator iter = new GroupStarting().call(null, new Sequence[] { input, odd }).iterate();
                Item array;
                while ((array = iter.next()) != null)
                {
                    // Each group comes back as an array item, so its length is the size of the
                    // group.
                    sizes.Add(((ArrayItem)array).arrayLength().ToString());
                }
                return string.Join(" ", sizes);
            }
            Assert.Equal("2 2", GroupSizes(Integers(1, 2, 3, 4)));
            // An empty input gives no groups at all, so the joined text is empty.
            Assert.Equal("", GroupSizes(EmptySequence.getInstance()));
        }

        [Fact]
        public void DecimalDivideTruncatesTheQuotientToTheScale()
        {
            Sequence[] args = { new BigDecimalValue(BigDecimal.Parse("2")), new BigDecimalValue(BigDecimal.Parse("3")), new Int64Value(2) };
            // 2 / 3 is 0.666..., and truncating it to scale 2 gives 0.66, not the rounded 0.67.
            Assert.Equal(new[] { "0.66" }, Strings(new DecimalDivide().call(null, args)));
        }

        [Fact]
        public void DecimalDivideOfAnEmptyOperandIsEmpty()
        {
            Sequence[] args = { EmptySequence.getInstance(), new BigDecimalValue(BigDecimal.Parse("3")), new Int64Value(2) };
            Assert.Empty(Strings(new DecimalDivide().call(null, args)));
        }
    }
}
