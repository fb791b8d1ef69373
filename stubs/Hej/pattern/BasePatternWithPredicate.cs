// Plain stand-in for the core engine's BasePatternWithPredicate: only the members that src/ uses.
using Saxon.Hej.expr;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern made of a base pattern and a predicate, such as a[1]: the predicate is applied to the base pattern's items in their sequence.</summary>
    public class BasePatternWithPredicate : PatternAndPredicate
    {
        public BasePatternWithPredicate(Pattern basePattern, Expression predicate) : base(basePattern, predicate)
        {
        }
    }
}
