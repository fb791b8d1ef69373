/*
 * Handles xs:unique, xs:key and xs:keyref, either as a constraint definition or, with @ref, as a
 * reference to a constraint declared elsewhere. prepareAttributes checks the attributes and
 * records the constraint name. For a definition, it also creates the matching Unique, Key or
 * KeyRef object and registers it with the schema. validate checks the annotation/selector/field
 * order; postValidate then fills the definition's selector and fields from the XSDFieldOrSelector
 * children. getIdentityConstraint wraps the name in an IdentityConstraintReference, which is
 * already targeted at the local definition when one exists.
 */
using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.tree.linked;
using Saxon.Hej.trans;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for xs:unique, xs:key, and xs:keyref elements in schema document
     */

    public class XSDIdentityConstraint : SchemaElement
    {
        private bool isRef;
        private StructuredQName constraintName;
        /// <summary>
        /// Null for a reference, and for a keyref whose refer attribute is missing.
        /// </summary>
        private IdentityConstraint identityConstraint;

        /**
         * Create an XSDIdentityConstraint and initialise variables
         */

        public XSDIdentityConstraint()
        {

        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            // Only xs:keyref accepts the refer attribute.
            if (getFingerprint() == StandardNames.XS_KEYREF)
            {
                string[] permitted = { "id", "name", "ref", "refer" };
                allowAttributes(atts, permitted);
            }
            else
            {
                string[] permitted = { "id", "name", "ref" };
                allowAttributes(atts, permitted);
            }

            processId();

            checkMutuallyExclusiveAttributes("ref", "name");
            checkMutuallyExclusiveAttributes("ref", "refer");

            string someQName = atts.getValue("", "ref");
            if (someQName != null)
            {
                // The XSD 1.1 error is reported when the compiler's language version is 10, but
                // the name is still recorded and the element is still treated as a reference.
                if (getXSDSchema().getSchemaCompiler().getLanguageVersion() == 10)
                {
                    error("The @ref attribute cannot be used on an integrity constraint unless XSD 1.1 is enabled");
                }
                // Unlike the refer lookup below, a SchemaException here is not caught and
                // propagates out of prepareAttributes.
                constraintName = getComponentName(someQName, 0);
                isRef = true;
            }
            else
            {

                string name = atts.getValue("", "name");
                if (name == null)
                {
                    missingAttribute("name");
                    // A generated name keeps the definition named, for example
                    // "saxon-error-key-name" for xs:key.
                    name = "saxon-error-" + getLocalPart() + "-name";
                }
                constraintName = getComponentName(name, 1);
                if (getFingerprint() == StandardNames.XS_KEYREF)
                {
                    string referAtt = atts.getValue("", "refer");
                    if (referAtt == null)
                    {
                        // Returning here leaves identityConstraint null while constraintName is
                        // set. getIdentityConstraint then returns null and postValidate does
                        // nothing.
                        missingAttribute("refer");
                        return;
                    }
                    StructuredQName refer;
                    try
                    {
                        refer = getComponentName(referAtt, 0);
                    }
                    catch (SchemaException err)
                    {
                        // An unparsable refer is reported and replaced by the invalid-name
                        // placeholder; the KeyRef is still created.
                        refer = StandardNames.SQ_XS_INVALID_NAME;
                        error(err.Message);
                    }
                    identityConstraint = new KeyRef((EnterpriseConfiguration)getConfiguration(), refer);
                }
                else if (getFingerprint() == StandardNames.XS_UNIQUE)
                {
                    identityConstraint = new Unique();
                }
                else
                {
                    identityConstraint = new Key();
                }
                SingleNamespaceSchema schema = getSchema();
                identityConstraint.setConfiguration((EnterpriseConfiguration)getConfiguration());
                identityConstraint.setLocator(this);
                identityConstraint.setConstraintName(constraintName);
                // Duplicates are detected by name within this schema. The new constraint is still
                // added after the duplicate is reported.
                if (schema.getIdentityConstraint(constraintName) != null)
                {
                    duplicate("identity constraint", name);
                }
                schema.addIdentityConstraint(identityConstraint);
            }


        }

        /**
         * Test whether this is a reference to a constraint, rather than a constraint itself
         *
         * @return true if this is a reference to a constraint, false if it is a constraint definition
         */

        public bool isReference()
        {
            return isRef;
        }

        /**
         * Ascertain the name of this constraint
         *
         * @return a representation of the IdentityConstraint. If this represents a constraint definition,
         *         this contains a reference to the definition; otherwise it contains an unresolved reference
         */

        public IdentityConstraintReference getIdentityConstraint()
        {
            // Returns null when no constraint name was recorded.
            if (constraintName == null)
            {
                return null;
            }
            IdentityConstraintReference reference =
                new IdentityConstraintReference(constraintName, getFingerprint(), (EnterpriseConfiguration)getConfiguration(), this);
            // For a reference, the target is left unresolved; the element fingerprint passed above
            // tells which kind of constraint is expected.
            if (isRef)
            {
                return reference;
            }
            else if (identityConstraint == null)
            {
                return null;
            }
            else
            {
                reference.setTarget(identityConstraint);
                return reference;
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            // The annotation must come first, and the selector must appear at most once, before
            // any field. Fields may repeat.
            bool seenAnnotation = false;
            bool seenSelector = false;
            bool seenField = false;

            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {

                    case StandardNames.XS_ANNOTATION:
                        if (seenAnnotation)
                        {
                            duplicateElement("annotation");
                        }
                        if (seenSelector || seenField)
                        {
                            mustBeFirstElement("annotation");
                        }
                        seenAnnotation = true;
                        break;

                    case StandardNames.XS_SELECTOR:
                        if (seenField)
                        {
                            mustPrecede("selector", "field");
                        }
                        if (seenSelector)
                        {
                            duplicateElement("selector");
                        }
                        seenSelector = true;
                        break;

                    case StandardNames.XS_FIELD:
                        seenField = true;
                        break;

                    default:
                        illegalElement(child);
                        break;
                }
            }

            // A reference must have no selector or field children, while a definition needs both.
            if (isRef)
            {
                if (seenSelector)
                {
                    mutuallyExclusiveElementAndAttribute("selector", "ref");
                }
                if (seenField)
                {
                    mutuallyExclusiveElementAndAttribute("field", "ref");
                }
            }
            else
            {
                if (!seenSelector)
                {
                    missingChildElement("selector");
                }
                if (!seenField)
                {
                    missingChildElement("field");
                }
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (identityConstraint == null)
            {
                return;
            }
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {

                    case StandardNames.XS_ANNOTATION:
                        break;

                    case StandardNames.XS_FIELD:
                        // Fields are added in document order, which is the order of the
                        // constraint's field list.
                        IdentityField idf = ((XSDFieldOrSelector)child).getIdentityField();
                        identityConstraint.addField(idf);
                        // A saxon:order on any field marks the whole constraint as ordered. On key
                        // or keyref this is reported as an error, but the flag is still set.
                        if (child.getAttributeValue("http://saxon.sf.net/", "order") != null)
                        {
                            if (getFingerprint() != StandardNames.XS_UNIQUE)
                            {
                                error("saxon:order is allowed only on a field of xs:unique");
                            }
                            identityConstraint.setOrdered(true);
                        }
                        break;

                    case StandardNames.XS_SELECTOR:
                        IdentitySelector ids = ((XSDFieldOrSelector)child).getIdentitySelector();
                        identityConstraint.setSelector(ids);
                        break;

                    default:
                        break;
                }
            }
        }

    }
}
