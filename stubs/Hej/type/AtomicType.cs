// Plain stand-in for the core engine's AtomicType: only the members that src/ uses.
using Saxon.Hej.str;
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>A built-in or user-defined atomic type.</summary>
    public interface AtomicType : SimpleType, PlainType
    {
        bool isOrdered(bool optimistic);
        StringConverter getStringConverter(ConversionRules rules);
        ValidationFailure validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules);
    }
}
