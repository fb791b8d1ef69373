// Plain stand-in for the core engine's Invalidity interface: only the members that src/ calls.
using Saxon.Hej.om;

namespace Saxon.Hej.lib
{
    /// <summary>One way in which a document fails validation, with where it happened and which schema rule it breaks.</summary>
    public interface Invalidity
    {
        string getMessage();
        string getSystemId();
        int getLineNumber();
        int getColumnNumber();
        /// <summary>The path to the invalid node.</summary>
        AbsolutePath getPath();
        /// <summary>The path to the node whose validation found the error.</summary>
        AbsolutePath getContextPath();
        /// <summary>The part of the schema specification (1 or 2) that defines the rule, or -1.</summary>
        int getSchemaPart();
        string getConstraintReference();
        string getErrorCode();
    }
}
