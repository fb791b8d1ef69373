// Plain stand-in for the core engine's ForMemberExpression class: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a "for member" expression, which binds a variable to each member of an array.</summary>
    public class ForMemberExpression : Assignation
    {
        public override string getExpressionName()
        {
            return "forMember";
        }
    }
}
