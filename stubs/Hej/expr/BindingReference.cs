// Plain stand-in for the core engine's BindingReference interface: only the members that src/ uses.
using Saxon.Hej.om;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an expression that refers to a binding.</summary>
    public interface BindingReference
    {
    }
}
