/*
 * Builds a Notation component from an xs:notation element, setting its name, public identifier and
 * system identifier; getNotation returns the result.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.linked;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for xs:notation elements in schema document
     */

    public class XSDNotation : AnnotationParent
    {

        private Notation notation;

        /**
         * Create an XSDNotation and initialise variables
         */

        public XSDNotation()
        {

        }

        protected internal override void prepareAttributes()
        {
            notation = new Notation(getSchema().getConfiguration(), this);
            AttributeMap atts = attributes();
            string[] permitted = { "id", "name", "public", "system" };
            allowAttributes(atts, permitted);

            processId();

            string name = atts.getValue("", "name");
            if (name == null)
            {
                missingAttribute("name");
                // A generated name keeps the notation named, for example "unnamed-notation-12345".
                name = "unnamed-notation-" + GetHashCode();
            }
            StructuredQName qn;
            try
            {
                qn = getComponentName(name, 1);
            }
            catch (SchemaException err)
            {
                error(err.Message);
                // An unparsable name is reported and replaced by the invalid-name placeholder.
                qn = StandardNames.SQ_XS_INVALID_NAME;
            }
            notation.setNotationName(qn);

            string pub = atts.getValue("", "public");
            if (pub != null)
            {
                notation.setNotationPublicId(pub);
            }
            string sys = atts.getValue("", "system");
            if (sys != null)
            {
                notation.setNotationSystemId(sys);
            }

            // At least one identifier is required; the notation is still built and returned when
            // both are missing.
            if (pub == null && sys == null)
            {
                error("A notation must have either a public identifier or a system identifier");
            }

        }

        /**
         * Return the notation representing this schema component
         *
         * @return the Notation that was constructed from this xs:notation element
         */

        public Notation getNotation()
        {
            return notation;
        }

    }
}
