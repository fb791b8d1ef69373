// Plain stand-in for the core engine's Binding interface: only the members that src/ uses.
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for something that binds a variable name to a value.</summary>
    public interface Binding
    {
        StructuredQName getVariableQName();
        SequenceType getRequiredType();
        Sequence evaluateVariable(XPathContext context);
    }
}
