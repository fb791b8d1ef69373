// Plain stand-in for the core engine's KeyValuePair: only the members that src/ uses.
// src/ files that import both System.Collections.Generic and Saxon.Hej.ma.map name it plainly, which
// would be ambiguous with .NET's static class System.Collections.Generic.KeyValuePair; this global
// alias (which only applies to the non-generic name) makes the plain name mean this class everywhere.
global using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Hej.ma.map
{
    /// <summary>One entry of a map: an atomic key and its value.</summary>
    public class KeyValuePair
    {
        public readonly AtomicValue key;
        public readonly GroundedValue value;

        public KeyValuePair(AtomicValue key, GroundedValue value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
