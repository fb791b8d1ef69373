// Plain stand-in for the core engine's KeyManager: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;

namespace Saxon.Hej.trans
{
    /// <summary>The key definitions of a package, by name. Building key indexes needs the full engine.</summary>
    public class KeyManager
    {
        private readonly Dictionary<StructuredQName, KeyDefinitionSet> keySets = new Dictionary<StructuredQName, KeyDefinitionSet>();

        public void addKeyDefinition(StructuredQName keyName, KeyDefinition keydef, bool reusable, Configuration config)
        {
            if (!keySets.TryGetValue(keyName, out KeyDefinitionSet set))
            {
                set = new KeyDefinitionSet(keyName);
                keySets[keyName] = set;
            }
            if (set.getKeyDefinitions().Count != 0 && set.getCollationName() != keydef.getCollationName())
            {
                throw new XPathException("All keys with the same name must use the same collation", "XTSE1220");
            }
            set.addKeyDefinition(keydef);
        }

        public KeyDefinitionSet getKeyDefinitionSet(StructuredQName qName)
        {
            return keySets.TryGetValue(qName, out KeyDefinitionSet set) ? set : null;
        }

        public int getNumberOfKeyDefinitions()
        {
            return keySets.Count;
        }

        /// <summary>Finds a key set with a single definition whose match pattern, use expression and collation are the same.</summary>
        public KeyDefinitionSet findKeyDefinition(Pattern finder, Expression use, string collationName)
        {
            foreach (KeyDefinitionSet set in keySets.Values)
            {
                if (set.getKeyDefinitions().Count == 1)
                {
                    KeyDefinition d = set.getKeyDefinitions()[0];
                    if (d.getCollationName() == collationName && d.getMatch().Equals(finder) && d.getUse().Equals(use))
                    {
                        return set;
                    }
                }
            }
            return null;
        }

        /// <summary>Writes the key definitions to an export of the package.</summary>
        public void exportKeys(Saxon.Hej.trace.ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap)
        {
            if (keySets.Count != 0)
            {
                throw new NotSupportedException("Exporting key definitions: needs the full engine, which this stand-in does not contain");
            }
        }

        public KeyIndex obtainIndex(KeyDefinitionSet keySet, TreeInfo doc, XPathContext context)
        {
            throw new NotSupportedException("Building a key index: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Drops the indexes built for a document; this stand-in builds none.</summary>
        public void clearDocumentIndexes(TreeInfo doc)
        {
        }
    }
}
