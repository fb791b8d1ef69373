// Plain stand-in for the core engine's SchemaComponent: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>A component of a schema (type, declaration, particle ...).</summary>
    public interface SchemaComponent
    {
        SchemaValidationStatus getValidationStatus();
        int getRedefinitionLevel();
        Function getComponentAsFunction();
    }
}
