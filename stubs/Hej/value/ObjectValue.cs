// Plain stand-in for the core engine's ObjectValue: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>An external-object item wrapping a .NET object of type T.</summary>
    public class ObjectValue<T> : AnyExternalObject
    {
        private readonly T value;

        public ObjectValue(T value)
        {
            this.value = value;
        }

        public T getObject() => value;
        public object getWrappedObject() => value;
        public Genre getGenre() => Genre.EXTERNAL;
        public string getStringValue() => value == null ? "" : value.ToString();
        public UnicodeString getUnicodeStringValue() => StringView.of(getStringValue());
        public bool effectiveBooleanValue() => true;

        /// <summary>Atomizing an external object gives its string value as xs:string.</summary>
        public AtomicSequence atomize()
        {
            return new StringValue(getStringValue());
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectValue<T> o && Equals(o.value, value);
        }

        public override int GetHashCode()
        {
            return value == null ? 0 : value.GetHashCode();
        }
    }
}
