// Plain stand-in for the core engine's PlainType: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.type
{
    /// <summary>An atomic type, or a union type whose members are all atomic (a "plain" union).</summary>
    public interface PlainType : ItemType
    {
        StructuredQName getTypeName();
    }
}
