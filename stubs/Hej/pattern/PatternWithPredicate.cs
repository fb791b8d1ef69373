// Plain stand-in for the core engine's PatternWithPredicate: only the members that src/ uses.
using Saxon.Hej.expr;

namespace Saxon.Hej.pattern
{
    /// <summary>A pattern P[E]: an item matches when it matches P and E is true with it as context item.</summary>
    public class PatternWithPredicate : PatternAndPredicate
    {
        public PatternWithPredicate(Pattern basePattern, Expression predicate) : base(basePattern, predicate)
        {
        }
    }
}
