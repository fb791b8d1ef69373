// Plain stand-in for the core engine's Function interface: only the members that src/ calls.
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>
    /// A function item: it has a name (perhaps none), an arity and a type, and can be called.
    /// As XPath requires, a plain function item has no string value, no effective boolean value and
    /// cannot be atomized (maps and arrays give their own answers).
    /// </summary>
    public interface Function : Item, Callable
    {
        FunctionItemType getFunctionItemType();

        int getArity();

        string getDescription();

        /// <summary>The annotations declared on the function; a plain function item has none.</summary>
        AnnotationList getAnnotations() => AnnotationList.EMPTY;

        Genre Item.getGenre() => Genre.FUNCTION;

        AtomicSequence Item.atomize() => throw new XPathException("Function items cannot be atomized", "FOTY0013");

        string GroundedValue.getStringValue() =>
            throw new UncheckedXPathException(new XPathException("A function item has no string value", "FOTY0014"));

        UnicodeString GroundedValue.getUnicodeStringValue() => StringView.of(getStringValue());

        bool GroundedValue.effectiveBooleanValue() =>
            throw new XPathException("Effective boolean value is not defined for a function item", "FORG0006");

        string GroundedValue.toShortString() => "function " + getDescription();
    }
}
