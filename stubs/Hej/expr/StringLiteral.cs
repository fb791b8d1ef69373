// Plain stand-in for the core engine's StringLiteral class: only the members that src/ uses.
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a literal whose value is a single string.</summary>
    public class StringLiteral : Literal
    {
        public StringLiteral(StringValue value) : base(value)
        {
        }

        public StringLiteral(string value) : base(new StringValue(value))
        {
        }

        public UnicodeString getString()
        {
            return ((StringValue)getGroundedValue()).getUnicodeStringValue();
        }

        public string stringify()
        {
            return ((StringValue)getGroundedValue()).getStringValue();
        }
    }
}
