// Plain stand-in for the core engine's IntegerRange: only the members that src/ uses.
using System.Text;
using Saxon.Hej.om;
using Saxon.Hej.str;

namespace Saxon.Hej.value
{
    /// <summary>The sequence of integers start, start+step, ... up to end (as made by "start to end").</summary>
    public sealed class IntegerRange : GroundedValue
    {
        private readonly long start;
        private readonly long step;
        private readonly long end;

        public IntegerRange(long start, long step, long end)
        {
            this.start = start;
            this.step = step;
            this.end = end;
        }

        public long getStart() => start;
        public long getStep() => step;
        public long getEnd() => end;

        public int getLength()
        {
            return end < start ? 0 : (int)((end - start) / step + 1);
        }

        public Item head() => getLength() == 0 ? null : new Int64Value(start);

        public Item itemAt(int n)
        {
            return n >= 0 && n < getLength() ? new Int64Value(start + n * step) : null;
        }

        public SequenceIterator iterate()
        {
            return new Iter(this);
        }

        public GroundedValue subsequence(int from, int length)
        {
            if (from < 0)
            {
                length += from;
                from = 0;
            }
            int n = System.Math.Min(length, getLength() - from);
            if (n <= 0)
            {
                return EmptySequence.getInstance();
            }
            return new IntegerRange(start + from * step, step, start + (from + n - 1) * step);
        }

        public bool effectiveBooleanValue()
        {
            if (getLength() == 0)
            {
                return false;
            }
            if (getLength() == 1)
            {
                return start != 0;
            }
            throw new Saxon.Hej.trans.XPathException("Effective boolean value is not defined for a sequence of two or more integers", "FORG0006");
        }

        public UnicodeString getUnicodeStringValue() => StringView.of(getStringValue());

        public string getStringValue()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < getLength(); i++)
            {
                if (i > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(start + i * step);
            }
            return sb.ToString();
        }

        public GroundedValue reduce()
        {
            int n = getLength();
            return n == 0 ? EmptySequence.getInstance() : n == 1 ? (GroundedValue)new Int64Value(start) : this;
        }

        public string toShortString()
        {
            return start + " to " + end;
        }

        private sealed class Iter : SequenceIterator
        {
            private readonly IntegerRange range;
            private int index;

            public Iter(IntegerRange range)
            {
                this.range = range;
            }

            public Item next()
            {
                return range.itemAt(index++);
            }
        }
    }
}
