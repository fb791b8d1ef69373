// Plain stand-in for the core engine's UntypedNumericComparer class: only the members that src/ uses.
namespace Saxon.Hej.expr.sort
{
    /// <summary>
    /// Stand-in for the comparer of an untyped atomic value with a number: the untyped value is read
    /// as a number, as NumericComparer does.
    /// </summary>
    public class UntypedNumericComparer : NumericComparer
    {
    }
}
