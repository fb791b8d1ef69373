// Plain stand-in for the core engine's KeyDefinitionSet: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.trans
{
    /// <summary>All the key definitions sharing one key name.</summary>
    public class KeyDefinitionSet
    {
        private readonly StructuredQName keyName;
        private readonly List<KeyDefinition> keyDefinitions = new List<KeyDefinition>();
        private string collationName;

        public KeyDefinitionSet(StructuredQName keyName)
        {
            this.keyName = keyName;
        }

        public void addKeyDefinition(KeyDefinition keyDef)
        {
            if (keyDefinitions.Count == 0)
            {
                collationName = keyDef.getCollationName();
            }
            keyDefinitions.Add(keyDef);
        }

        public StructuredQName getKeyName() { return keyName; }
        public IList<KeyDefinition> getKeyDefinitions() { return keyDefinitions; }
        public string getCollationName() { return collationName; }

        /// <summary>True if every definition in the set is a range key.</summary>
        public bool isRangeKey()
        {
            foreach (KeyDefinition d in keyDefinitions)
            {
                if (!d.isRangeKey())
                {
                    return false;
                }
            }
            return keyDefinitions.Count != 0;
        }
    }
}
