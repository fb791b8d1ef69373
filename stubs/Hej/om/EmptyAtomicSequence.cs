// Plain stand-in for the core engine's EmptyAtomicSequence: the atomic sequence with no items.
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    public sealed class EmptyAtomicSequence : AtomicSequence
    {
        private static readonly EmptyAtomicSequence THE_INSTANCE = new EmptyAtomicSequence();

        private EmptyAtomicSequence()
        {
        }

        public static EmptyAtomicSequence getInstance()
        {
            return THE_INSTANCE;
        }

        public Item head()
        {
            return null;
        }

        public SequenceIterator iterate()
        {
            return EmptyIterator.getInstance();
        }

        public Item itemAt(int n)
        {
            return null;
        }

        public GroundedValue subsequence(int start, int length)
        {
            return this;
        }

        public int getLength()
        {
            return 0;
        }

        public bool effectiveBooleanValue()
        {
            return false;
        }

        public UnicodeString getUnicodeStringValue()
        {
            return EmptyUnicodeString.getInstance();
        }

        public string getStringValue()
        {
            return "";
        }

        public GroundedValue reduce()
        {
            return this;
        }

        public string toShortString()
        {
            return "()";
        }

        public IEnumerator<AtomicValue> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }    }
}
