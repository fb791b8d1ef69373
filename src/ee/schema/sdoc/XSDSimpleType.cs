using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:simpleType in a schema document. It makes the SimpleTypeDefinition that its
    /// restriction, list or union child fills in: a top-level type is named by its name attribute
    /// (in the target namespace) and may carry final; a local type gets a generated anonymous
    /// name. Inside xs:redefine the type must be based on the type of the same name, which is
    /// renamed so that the new definition can refer to it.
    /// </summary>
    public class XSDSimpleType : SchemaElement
    {
        private SimpleTypeDefinition simpleType;
        private bool isRedefinition;

        public XSDSimpleType()
        {
        }

        /// <summary>The type definition built by this element (made on first use).</summary>
        public SimpleTypeDefinition getSimpleTypeDefinition()
        {
            if (simpleType == null)
            {
                simpleType = new SimpleTypeDefinition((EnterpriseConfiguration)getConfiguration());
                simpleType.setSystemId(getSystemId());
                simpleType.setLineNumber(getLineNumber());
                simpleType.setLocator(this);
            }
            return simpleType;
        }

        protected internal override void prepareAttributes()
        {
            SimpleTypeDefinition st = getSimpleTypeDefinition();
            st.setSchemaDocumentURI(((NodeImpl)getParent()).getSystemId());
            isRedefinition = getParent() is XSDRedefine;
            AttributeMap atts = attributes();
            if (isTopLevel())
            {
                string[] permitted = { "final", "id", "name" };
                allowAttributes(atts, permitted);
                requireAttribute(atts, "name");
            }
            else
            {
                string[] permitted = { "id" };
                allowAttributes(atts, permitted);
            }
            processId();
            string name = Whitespace.trim(atts.getValue("", "name"));
            if (name != null)
            {
                StructuredQName qName;
                try
                {
                    qName = getComponentName(name, REQUIRE_TARGET_NS);
                }
                catch (SchemaException e)
                {
                    // A placeholder name lets compilation go on and report further errors.
                    error(e.Message);
                    qName = new StructuredQName("", getXSDSchema().getTargetNamespace(),
                        "invalid-simple-type-definition-" + GetHashCode());
                }
                int fp = getNamePool().allocateFingerprint(qName.getURI(), qName.getLocalPart());
                st.setTypeName(qName, fp);
            }
            else
            {
                NodeName anon = allocateAnonymousTypeCode();
                st.setTypeName(anon.getStructuredQName(), anon.getFingerprint());
                // A local type is not registered by name, so it is added as a component of the
                // schema to have its references fixed up with the others.
                getSchema().addComponent(st);
            }
            string fin = atts.getValue("", "final");
            if (fin == null)
            {
                if (isTopLevel())
                {
                    st.setFinalProhibitions(getXSDSchema().getFinalDefault() &
                        (SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVATION_LIST | SchemaType.DERIVATION_UNION));
                }
            }
            else
            {
                st.setFinalProhibitions(parseFinalOrBlock("final", fin,
                    SchemaType.DERIVATION_RESTRICTION | SchemaType.DERIVATION_LIST | SchemaType.DERIVATION_UNION));
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>Only state 1, after the restriction, list or union child, ends the content.</summary>
        protected internal override bool isFinalState(int state)
        {
            return state == 1;
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (!isRedefinition)
            {
                return;
            }
            SimpleTypeDefinition st = getSimpleTypeDefinition();
            XSDRedefine redefine = (XSDRedefine)getParent();
            PreparedSchema externalSchema = redefine.getExternalSchema();
            PreparedSchema thisSchema = redefine.getRedefinedSchema();
            if (st.getBaseTypeFingerprint() != st.getFingerprint())
            {
                error("A redefined simple type must be based on the type with the same name");
            }
            if (externalSchema == null)
            {
                return; // error already reported
            }
            UserDefinedType redefined = (UserDefinedType)externalSchema.getSchemaType(st.getTypeName());
            if (redefined == null)
            {
                error("Cannot redefine simple type " + Err.wrap(st.getDisplayName()) +
                      " because it is not present in the redefined schema");
                return;
            }
            if (redefined is ComplexType)
            {
                error("Cannot redefine a complex type " + Err.wrap(st.getDisplayName()) + " as a simple type");
                return;
            }
            st.setRedefinitionLevel(redefined.getRedefinitionLevel() + 1);
            string targetNamespace = getXSDSchema().getTargetNamespace();
            NamePool pool = getNamePool();
            // The old definition is renamed, e.g. "T" becomes "T_6789", so both can live in the
            // redefined schema and the new one can refer to the old one as its base.
            string newLocalName = pool.getLocalName(st.getFingerprint()) + "_" + st.GetHashCode();
            int newNameCode = pool.allocateFingerprint(targetNamespace, newLocalName);
            redefined.setTypeName(new StructuredQName(st.getTypeName().getPrefix(), targetNamespace, newLocalName), newNameCode);
            TypeReference redefinedRef = new TypeReference(newNameCode, st.getConfiguration(), this);
            redefinedRef.setTarget((SchemaType)redefined);
            st.setBaseTypeReference(redefinedRef);
            thisSchema.addType(redefined);
            thisSchema.addType(st);
        }

        private static readonly int[] state0terms = { StandardNames.XS_ANNOTATION, StandardNames.XS_RESTRICTION, StandardNames.XS_LIST, StandardNames.XS_UNION };
        private static readonly int[] state0targets = { 2, 1, 1, 1 };
        private static readonly int[] state1terms = { };
        private static readonly int[] state1targets = { };
        private static readonly int[] state2terms = { StandardNames.XS_RESTRICTION, StandardNames.XS_LIST, StandardNames.XS_UNION };
        private static readonly int[] state2targets = { 1, 1, 1 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };
    }
}
