using System.Collections.Generic;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A schema component defined in a user's schema, which the schema compiler takes through its
    /// phases: references to other components are resolved (fixup), reference cycles are looked
    /// for, the constraints on the component are checked (validate), and derived information is
    /// computed (elaborate).
    /// </summary>
    public interface UserSchemaComponent : SchemaComponent
    {
        /// <summary>Resolve the references to other components; false if some could not be resolved.</summary>
        bool fixup(SchemaCompiler compiler);

        /// <summary>Check the constraints on the component; false if it is invalid.</summary>
        bool validate(SchemaCompiler compiler);

        /// <summary>Compute the information derived from the component once it is valid.</summary>
        void elaborate(SchemaCompiler compiler);

        /// <summary>Report a cycle of references through the components on the stack.</summary>
        void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler);
    }
}
