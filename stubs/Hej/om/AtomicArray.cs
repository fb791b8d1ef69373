// Plain stand-in for the core engine's AtomicArray: an atomic sequence held in a .NET list.
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej.str;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    /// <summary>A sequence of atomic values held in memory, in order.</summary>
    public class AtomicArray : AtomicSequence
    {
        private readonly List<AtomicValue> content;

        public AtomicArray(IEnumerable<AtomicValue> content)
        {
            this.content = new List<AtomicValue>(content);
        }

        public Item head()
        {
            return content.Count == 0 ? null : content[0];
        }

        public SequenceIterator iterate()
        {
            return new ListIterator.Of<AtomicValue>(content);
        }

        public Item itemAt(int n)
        {
            return n >= 0 && n < content.Count ? content[n] : null;
        }

        public int getLength()
        {
            return content.Count;
        }

        public GroundedValue subsequence(int start, int length)
        {
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            if (start >= content.Count || length <= 0)
            {
                return new AtomicArray(new List<AtomicValue>());
            }
            if (start + length > content.Count)
            {
                length = content.Count - start;
            }
            return new AtomicArray(content.GetRange(start, length));
        }

        /// <summary>The effective boolean value: false if empty, else that of a single value; more than one value is an error.</summary>
        public bool effectiveBooleanValue()
        {
            if (content.Count == 0)
            {
                return false;
            }
            if (content.Count == 1)
            {
                return content[0].effectiveBooleanValue();
            }
            throw new Saxon.Hej.trans.XPathException(
                "Effective boolean value is not defined for a sequence of two or more atomic values", "FORG0006");
        }

        public UnicodeString getUnicodeStringValue()
        {
            return SequenceTool.getStringValue(this);
        }

        public string getStringValue()
        {
            return SequenceTool.stringify(this);
        }

        public GroundedValue reduce()
        {
            // An empty array stays an AtomicArray in this stub. The engine reduces an empty value
            // to the empty sequence.
            if (content.Count == 1)
            {
                return content[0];
            }
            return this;
        }

        public string toShortString()
        {
            return "(" + getStringValue() + ")";
        }

        public IEnumerator<AtomicValue> GetEnumerator()
        {
            return content.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }    }
}
