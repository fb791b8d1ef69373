// Plain stand-in for the core engine's AttributeSet class: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a named attribute set.</summary>
    public class AttributeSet : Actor
    {
        private StructuredQName attributeSetName;
        private bool declaredStreamable;

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName(StandardNames.XSL_ATTRIBUTE_SET, attributeSetName);
        }

        public override StructuredQName getObjectName()
        {
            return attributeSetName;
        }

        public bool isDeclaredStreamable()
        {
            return declaredStreamable;
        }
    }
}
