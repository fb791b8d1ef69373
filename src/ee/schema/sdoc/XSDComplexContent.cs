/*
 * Reads the optional mixed attribute of an xs:complexContent element and checks its children
 * against the tables. mixed stays an empty Optional when the attribute is absent, so
 * XSDComplexType.validate can tell an unstated value from false when it compares this value with
 * its own.
 */
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDComplexContent : SchemaElement
    {
        /// <summary>
        /// Empty until prepareAttributes finds a mixed attribute; it then holds the parsed boolean.
        /// </summary>
        private Optional<bool> mixed = Optional<bool>.empty();

        public XSDComplexContent()
        {
        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id", "mixed" };
            allowAttributes(atts, permitted);
            processId();
            string mixedAtt = atts.getValue("", "mixed");
            if (mixedAtt != null)
            {
                mixed = Optional<bool>.of(
                    parseBooleanAttribute("mixed", mixedAtt));
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>
        /// Only state 1, which has no outgoing terms, is final. The children must therefore end
        /// with one of the two terms leading to state 1, optionally preceded by the term that moves
        /// state 0 to state 2.
        /// </summary>
        protected internal override bool isFinalState(int state)
        {
            return state == 1;
        }

        public Optional<bool> getMixedAttribute()
        {
            return mixed;
        }

#pragma warning disable CA1861 // Avoid constant arrays as arguments
        private static readonly int[] state0terms = { 616, 593, 578 };
        private static readonly int[] state0targets = { 1, 1, 2 };
        private static readonly int[] state1terms = { };
        private static readonly int[] state1targets = { };
        private static readonly int[] state2terms = { 616, 593 };
        private static readonly int[] state2targets = { 1, 1 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };
#pragma warning restore CA1861 // Avoid constant arrays as arguments
    }
}
