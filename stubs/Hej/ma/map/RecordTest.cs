// Plain stand-in for the core engine's RecordTest: only the members that src/ uses.
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.map
{
    /// <summary>A record type: a map type giving the names and types of the fields (some optional), possibly extensible.</summary>
    public class RecordTest : FunctionItemType
    {
        private readonly IList<string> names;
        private readonly IList<SequenceType> types;
        private readonly ICollection<string> optionalFields;
        private readonly bool extensible;

        public RecordTest(IList<string> names, IList<SequenceType> types, ICollection<string> optionalFields, bool extensible)
        {
            this.names = names;
            this.types = types;
            this.optionalFields = optionalFields;
            this.extensible = extensible;
        }
        public bool isAtomicType() => false;
        public bool isPlainType() => false;

        /// <summary>A map matches if every required field is present, each field value fits its type, and (unless extensible) there are no other keys.</summary>
        public bool matches(Item item, TypeHierarchy th)
        {
            if (!(item is MapItem map))
            {
                return false;
            }
            for (int i = 0; i < names.Count; i++)
            {
                GroundedValue v = map.get(new StringValue(names[i]));
                if (v == null)
                {
                    if (!optionalFields.Contains(names[i]))
                    {
                        return false;
                    }
                    continue;
                }
                int n = v.getLength();
                int card = types[i].getCardinality();
                if ((n == 0 && !Cardinality.allowsZero(card)) || (n > 1 && !Cardinality.allowsMany(card))
                    || (n == 1 && (card & Saxon.Hej.expr.StaticProperty.ALLOWS_ONE) == 0))
                {
                    return false;
                }
                foreach (Item it in v.asIterable())
                {
                    if (!types[i].getPrimaryType().matches(it, th))
                    {
                        return false;
                    }
                }
            }
            if (!extensible)
            {
                foreach (KeyValuePair pair in map.keyValuePairs())
                {
                    if (!(pair.key is StringValue) || !names.Contains(pair.key.getStringValue()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public ItemType getPrimitiveItemType() => MapType.ANY_MAP_TYPE;
        /// <summary>
        /// This throws NotSupportedException, as do getDefaultPriority and getBasicAlphaCode below.
        /// The full engine's RecordTest instead returns a type code, a pattern priority and an
        /// alphacode.
        /// </summary>
        public int getPrimitiveType() => throw new System.NotSupportedException("Primitive type code of a non-atomic, non-node item type: needs the full engine, which this stand-in does not contain");
        public UType getUType() => UType.FUNCTION;
        public PlainType getAtomizedItemType() => null;
        public double getDefaultPriority() => throw new System.NotSupportedException("Default priority of a record type pattern: needs the full engine, which this stand-in does not contain");
        public string getBasicAlphaCode() => throw new System.NotSupportedException("Alphacode of a record type: needs the full engine, which this stand-in does not contain");
        public SequenceType[] getArgumentTypes() => new[] { SequenceType.SINGLE_ATOMIC };
        public SequenceType getResultType() => SequenceType.ANY_SEQUENCE;

        public string toExportString()
        {
            return "record(" + string.Join(", ", names.Select((n, i) => n + (optionalFields.Contains(n) ? "?" : "") + " as " + types[i]))
                   + (extensible ? ", *" : "") + ")";
        }

        public override string ToString() => toExportString();
    }
}
