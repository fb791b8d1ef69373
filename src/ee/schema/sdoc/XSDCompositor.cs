/*
 * Compiles an xs:all, xs:choice or xs:sequence element of a schema document into a model group
 * wrapped in a particle. prepareAttributes runs first: it picks the group kind from the element
 * name, creates the ModelGroup and its ModelGroupParticle, and applies minOccurs and maxOccurs to
 * the particle. validate then checks the kind and order of the child elements. postValidate runs
 * once the children have built their own components, and adds each child's particle to the group
 * in document order. Enclosing elements such as xs:extension read the result through
 * getModelGroupParticle.
 */
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Common superclass for xsd:all, xsd:choice, and xsd:sequence
    /// </summary>

    public class XSDCompositor : SchemaElement
    {

        /// <summary>
        /// The group built by prepareAttributes. Its concrete class (all, choice or sequence)
        /// drives the extra checks in validate and postValidate, and it stays null if the element
        /// name is none of the three compositors.
        /// </summary>
        private ModelGroup modelGroup;

        /// <summary>
        /// Particle wrapping modelGroup; it carries this compositor's minOccurs and maxOccurs and
        /// is what enclosing components take as their content.
        /// </summary>
        private ModelGroupParticle particle;

        public XSDCompositor()
        {
        }

        protected internal override void prepareAttributes()
        {
            var atts = attributes();
            var attNames = new string[] { "id", "maxOccurs", "minOccurs" };
            allowAttributes(atts, attNames);
            // The element's fingerprint selects the group class. On any other name an error is
            // reported and the method returns before the particle is created, so both fields stay
            // null.
            switch (getFingerprint())
            {
                case StandardNames.XS_ALL:
                    modelGroup = new AllModelGroup();
                    break;
                case StandardNames.XS_CHOICE:
                    modelGroup = new ChoiceModelGroup();
                    break;
                case StandardNames.XS_SEQUENCE:
                    modelGroup = new SequenceModelGroup();
                    break;
                default:
                    error("Invalid compositor element name: " + Err.wrap(getLocalPart(), Err.ELEMENT) +
                                  "(fp = " + getFingerprint() + ")");
                    return;
            }
            modelGroup.setLocator(this);
            modelGroup.setConfiguration(getSchema().getConfiguration());
            // The particle is created after the group and pointed at it, so the occurrence limits
            // set below apply to the group as a whole.
            particle = new ModelGroupParticle(getSchema().getConfiguration(), this);
            particle.setTarget(modelGroup);

            string maxOccurs = atts.getValue("", "maxOccurs");
            NodeImpl parent = (NodeImpl)getParent();
            if (maxOccurs != null) {
                // A compositor that is the direct child of xs:group may not carry occurrence
                // attributes. The error is reported but the value is still applied, so checking
                // can continue.
                if (parent.getFingerprint() == StandardNames.XS_GROUP)
                {
                    error("Cannot specify 'maxOccurs' on a top-level '" + getLocalPart() +
                                  "' compositor within a named group");
                }
                // processMaxOccurs yields -1 for unbounded, which the later checks treat as having
                // no upper limit.
                int max = processMaxOccurs(maxOccurs);
                particle.setMaxOccurs(max);
            }

            string minOccurs = atts.getValue("", "minOccurs");
            if (minOccurs != null) {
                if (parent.getFingerprint() == StandardNames.XS_GROUP)
                {
                    error("Cannot specify 'minOccurs' on a top-level '" + getLocalPart() +
                                  "' compositor within a named group");
                }
                int min = processMinOccurs(minOccurs);
                particle.setMinOccurs(min);
            }

            // Cross-check of the two limits: minOccurs="3" maxOccurs="2" gives 3 > 2 and an error,
            // while maxOccurs="unbounded" gives -1 and skips the check.
            int max2 = particle.getMaxOccurs();
            if (max2 != -1 && particle.getMinOccurs() > max2)
            {
                error("maxOccurs must not be less than minOccurs");
            }

            // xs:all has tighter limits. Under XSD 1.0 maxOccurs must be exactly 1, under XSD 1.1
            // it may be 0 or 1, and in both versions minOccurs may not exceed 1. A -1 is shown to
            // the user as "unbounded", and each failure returns before processId.
            if (modelGroup is AllModelGroup) {
                int max3 = particle.getMaxOccurs();
                if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == Configuration.XSD10) {
                    if (max3 != 1) {
                        invalidAttributeValue("maxOccurs", (max3 == -1 ? "unbounded" : "" + max3), "Must be \"1\"");
                        return;
                    }
                } else {
                    if (max3 < 0 || max3 > 1) {
                        invalidAttributeValue("maxOccurs", (max3 == -1 ? "unbounded" : "" + max3), "Must be \"0\" or \"1\"");
                        return;
                    }
                }

                if (particle.getMinOccurs() > 1) {
                    invalidAttributeValue("minOccurs", "" + particle.getMinOccurs(), "Must be \"0\" or \"1\"");
                    return;
                }
            }

            processId();
        }

        /**
         * Get the model group contained within this compositor
         *
         * @return the model group
         */

        public ModelGroup getModelGroup()
        {
            return modelGroup;
        }

        /**
         * Get the model group particle corresponding to this compositor
         *
         * @return the model group particle
         */

        public ModelGroupParticle getModelGroupParticle()
        {
            return particle;
        }




        /**
         * Validate this element
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void validate(SchemaCompiler compiler)
        {
            // Records what has been seen so far, so that a single xs:annotation can be required
            // ahead of the other children.
            bool nonAnnotationChildFound = false;
            bool compositorChildFound = false;
            bool groupFound = false;
            bool annotationFound = false;
            foreach (NodeInfo curNode in children())
            {
                switch (curNode.getFingerprint())
                {
                    case StandardNames.XS_ANNOTATION:
                        // An annotation after an element, group or nested compositor is out of
                        // place, and a second annotation is a duplicate; the two problems are
                        // reported independently.
                        if (nonAnnotationChildFound || compositorChildFound || groupFound)
                        {
                            mustBeFirstElement("annotation");
                        }
                        if (annotationFound)
                        {
                            duplicateElement("annotation");
                        }
                        annotationFound = true;
                        break;
                    case StandardNames.XS_ELEMENT:
                        nonAnnotationChildFound = true;
                        break;
                    case StandardNames.XS_GROUP:
                        // An xs:group reference inside xs:all is permitted only under XSD 1.1.
                        if ((modelGroup is AllModelGroup && compiler.getLanguageVersion() == Configuration.XSD10))
                        {
                            illegalElement(curNode);
                        }
                        groupFound = true;
                        break;
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE:
                        // A nested choice or sequence is never allowed inside xs:all, whatever the
                        // language version.
                        if (modelGroup is AllModelGroup)
                        {
                            illegalElement(curNode);
                        }
                        compositorChildFound = true;
                        break;
                    case StandardNames.XS_ANY:
                        if ((modelGroup is AllModelGroup &&
                                compiler.getLanguageVersion() == Configuration.XSD10))
                        {
                            illegalElement(curNode);
                        }
                        break;
                    // Any other child, including a nested xs:all, is reported as illegal here.
                    default:
                        illegalElement(curNode);
                        break;
                }
            }
        }

        /**
         * Check constraints after the complete schema has been built
         *
         * @param compiler XSDCompiler to hold the SchemaCompiler processing the document
         */

        public override void postValidate(SchemaCompiler compiler)
        {
            // Runs after every child has prepared its component, so each child's particle already
            // exists. Particles are appended in document order, which is the order a sequence
            // enforces, and annotations fall to the default branch and add nothing.
            foreach (NodeInfo node in children()) {
                switch (node.getFingerprint()) {
                    case StandardNames.XS_ELEMENT: {
                        ElementParticle ep = ((XSDElement) node).getElementParticle();
                        // Under XSD 1.0 an element inside xs:all may occur at most once, so
                        // minOccurs="2" or maxOccurs="unbounded" (-1) is an error. The particle is
                        // still added afterwards.
                        if (modelGroup is AllModelGroup && compiler.getLanguageVersion() == Configuration.XSD10) {
                            if (ep.getMinOccurs() > 1) {
                                error("Within <xs:all>, an <xs:element> must have @minOccurs equal to 0 or 1");
                            }
                            if (ep.getMaxOccurs() > 1 || ep.getMaxOccurs() == -1) {
                                error("Within <xs:all>, an <xs:element> must have @maxOccurs equal to 0 or 1");
                            }
                        }
                        modelGroup.addParticle(ep);
                        break;
                    }
                    case StandardNames.XS_GROUP: {
                        ModelGroupParticle gd = ((XSDGroup) node).getGroupReference();
                        modelGroup.addParticle(gd);
                        break;
                    }
                    case StandardNames.XS_ANY: {
                        ElementWildcard ew = ((XSDAny)node).getElementWildcard();
                        modelGroup.addParticle(ew);
                        break;
                    }
                    case StandardNames.XS_ALL:
                    case StandardNames.XS_CHOICE:
                    case StandardNames.XS_SEQUENCE: {
                        ModelGroupParticle mgp = ((XSDCompositor) node).getModelGroupParticle();
                        modelGroup.addParticle(mgp);
                        break;
                    }
                    default:
                        break;
                }
            }
        }
    }
}
