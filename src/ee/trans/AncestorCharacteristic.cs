using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Condition that is true when the context node's parent matches the pattern (isParent), or
    /// when any proper ancestor of the node does.
    /// </summary>
    public class AncestorCharacteristic : Characteristic
    {

        private readonly Pattern pattern;
        private readonly bool isParent;

        public AncestorCharacteristic(Pattern pattern, bool isParent)
        {
            this.pattern = pattern;
            this.isParent = isParent;
        }

        /// <exception cref="XPathException" />
        public override BooleanValue evaluate(XPathContext context)
        {
            Item c = context.getContextItem();
            if (!(c is NodeInfo))
            {
                // A context item that is not a node, including an absent one, counts as not
                // matching.
                return BooleanValue.FALSE;
            }
            if (isParent)
            {
                return BooleanValue.get(pattern.matches(((NodeInfo)c).getParent(), context));
            }
            // The loop starts at the context node's parent, not at the node itself.
            for (NodeInfo test = ((NodeInfo)c).getParent(); test != null; test = test.getParent())
            {
                if (pattern.matches(test, context))
                {
                    return BooleanValue.TRUE;
                }
            }
            return BooleanValue.FALSE;
        }

        public override int GetHashCode()
        {
            // Different constants for the two axes keep parent and ancestor forms of the same
            // pattern from sharing a hash value.
            return pattern.GetHashCode() ^ (isParent ? 8484 : 7373);
        }

        public override bool Equals(object obj)
        {
            // Equality uses pattern.isEqual, so structurally equal patterns share one
            // characteristic when they are pooled.
            return obj is AncestorCharacteristic &&
                pattern.isEqual(((AncestorCharacteristic)obj).pattern) &&
                isParent == ((AncestorCharacteristic)obj).isParent;
        }

        public override string ToString()
        {
            return pattern?.ToString() + (isParent ? "/" : "//");
        }
    }

}
