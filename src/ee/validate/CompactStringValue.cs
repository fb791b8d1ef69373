/*
 * Holds one string value as a char array and presents it as an atomic sequence of length one. Most
 * accessors build a new string or StringValue from the array on each call, and iteration and
 * subsequencing go through that StringValue. Equality compares only the character content of other
 * CompactStringValue instances.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.expr;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.validate
{
	/// <summary>
	/// Always a one-item sequence: itemAt returns null for any index but 0.
	/// </summary>
	public class CompactStringValue : AtomicSequence
    {

        /// <summary>
        /// The only state. The string is copied into an array when the object is built.
        /// </summary>
        internal char[] value;

        public CompactStringValue(UnicodeString content)
        {
            // The content is first turned into a string, then into chars.
            value = content.ToString().ToCharArray();
        }

        /*@NotNull*/
        public Item head()
        {
            // Each call returns a new StringValue, so callers cannot rely on getting the same
            // instance twice.
            return new StringValue(new string(value));
        }

        /*@NotNull*/
        public SequenceIterator iterate()
        {
            return SingleAtomicIterator.makeIterator((StringValue)head());
        }

        /*@Nullable*/
        public Item itemAt(int n)
        {
            if (n != 0)
            {
                return null;
            }
            else
            {
                return (StringValue)head();
            }
        }

        public int getLength()
        {
            return 1;
        }

        public UnicodeString getCanonicalLexicalRepresentation()
        {
            return getUnicodeStringValue();
        }

        /// <summary>
        /// Objects of any other class, including a StringValue with the same text, are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CompactStringValue))
            {
                return false;
            }
            else
            {
                return Arrays.Equals(value, ((CompactStringValue)obj).value);
            }
        }

        /// <summary>
        /// A base-31 polynomial over the chars. For "ab": 31 × 97 + 98 = 3105, and the empty string
        /// gives 0.
        /// </summary>
        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < value.Length; i++)
            {
                h = 31 * h + value[i];
            }
            return h;
        }

        /*@NotNull*/
        public UnicodeString getUnicodeStringValue()
        {
            return StringView.of(new string(value)).tidy();
        }

        /*@Nullable*/
        public string getStringValue()
        {
            return new string(value);
        }

        /*@NotNull*/
        public GroundedValue subsequence(int start, int length)
        {
            return ((StringValue)head()).subsequence(start, length);
        }

        public bool effectiveBooleanValue()
        {
            // As for strings, the effective boolean value is false only for the empty string.
            return value.Length != 0; // EBV(string)
        }

        /*@NotNull*/
        public GroundedValue reduce()
        {
            return (StringValue)head();
        }

        /**
         * Return an enumeration over the single string value held by this sequence
         *
         * @return an enumeration as described above
         */

        /*@NotNull*/
        /*@Override*/
        public IEnumerator<AtomicValue> GetEnumerator()
        {
            return new MonoIterator<AtomicValue>((StringValue)head());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /*@NotNull*/
        public override string ToString()
        {
            return new string(value);
        }

        /*@NotNull*/
        public virtual GroundedValue materialize()
        {
            return SequenceTool.toGroundedValue(iterate());
        }

        /*@NotNull*/
        public virtual string toShortString()
        {
            return Err.depictSequence(this).ToString();
        }

        /*@NotNull*/
        public virtual IEnumerable<Item> asIterable()
        {
            return new GroundedValueAsIterable(this);
        }

        /**
         * Ask whether this value contains a given node
         *
         * @param sought the node of which we are seeking a match
         * @return true if this value contains a node whose identity matches that of the supplied node
         */

        public virtual bool containsNode(/*@NotNull*/ NodeInfo sought)
        {
            return SingletonIntersectExpression.containsNode(iterate(), sought);
        }

        /*@NotNull*/
        /*@Override*/
        public virtual GroundedValue concatenate(params GroundedValue[] others)
        {
            // Joins this one-item sequence with the others into a ZenoChain, keeping their order.
            ZenoChain<Item> chain = new ZenoChain<Item>();
            chain = chain.addAll(asIterable());
            foreach (GroundedValue other in others)
            {
                chain = chain.addAll(other.asIterable());
            }
            return new ZenoSequence(chain);
        }

        /*@NotNull*/
        /*@Override*/
        public virtual Sequence makeRepeatable()
        {
            // Already a fixed value, so the object itself is returned.
            return this;
        }




    }

}
