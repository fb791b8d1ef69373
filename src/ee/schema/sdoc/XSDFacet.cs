/*
 * Compiles a facet element such as xs:pattern or xs:enumeration into a Facet object.
 * prepareAttributes builds it with Facet.makeFacet from the element's local name and value, then
 * applies the optional Saxon message and flags attributes and the fixed attribute. validate adds
 * an XSD version check, and getFacet hands the result to the enclosing type.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// A compiled xs:facet element
    /// @since 9.6.
    /// </summary>
    public class XSDFacet : AnnotationParent
    {
        /*@Nullable*/
        private Facet facet;

        /**
         * Constructor should not be called directly, instances should be made using the makeElement factory method.
         */

        public XSDFacet()
        {
        }

        protected internal override void prepareAttributes()
        {

            var atts = attributes();
            string[] attNames;
            // enumeration and pattern facets may not carry fixed.
            if (getLocalPart().Equals("enumeration") || getLocalPart().Equals("pattern")) {
                attNames = new string[]{"id", "value"};
                allowAttributes(atts, attNames);
            } else {
                attNames = new[] { "fixed", "id", "value" };
                allowAttributes(atts, attNames);
            }

            string val = atts.getValue("", "value");
            // distinct defaults to "true". For any other facet a missing value is reported, and
            // processing continues with a substitute value.
            if (val == null) {
                // The 'distinct' facet has a default value, but for all others it's required
                if (getLocalPart().Equals("distinct")) {
                    val = "true";
                } else {
                    missingAttribute("value");
                    val = ""; // recovery path
                }
            }

            // If the facet cannot be built, the error is reported and the method returns, leaving
            // facet null.
            try {
                facet = Facet.makeFacet(getLocalPart(), val, getSchema().getConfiguration(), makeNamespaceContext());
            } catch (SchemaException err) {
                error(err.Message);
                return;
            }

            string messageAtt = atts.getValue(NamespaceConstant.SAXON, "message");
            if (messageAtt != null) {
                facet.setMessage(messageAtt);
            }

            if (facet is PatternFacet) {
                string flags = atts.getValue(NamespaceConstant.SAXON, "flags");
                if (flags != null) {
                    ((PatternFacet)facet).setFlags(flags);
                }

                // Pattern compilation gathers warnings into this list, and they are issued even
                // when compile throws.
                System.Collections.Generic.IList<string> warnings = new List<string>();
                try {
                    ((PatternFacet)facet).compile(warnings);
                } catch (SchemaException err) {
                    error(err.Message);
                }
                foreach (string message in warnings) {
                    warning(message);
                }
            }

            string @fixed = atts.getValue("", "fixed");
            // fixed defaults to false and is always set, since facet is non-null at this point.
            bool fix = false;
            if (@fixed != null) {
                fix = parseBooleanAttribute("fixed", @fixed);
            }
            facet.setFixed(fix);
            processId();
        }

        public override void validate(SchemaCompiler compiler)
        {
            base.validate(compiler);
            // Explicit timezone facets need XSD 1.1; the check runs after the base validation.
            if (compiler.getLanguageVersion() == Configuration.XSD10 && facet is ExplicitTimezoneFacet) {
                error("Timezone facet requires XSD 1.1 to be enabled");
            }
        }

        public Facet getFacet() => facet;
    }
}
