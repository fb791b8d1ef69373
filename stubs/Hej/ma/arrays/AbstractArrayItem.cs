// Plain stand-in for the core engine's AbstractArrayItem: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Hej.ma.arrays
{
    /// <summary>The item-level behaviour shared by array implementations; the members are supplied by subclasses.</summary>
    public abstract class AbstractArrayItem : ArrayItem
    {
        public abstract GroundedValue get(int index);
        public abstract ArrayItem put(int index, GroundedValue newValue);
        public abstract int arrayLength();
        public abstract bool isEmpty();
        public abstract IEnumerable<GroundedValue> members();
        public abstract ArrayItem concat(ArrayItem other);
        public abstract ArrayItem remove(int index);
        public abstract ArrayItem removeSeveral(IntSet positions);
        public abstract ArrayItem subArray(int start, int end);
        public abstract ArrayItem insert(int position, GroundedValue member);

        public Genre getGenre() => Genre.ARRAY;
        public int getArity() => 1;
        public string getDescription() => "array";
        public FunctionItemType getFunctionItemType() => ArrayItemType.ANY_ARRAY_TYPE;

        /// <summary>Atomizing an array atomizes each of its members in turn.</summary>
        public AtomicSequence atomize()
        {
            List<AtomicValue> result = new List<AtomicValue>();
            foreach (GroundedValue member in members())
            {
                foreach (Item item in member.asIterable())
                {
                    result.AddRange(item.atomize());
                }
            }
            return new AtomicArray(result);
        }

        /// <summary>Calling an array with a position (1-based) returns that member (FOAY0001 if out of range).</summary>
        public Sequence call(XPathContext context, Sequence[] args)
        {
            IntegerValue subscript = (IntegerValue)args[0].head();
            int index = subscript.asSubscript() - 1;
            if (index < 0 || index >= arrayLength())
            {
                throw new XPathException("Array index " + subscript + " out of range (1 to " + arrayLength() + ")", "FOAY0001");
            }
            return get(index);
        }

        public string getStringValue()
        {
            throw new UncheckedXPathException(new XPathException("An array has no string value", "FOTY0014"));
        }

        public UnicodeString getUnicodeStringValue() => StringView.of(getStringValue());

        public bool effectiveBooleanValue()
        {
            throw new XPathException("Effective boolean value is not defined for an array", "FORG0006");
        }

        public string toShortString()
        {
            return "[" + string.Join(", ", members().Take(3).Select(m => m.toShortString())) + (arrayLength() > 3 ? ", ...]" : "]");
        }
    }
}
