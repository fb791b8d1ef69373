/*
 * Looks up an XSLT key by name and checks that it is a range key over string values under
 * codepoint collation. It then builds or fetches that key's index for the given document. It
 * returns a RangeKey map over the index, bounded by the optional start and end strings. An empty
 * start or end argument passes null as that bound. Any failed check raises an error before the
 * index is built.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;

namespace Saxon.Eej.functions.extfn
{
    /**
     * Extension function saxon:key-map(keyname, doc, start, end)
     */

    public class KeyMap : SystemFunction
    {

        public override MapItem call(XPathContext context, Sequence[] arguments)
        {
            string keyName = arguments[0].head().getStringValue();
            NodeInfo doc = (NodeInfo)arguments[1].head();
            Item start = arguments[2].head();
            Item end = arguments[3].head();
            UnicodeString startString = start == null ? null : start.getUnicodeStringValue();
            UnicodeString endString = end == null ? null : end.getUnicodeStringValue();
            TypeHierarchy th = context.getConfiguration().getTypeHierarchy();

            // Search for key definition with matching name

            StructuredQName keyNameQ = StructuredQName.fromLexicalQName(keyName, false, true, getRetainedStaticContext());

            KeyManager km = getRetainedStaticContext().getPackageData().getKeyManager();
            KeyDefinitionSet matchingKey = km.getKeyDefinitionSet(keyNameQ);
            if (matchingKey == null)
            {
                throw new XPathException("Key definition " + keyName + " not found");
            }

            // The checks run before obtainIndex, so an unsuitable key definition never triggers
            // index building.
            checkKeyDefinition(th, matchingKey, keyName);

            // Build the key index if not already built

            KeyIndex index = km.obtainIndex(matchingKey, doc.getTreeInfo(), context);

            // The index's underlying map is cast to a SortedDictionary, and that key order is what
            // RangeKey receives.
            return new RangeKey(startString, endString, (SortedDictionary<AtomicMatchKey, object>)index.getUnderlyingMap());
        }

        /**
         * Preliminary checks on the key definition - ensures that the collation is a codepoint collation,
         * that it is defined as a RangeKey, and that the use is of the form xs:string.
         */

        private static void checkKeyDefinition(TypeHierarchy th, KeyDefinitionSet kds, string keyName)
        {
            // A key definition with no collation name passes this test, and any collation other
            // than the codepoint collation fails.
            if (kds.getCollationName() != null && !kds.getCollationName().Equals(NamespaceConstant.CODEPOINT_COLLATION_URI))
            {
                throw new XPathException("Key definition " + keyName + " does not use codepoint collation");
            }
            if (!kds.isRangeKey())
            {
                throw new XPathException("Key definition " + keyName + " is not defined as a range key");
            }
            foreach (KeyDefinition keyDef in kds.getKeyDefinitions())
            {
                ItemType type = keyDef.getUse().getItemType();
                // Each use expression must yield untyped atomic values, xs:string or a subtype of
                // xs:string. For example, a use expression typed as xs:integer is rejected.
                if (type != BuiltInAtomicType.UNTYPED_ATOMIC && type != BuiltInAtomicType.STRING && !th.isSubType(type, BuiltInAtomicType.STRING))
                {
                    throw new XPathException("Key definition " + keyName + " has non-string key values");
                }
            }
        }
    }
}
