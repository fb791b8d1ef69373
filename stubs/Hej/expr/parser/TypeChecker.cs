// Plain stand-in for the core engine's TypeChecker class: only the members that src/ uses.
using System;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for static type checking of expressions against a required type.</summary>
    public class TypeChecker
    {
        public virtual Expression staticTypeCheck(Expression supplied, SequenceType req, RoleDiagnostic role, ExpressionVisitor visitor)
        {
            throw new NotSupportedException("TypeChecker.staticTypeCheck: needs the full engine, which this stand-in does not contain");
        }
    }
}
