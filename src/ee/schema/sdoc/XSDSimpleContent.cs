using Saxon.Hej.om;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:simpleContent, which holds an optional annotation and then exactly one
    /// restriction or extension child; those children do the work on the enclosing complex type.
    /// </summary>
    public class XSDSimpleContent : SchemaElement
    {
        public XSDSimpleContent()
        {
        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id" };
            allowAttributes(atts, permitted);
            processId();
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>Only state 1, after the derivation child, ends the content.</summary>
        protected internal override bool isFinalState(int state)
        {
            return state == 1;
        }

        private static readonly int[] state0terms = { StandardNames.XS_RESTRICTION, StandardNames.XS_EXTENSION, StandardNames.XS_ANNOTATION };
        private static readonly int[] state0targets = { 1, 1, 2 };
        private static readonly int[] state1terms = { };
        private static readonly int[] state1targets = { };
        private static readonly int[] state2terms = { StandardNames.XS_RESTRICTION, StandardNames.XS_EXTENSION };
        private static readonly int[] state2targets = { 1, 1 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };
    }
}
