/*
 * Compiles an XSD 1.1 xs:defaultOpenContent element into a schema-wide default wildcard.
 * prepareAttributes reads appliesToEmpty and mode into fields. validate checks the children
 * against a small state table, then passes the xs:any wildcard, together with those two settings,
 * to the owning schema through setDefaultOpenContent.
 */
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * xs:defaultOpenContent element in XSD 1.1: defines the default wildcard attached to global complex type definitions
     */

    public class XSDDefaultOpenContent : AnnotationParent
    {
        /// <summary>
        /// Stays false unless appliesToEmpty is present and parses as true; it is passed to the
        /// schema unchanged in validate.
        /// </summary>
        private bool appliesToEmpty = false;

        /// <summary>
        /// Defaults to interleave. Only "interleave" or "suffix" replace it, and the value is
        /// compared after whitespace trimming, so mode=" suffix " is accepted.
        /// </summary>
        private string mode = "interleave";

        public XSDDefaultOpenContent()
        {
        }

        protected internal override void prepareAttributes()
        {
            // Under XSD 1.0 the error is reported, but attribute processing continues.
            if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10)
            {
                error("The xs:defaultOpenContent element requires XSD 1.1 to be enabled");
            }

            var atts = attributes();
            var attNames = new string[] { "appliesToEmpty", "id", "mode" };
            allowAttributes(atts, attNames);
            processId();
            string appliesToEmptyAttr = atts.getValue("", "appliesToEmpty");
            if (appliesToEmptyAttr != null)
            {
                appliesToEmpty = parseBooleanAttribute("appliesToEmpty", appliesToEmptyAttr);
            }
            string modeAttr = Whitespace.trim(atts.getValue("", "mode"));
            if (modeAttr != null)
            {
                if (modeAttr.Equals("interleave") || modeAttr.Equals("suffix"))
                {
                    mode = modeAttr;
                }
                else
                {
                    invalidAttributeValue("mode", modeAttr, "Must be 'interleave' or 'suffix'");
                }
            }
        }

        /**
         * Validate this element
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validate(SchemaCompiler compiler)
        {
            // The tables below allow only an optional annotation followed by one xs:any. For
            // example, annotation then any moves from state 0 to 2 to 1, and state 1 is the only
            // final state, so content without an xs:any is not accepted.
            checkContentModel(ANY_, ANYG, false);
            foreach (NodeInfo curNode in children())
            {
                if (curNode.getFingerprint() == StandardNames.XS_ANY)
                {
                    Wildcard wildcard = ((XSDAny)curNode).getElementWildcard().getWildcard();
                    // mode and appliesToEmpty come from prepareAttributes, which must have run
                    // before this.
                    getXSDSchema().setDefaultOpenContent(wildcard, mode, appliesToEmpty);
                }
            }
        }

        /**
         * Ask whether a state is a final state
         *
         * @param state the state in question
         * @return true if the state is one in which it is permissible to stop
         */

        protected internal override bool isFinalState(int state) => state == 1;

        /*@NotNull*/
        private static readonly int[] state0terms = { StandardNames.XS_ANY, StandardNames.XS_ANNOTATION };
        
        private static readonly int[] state0targets = { 1, 2 };
        
        private static readonly int[] state1terms = { };
        
        private static readonly int[] state1targets = { };
        
        private static readonly int[] state2terms = { StandardNames.XS_ANY };
        
        private static readonly int[] state2targets = { 1 };
        /*@NotNull*/ 
        private static readonly int[][]  ANY_ = { state0terms, state1terms, state2terms };
        
        /*@NotNull*/
        private static readonly int[][] ANYG = { state0targets, state1targets, state2targets };
    }
}
