// Plain stand-in for the core engine's TypeAliasManager: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.trans
{
    /// <summary>The type aliases (named item types) declared in a package or query.</summary>
    public class TypeAliasManager
    {
        private readonly Dictionary<StructuredQName, ItemType> aliases = new Dictionary<StructuredQName, ItemType>();

        /// <summary>Declares a name for an item type; a later declaration of the same name replaces it.</summary>
        public void registerTypeAlias(StructuredQName name, ItemType type)
        {
            aliases[name] = type;
        }
    }
}
