// Plain stand-in for the core engine's ComponentBinding class: only the members that src/ uses.
using Saxon.Hej.trans;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the binding from a reference in one component to another component,
    /// identified by its symbolic name.</summary>
    public class ComponentBinding
    {
    }
}
