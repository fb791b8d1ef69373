using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A reference by name from one schema component to another (a type, element, attribute
    /// group, identity constraint ...), resolved once the referenced component is known. The
    /// reference is also the location used when an unresolved reference is reported.
    /// </summary>
    public interface ComponentReference : Location
    {
        /// <summary>The name of the referenced component.</summary>
        StructuredQName getTargetComponentName();

        /// <summary>The symbol space in which the name is looked up (see SymbolSpace).</summary>
        int getSymbolSpace();

        /// <summary>Try to find the referenced component; fatal says whether failure may be tolerated.</summary>
        void tryToResolve(SchemaCompiler compiler, bool fatal);

        /// <summary>Whether the referenced component has been found.</summary>
        bool isResolved();

        /// <summary>Whether the reference has been accepted as unresolvable (dangling).</summary>
        bool isDangling();

        /// <summary>The referenced component, once resolved.</summary>
        SchemaComponent getTarget();
    }
}
