using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.ee.optim;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Xunit;

namespace Tests
{
    /// <summary>The optimizer's run-time classes: general comparisons and searchable sequences.</summary>
    public class OptimizerTests
    {
        /// <summary>
        /// Each context comes from a new licensed configuration and Controller.
        /// </summary>
        private static XPathContext Context() => new Controller(Licensed.Configuration()).newXPathContext();

        private static Literal Ints(params long[] values) =>
            Literal.makeLiteral(SequenceExtent.makeSequenceExtent(values.Select(v => (Item)new Int64Value(v)).ToList()));

        private static SearchableValue Strings(params string[] values) =>
            SearchableValue.makeSearchableValue(SequenceExtent.makeSequenceExtent(
                values.Select(v => (Item)StringValue.makeStringValue(v)).ToList()).iterate());

        private static string Join(SequenceIterator iter)
        {
            List<string> parts = new List<string>();
            Item item;
            while ((item = iter.next()) != null)
            {
                parts.Add(item.getStringValue());
            }
            return string.Join(" ", parts);
        }

        [Fact]
        public void ManyToManyComparisonUsesItsOperator()
        {
            // (3, 1) < (2, 0): the first pair decides nothing, so both sides are read as sequences.
            GeneralComparisonEE gc = new GeneralComparisonEE(Ints(3, 1), Token.LT, Ints(2, 0));
            gc.setAtomicComparer(NumericComparer.getInstance());
            // 1 < 2 holds, so the result is true even though the first pair, 3 and 2, fails.
            Assert.True(gc.effectiveBooleanValue(Context()));
        }

        [Theory]
        [InlineData(-1, 2, "a")]
        [InlineData(-5, 2, "")]
        public void SubsequenceCountsFromTheGivenStart(int start, int length, string expected)
        {
            // A start of -1 with length 2 reaches only the first item. A start of -5 ends before
            // any item.
            Assert.Equal(expected, Join(Strings("a", "b", "c").subsequence(start, length).iterate()));
        }

        [Fact]
        public void SmallSearchReturnsEachMatchingItemOnce()
        {
            // Every item's keys are ("k1", "k2"), and both are sought, so every item matches twice.
            Literal keys = Literal.makeLiteral(Strings("k1", "k2"));
            SequenceIterator found = Strings("a", "b", "c").findItems(keys, Strings("k1", "k2").iterate(),
                false, false, CodepointCollatingComparer.getInstance(), Context());
            // Each matching item is returned once, in its original order, however many keys it
            // matches.
            Assert.Equal("a b c", Join(found));
        }
    }
}
