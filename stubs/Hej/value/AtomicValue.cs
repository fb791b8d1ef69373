// Plain stand-in for the core engine's AtomicValue: only the members that src/ uses.
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>
    /// An atomic value: an item that is also a sequence of one atomic value. It carries a type
    /// label (its primitive type unless set to a subtype).
    /// </summary>
    public abstract class AtomicValue : Item, AtomicSequence, ConversionResult
    {
        protected AtomicType typeLabel;

        /// <summary>The primitive type of the value (xs:string, xs:decimal ...), xs:integer for integers.</summary>
        public abstract BuiltInAtomicType getPrimitiveType();

        /// <summary>The string value (lexical form) of the value.</summary>
        public abstract string getStringValue();

        /// <summary>The type label: the primitive type unless the value was made as an instance of a subtype.</summary>
        public virtual AtomicType getItemType()
        {
            return typeLabel ?? getPrimitiveType();
        }

        public UType getUType()
        {
            return getItemType().getUType();
        }

        public Genre getGenre()
        {
            return Genre.ATOMIC;
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            return StringView.of(getStringValue());
        }

        public virtual UnicodeString getCanonicalLexicalRepresentation()
        {
            return getUnicodeStringValue();
        }

        public AtomicSequence atomize()
        {
            return this;
        }

        public Item head()
        {
            return this;
        }

        public int getLength()
        {
            return 1;
        }

        public AtomicValue asAtomic()
        {
            return this;
        }

        public virtual bool isNaN()
        {
            return false;
        }

        public virtual bool isUntypedAtomic()
        {
            return false;
        }

        /// <summary>The effective boolean value: defined only for booleans, strings, URIs and numbers (FORG0006 otherwise).</summary>
        public virtual bool effectiveBooleanValue()
        {
            throw new XPathException("Effective boolean value is not defined for an atomic value of type "
                                     + getItemType().getDisplayName(), "FORG0006");
        }

        /// <summary>A copy of this value labelled with a subtype of its type.</summary>
        public AtomicValue copyAsSubType(AtomicType type)
        {
            AtomicValue copy = (AtomicValue)MemberwiseClone();
            copy.typeLabel = type;
            return copy;
        }

        /// <summary>
        /// A key such that two values are equal under XPath "eq" (with the given collation and implicit
        /// timezone) exactly when their keys are equal.
        /// </summary>
        public virtual AtomicMatchKey getXPathMatchKey(StringCollator collator, int implicitTimezone)
        {
            return new ValueKey(getPrimitiveType().getPrimitiveType(), getStringValue());
        }

        public IEnumerator<AtomicValue> GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return getStringValue();
        }

        /// <summary>A match key made of a primitive-type code and a normalized .NET value.</summary>
        protected internal sealed class ValueKey : AtomicMatchKey
        {
            private readonly int kind;
            private readonly object value;

            public ValueKey(int kind, object value)
            {
                this.kind = kind;
                this.value = value;
            }

            /// <summary>The .NET value held: for a string, the string itself.</summary>
            public object getValue()
            {
                return value;
            }

            public override bool Equals(object obj)
            {
                return obj is ValueKey k && k.kind == kind && Equals(k.value, value);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(kind, value);
            }
        }
    }
}
