/*
 * Preconditions are tests on a candidate item, each evaluated at most once per
 * PreconditionMatcher. The first call to isSatisfied runs the subclass test and stores the answer
 * in the matcher's slot for this precondition; later calls read that slot. Each subclass obtains a
 * characteristic's value from the matcher, which also computes it only once, and compares it with
 * a required value. Equals and GetHashCode let equal preconditions act as one dictionary key, so a
 * map from precondition to rules, as built by PatternOptimizer.addPrecondition, holds one entry
 * per distinct test. The slot number must be set before the first isSatisfied call.
 */
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using System;

namespace Saxon.Eej.ee.trans
{
    public abstract class Precondition
    {

        /// <summary>
        /// Unknown is zero, the default for a fresh int array, so every slot of a new matcher's
        /// state array starts out unknown without explicit initialization.
        /// </summary>
        public const int PRECONDITION_UNKNOWN = 0;
        public const int PRECONDITION_FALSE = -1;
        public const int PRECONDITION_TRUE = 1;

        /// <summary>
        /// Index into the matcher's preconditionState array; that array is sized from the count of
        /// preconditions in the rule chain's optimization data.
        /// </summary>
        internal int slotNumber; // assigned after initial allocation

        public void setSlotNumber(int slotNumber)
        {
            this.slotNumber = slotNumber;
        }

        /// <summary>
        /// For example, a slot holding 0 runs testPrecondition; a true result stores 1, and the
        /// next call on the same matcher returns true with no new test.
        /// </summary>
        public bool isSatisfied(PreconditionMatcher matcher)
        {
            int known = matcher.getPreconditionState(slotNumber);
            if (known == PRECONDITION_UNKNOWN)
            {
                bool result = testPrecondition(matcher);
                matcher.setPreconditionState(slotNumber, result);
                return result;
            }
            else
            {
                return known == PRECONDITION_TRUE;
            }
        }

        /// <summary>
        /// Computes the real answer for the current item; called only when the cached state is
        /// unknown.
        /// </summary>
        protected internal abstract bool testPrecondition(PreconditionMatcher matcher);
        
        // StringHashPrecondition tests a characteristic against a required value
        public class StringHashPrecondition : Precondition
        {
            private readonly Characteristic characteristic;
            private readonly int hash;
            private readonly StringCollator collator;

            /// <summary>
            /// Only the hash code of the required key is kept, not the key itself, so this test
            /// checks for a matching hash.
            /// </summary>
            public StringHashPrecondition(Characteristic characteristic, AtomicMatchKey required, StringCollator collator)
            {
                this.characteristic = characteristic;
                this.collator = collator;
                hash = required.GetHashCode();
            }

            protected internal override bool testPrecondition(PreconditionMatcher matcher)
            {
                // The characteristic's value for this subclass is an IntSet of hash codes; the
                // test passes when it contains the required hash.
                IntSet values = (IntSet) matcher.obtainCharacteristic(characteristic);
                return values.contains(hash);
            }

            public override int GetHashCode()
            {
                int h0 = characteristic.GetHashCode();
                return h0 ^ hash;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is StringHashPrecondition))
                {
                    return false;
                }
                StringHashPrecondition s2 = (StringHashPrecondition) obj;
                // The collator is compared by reference, so the same key under two different
                // collator instances gives two distinct preconditions.
                return collator == s2.collator && hash == s2.hash && characteristic.Equals(s2.characteristic);
            }

            public override string ToString()
            {
                return "hash(" + characteristic + ")=" + Utils.intToHexString(hash);
            }
        }

        
        // NumericComparisonPrecondition tests a characteristic against a required value
        public class NumericComparisonPrecondition : Precondition
        {
            private readonly Characteristic characteristic;
            private readonly long required;

            public NumericComparisonPrecondition(Characteristic characteristic, long required)
            {
                this.characteristic = characteristic;
                this.required = required;
            }

            protected internal override bool testPrecondition(PreconditionMatcher matcher)
            {
                NumericValue values = (NumericValue) matcher.obtainCharacteristic(characteristic);
                // A NaN value fails the test, because NaN is not equal to any number.
                return !values.isNaN() && values.compareTo(required) == 0;
            }

            public override int GetHashCode()
            {
                int h0 = characteristic.GetHashCode();
                // The cast keeps only the low 32 bits, so 4294967301 (2^32+5) hashes the same as
                // 5; Equals still compares the full long.
                return h0 ^ (int) required;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is NumericComparisonPrecondition))
                {
                    return false;
                }
                NumericComparisonPrecondition s2 = (NumericComparisonPrecondition) obj;
                return required == s2.required && characteristic.Equals(s2.characteristic);
            }

            public override string ToString()
            {
                return "hash(" + characteristic + ")=" + Utils.longToHexString(required);
            }
        }

        // BooleanPrecondition tests a characteristic against boolean true
        public class BooleanPrecondition : Precondition
        {
            private readonly Characteristic characteristic;

            public BooleanPrecondition(Characteristic characteristic)
            {
                this.characteristic = characteristic;
            }

            protected internal override bool testPrecondition(PreconditionMatcher matcher)
            {
                // The characteristic's value must be a BooleanValue, and the test is its truth
                // value.
                return ((BooleanValue) matcher.obtainCharacteristic(characteristic)).getBooleanValue();
            }

            public override int GetHashCode()
            {
                int h0 = characteristic.GetHashCode();
                // A fixed constant is XORed in, so this hash differs from the characteristic's own
                // hash code.
                return h0 ^ 7720;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is BooleanPrecondition))
                {
                    return false;
                }
                BooleanPrecondition s2 = (BooleanPrecondition) obj;
                return characteristic.Equals(s2.characteristic);
            }

            public override string ToString()
            {
                return characteristic.ToString();
            }
        }
    }
}
