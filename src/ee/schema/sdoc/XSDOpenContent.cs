/*
 * Reads and checks an xs:openContent element. prepareAttributes accepts only id and mode, and
 * keeps mode as "interleave" unless a valid value is given. validate then checks the children
 * against a small state table and takes the element wildcard from the xs:any child. Once validate
 * has run, getMode returns something other than "none" only when getElementWildcard returns a
 * wildcard.
 */
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDOpenContent : AnnotationParent
    {
        private ElementWildcard wildcard;
        private string mode = "interleave";
        public XSDOpenContent() : base()
        {
        }
        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] attNames = { "id", "mode" };
            allowAttributes(atts, attNames);
            processId();
            // The value is trimmed before it is compared, so a value such as " suffix " is
            // accepted. An unrecognised value is reported and mode keeps its default.
            string m = Whitespace.trim(atts.getValue("", "mode"));
            if (m != null)
            {
                if (m.Equals("interleave") || m.Equals("suffix") || m.Equals("none"))
                {
                    mode = m;
                }
                else
                {
                    invalidAttributeValue("mode", m, "Must be 'interleave' or 'suffix' or 'none");
                }
            }
        }
        /// <summary>
        /// Transition table for checkContentModel. From state 0, an xs:annotation leads to state 1
        /// and an xs:any to state 2. State 1 allows only xs:any, and state 2 allows nothing, so at
        /// most one annotation may come before at most one xs:any.
        /// </summary>
        private static readonly int[] state0terms = {
    StandardNames.XS_ANNOTATION,
    StandardNames.XS_ANY
};
        private static readonly int[] state0targets = { 1, 2 };
        private static readonly int[] state1terms = {
    StandardNames.XS_ANY
};
        private static readonly int[] state1targets = { 2 };
        private static readonly int[] state2terms = { };
        private static readonly int[] state2targets = { };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };
        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_ANY)
                {
                    if ("none".Equals(mode))
                    {
                        error("When mode='none', the <xs:openContent> element must not have an <xs:any> child element");
                    }
                    else
                    {
                        wildcard = ((XSDAny)child).getElementWildcard();
                    }
                }
            }
            // A missing wildcard forces mode to "none", so "interleave" or "suffix" is never
            // paired with a null wildcard.
            if (wildcard == null && !"none".Equals(mode))
            {
                error("Except when mode='none', the <xs:openContent> element must have an <xs:any> child element");
                mode = "none";
            }
        }
        protected internal override bool isFinalState(int state)
        {
            // Every state is final, so an empty xs:openContent passes the content-model check and
            // the rule about xs:any is enforced only in validate.
            return state == 0 || state == 1 || state == 2;
        }
        public string getMode()
        {
            return mode;
        }
        public ElementWildcard getElementWildcard()
        {
            return wildcard;
        }
    }
}
