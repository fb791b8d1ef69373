// Plain stand-in for the core engine's MapItem: the abstract base of XDM maps; only the members that src/ calls or overrides.
using Saxon.Hej.expr;
using Saxon.Hej.ma.map;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.om
{
    /// <summary>
    /// An XDM map. Subclasses supply the entries; the item-level behaviour (a map is a function of
    /// arity one, cannot be atomized and has no string value) is given here.
    /// </summary>
    public abstract class MapItem : Function
    {
        public abstract GroundedValue get(AtomicValue key);

        public abstract int size();

        public abstract bool isEmpty();

        public abstract AtomicIterator keys();

        public abstract System.Collections.Generic.IEnumerable<KeyValuePair> keyValuePairs();

        public abstract MapItem addEntry(AtomicValue key, GroundedValue value);

        public abstract MapItem remove(AtomicValue key);

        public abstract bool conforms(AtomicType keyType, Saxon.Hej.value.SequenceType valueType, TypeHierarchy th);

        public abstract MapType getItemType(TypeHierarchy th);

        public abstract UType getKeyUType();

        public virtual Genre getGenre()
        {
            return Genre.MAP;
        }

        public virtual int getArity()
        {
            return 1;
        }

        public virtual string getDescription()
        {
            return "map";
        }

        public virtual FunctionItemType getFunctionItemType()
        {
            return MapType.ANY_MAP_TYPE;
        }

        /// <summary>Calling a map with one key returns the value for that key (empty if absent).</summary>
        public virtual Sequence call(XPathContext context, Sequence[] args)
        {
            AtomicValue key = (AtomicValue)args[0].head();
            GroundedValue value = key == null ? null : get(key);
            return value ?? (Sequence)EmptySequence.getInstance();
        }

        public virtual AtomicSequence atomize()
        {
            throw new XPathException("Cannot atomize a map (" + toShortString() + ")", "FOTY0013");
        }

        public virtual string getStringValue()
        {
            throw new UncheckedXPathException(new XPathException("A map has no string value", "FOTY0014"));
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            return StringView.of(getStringValue());
        }

        public virtual bool effectiveBooleanValue()
        {
            throw new XPathException("A map item has no effective boolean value", "FORG0006");
        }

        public virtual string toShortString()
        {
            return "map{(:size " + size() + ":)}";
        }
    }
}
