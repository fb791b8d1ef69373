// Plain stand-in for the core engine's LocalBinding interface: only the members that src/ uses.

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a binding of a local variable, held in a stack frame slot.</summary>
    public interface LocalBinding : Binding
    {
        int getLocalSlotNumber();
        void setIndexedVariable();
    }
}
