// Plain stand-in for the core engine's ZenoSequence: only the members that src/ uses.
using System.Linq;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.zeno
{
    /// <summary>A grounded sequence held in an immutable chain, so that appending makes a new sequence cheaply.</summary>
    public class ZenoSequence : GroundedValue
    {
        private readonly ZenoChain<Item> chain;

        public ZenoSequence() : this(new ZenoChain<Item>())
        {
        }

        public ZenoSequence(ZenoChain<Item> chain)
        {
            this.chain = chain;
        }

        public ZenoSequence append(Item item)
        {
            return new ZenoSequence(chain.add(item));
        }

        public ZenoSequence appendSequence(GroundedValue sequence)
        {
            return new ZenoSequence(chain.addAll(sequence.asIterable()));
        }

        public Item head() => chain.size() == 0 ? null : chain.get(0);
        public int getLength() => chain.size();
        public Item itemAt(int n) => n >= 0 && n < chain.size() ? chain.get(n) : null;
        public SequenceIterator iterate() => SequenceExtent.makeSequenceExtent(chain.ToList()).iterate();

        public GroundedValue subsequence(int start, int length)
        {
            if (start < 0)
            {
                length += start;
                start = 0;
            }
            return new ZenoSequence(new ZenoChain<Item>().addAll(chain.Skip(start).Take(System.Math.Max(0, length))));
        }

        public bool effectiveBooleanValue() => SequenceExtent.makeSequenceExtent(chain.ToList()).effectiveBooleanValue();

        public string getStringValue() => SequenceTool.stringify(this);

        public UnicodeString getUnicodeStringValue() => SequenceTool.getStringValue(this);

        public GroundedValue reduce()
        {
            return chain.size() == 0 ? EmptySequence.getInstance() : chain.size() == 1 ? chain.get(0) : this;
        }

        public string toShortString() => "(" + string.Join(", ", chain.Take(3).Select(i => i.getStringValue())) + (chain.size() > 3 ? ", ...)" : ")");
    }
}
