using Saxon.Eej.config;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema {
    /// <summary>
    /// Represents an xs:anyAttribute schema component within a complex type definition.
    /// </summary>
    public class AttributeWildcard : SchemaStructure, UserSchemaComponent {
        /// <summary>
        /// All wildcard behaviour is delegated to this contained object.
        /// </summary>
        private Wildcard wildcard;

        /// <summary>
        /// Create an attribute wildcard 
        /// </summary>
        /// <param name="config">the Saxon configuration</param>
        public AttributeWildcard(EnterpriseConfiguration config) {
            // The new wildcard gets the same configuration as this component.
            wildcard = new Wildcard();
            wildcard.setConfiguration(config);
            setConfiguration(config);
        }

        /// <summary>
        /// Create an attribute wildcard 
        /// </summary>
        /// <param name="wc">the wildcard </param>
        public AttributeWildcard(Wildcard wc) {
            wildcard = wc;
            // Takes its configuration from the wrapped wildcard so the two always agree.
            setConfiguration(wc.getConfiguration());
        }

        /// <summary>
        /// Set the wildcard to be contained in this AttributeWildcard
        /// </summary>
        /// <param name="wildcard">the wildcard</param>
        public void setWildcard(Wildcard wildcard) {
            this.wildcard = wildcard;
        }

        /// <summary>
        /// Returns the wildcard
        /// </summary>
        /// <returns>the contained wildcard</returns>
        public Wildcard getWildcard() {
            return wildcard;
        }

        /// <summary>
        /// Validate the wildcard
        /// </summary>
        /// <param name="compiler">The compiler for schema components</param>

        public override bool validate(SchemaCompiler compiler) {
            if (!wildcard.validate(compiler)) {
                return false;
            }
            // Rejected after basic validation, since the combined wildcard has no valid
            // representation in the schema model.
            if (wildcard.isInexpressible()) {
                compiler.error("The intersection or union of this wildcard with other wildcards is inexpressible", this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serialize the attribute wildcard to the schema model document, for use by the "saxon:schema-of()" extension function.
        /// Note: calling this method may expose one or more wildcard components that were previously referenced from other
        /// components, but not hitherto exposed.
        /// </summary>
        /// <param name="serializer">the schema model serializer</param>

        public void serialize(SchemaModelSerializer serializer) {
            // The wildcard gets its own id and is exported separately; this element holds only the
            // reference.
            string ref_ = serializer.getId(wildcard, false);
            serializer.startElement("attributeWildcard");
            serializer.emitAttribute("ref", ref_);
            serializer.endElement();
        }

        /// <summary>
        /// Get this component as a function item, as provided by the contained wildcard
        /// </summary>
        /// <returns>the function representing the wildcard</returns>

        public override Function getComponentAsFunction() {
            return wildcard.getComponentAsFunction();
        }

        /// <summary>
        /// Always reports unvalidated, whatever validate returned, so that messages are not
        /// produced during validation.
        /// </summary>
        public override SchemaValidationStatus getValidationStatus() {
            return SchemaValidationStatus.UNVALIDATED;  // Avoid messages at validation
        }

    }
}
