// Plain stand-in for the core engine's FunctionItemType: only the members that src/ uses.

namespace Saxon.Hej.type
{
    /// <summary>The type of a function item (also of maps and arrays, which are functions).</summary>
    public interface FunctionItemType : ItemType
    {
        /// <summary>The declared argument types, or null if any arity is allowed.</summary>
        Saxon.Hej.value.SequenceType[] getArgumentTypes();

        Saxon.Hej.value.SequenceType getResultType();
    }
}
