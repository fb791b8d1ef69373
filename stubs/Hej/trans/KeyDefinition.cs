// Plain stand-in for the core engine's KeyDefinition: only the members that src/ calls.
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.type;

namespace Saxon.Hej.trans
{
    /// <summary>One xsl:key declaration (or a key the optimizer generates): what it matches and what it indexes by.</summary>
    public class KeyDefinition
    {
        private readonly SymbolicName symbolicName;
        private readonly Pattern match;
        private readonly Expression use;
        private readonly string collationName;
        private readonly StringCollator collation;
        private PackageData packageData;
        private BuiltInAtomicType indexedItemType;
        private bool convertUntypedToOther;
        private SlotManager stackFrameMap;
        private bool strictComparison;
        private bool rangeKey;

        public KeyDefinition(SymbolicName symbolicName, Pattern match, Expression use, string collationName, StringCollator collation)
        {
            this.symbolicName = symbolicName;
            this.match = match;
            this.use = use;
            this.collationName = collationName;
            this.collation = collation;
        }
        public Pattern getMatch() { return match; }
        public Expression getUse() { return use; }
        public string getCollationName() { return collationName; }
        public void setPackageData(PackageData packageData) { this.packageData = packageData; }
        public void setIndexedItemType(BuiltInAtomicType type) { indexedItemType = type; }
        public void setConvertUntypedToOther(bool convert) { convertUntypedToOther = convert; }
        public void setStackFrameMap(SlotManager map) { stackFrameMap = map; }
        public void setStrictComparison(bool strict) { strictComparison = strict; }
        /// <summary>
        /// Nothing in this stub sets rangeKey, so this always gives false. The engine's class lets
        /// a key be marked as a range key.
        /// </summary>
        public bool isRangeKey() { return rangeKey; }
    }
}
