// Plain stand-in for the core engine's GlobalVariableManager interface: only the members that src/ uses.

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for the holder of the global variables of a package, to which the optimizer
    /// adds variables it extracts from expressions.</summary>
    public interface GlobalVariableManager
    {
        void addGlobalVariable(GlobalVariable variable);
        GlobalVariable getEquivalentVariable(Expression select);
    }
}
