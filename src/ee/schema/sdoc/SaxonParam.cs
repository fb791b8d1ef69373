/*
 * Turns a saxon:param element inside xs:appinfo into a global parameter of the enclosing schema.
 * prepareAttributes checks where the element sits and which attributes it has, and resolves its
 * name and declared type. It then evaluates the select expression once, when the schema is
 * compiled, and registers a GlobalParam whose body is that fixed value. makeQName and
 * makeSequenceType do the lexical parsing for it: makeSequenceType falls back to the most general
 * type on a syntax error, and makeQName turns a parse failure into a SchemaException with a static
 * error code.
 */
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using System;


namespace Saxon.Eej.ee.schema.sdoc
{
    /**
     * Handler for saxon:param elements in schema
     */
    public class SaxonParam : AnnotationParent
    {
        public SaxonParam()
        {
        }

        protected internal override void prepareAttributes()
        {
            Configuration config = getConfiguration();
            NodeInfo parent = (NodeImpl)getParent();

            // Only an xs:appinfo parent is accepted; an element with no parent is reported in the
            // same way.
            if (parent == null || parent.getFingerprint() != StandardNames.XS_APPINFO)
            {
                error("The saxon:param element is allowed only as a child of xs:appinfo");
            }

            AttributeMap atts = attributes();
            string[] permitted = { "as", "name", "select" };
            allowAttributes(atts, permitted);
            requireAttribute(atts, "name");

            String nameAtt = atts.getValue("", "name");
            StructuredQName varName = makeQName(nameAtt);

            // A $value with no namespace is refused; saxon:preprocess expressions declare a
            // variable of exactly that name (see SaxonPreprocess).
            if (varName.hasURI("") && varName.getLocalPart().Equals("value"))
            {
                error("The variable name $value is reserved for system use");
            }

            // A missing as gives the type item()*, and a missing select gives the empty sequence,
            // so a bare name yields a parameter that accepts anything and defaults to ().
            String asAtt = atts.getValue("", "as");
            if (asAtt == null)
            {
                asAtt = "item()*";
            }

            String selectAtt = atts.getValue("", "select");
            if (selectAtt == null)
            {
                selectAtt = "()";
            }

            // The select expression is compiled at XPath 3.1, using this element's in-scope
            // namespaces and base URI.
            XPathStaticContext env = new XPathStaticContext(this);
            env.setNamespaceResolver(makeNamespaceContext());
            env.setBaseURI(getBaseURI());
            env.setXPathLanguageLevel(31);

            SequenceType requiredType = makeSequenceType(asAtt, env);
            GroundedValue defaultValue = EmptySequence.getInstance();
            try
            {
                Expression select = ExpressionTool.make(selectAtt, env, 0, 0, null);
                RoleDiagnostic role =
                    new RoleDiagnostic(
                        8,
                        nameAtt, 0);
        
                // The expression is first type-checked with any item as context, then checked
                // against the declared type, which can add conversions or raise a type error
                // naming the parameter. Slots must be allocated before the expression is
                // evaluated.
                ExpressionVisitor visitor = ExpressionVisitor.make(env);
                ItemType contextItemType = Saxon.Hej.type.Type.ITEM_TYPE;
                ContextItemStaticInfo cit = config.makeContextItemStaticInfo(contextItemType, true);
                select = select.typeCheck(visitor, cit);
                select = config.getTypeChecker(false).staticTypeCheck(select, requiredType, role, visitor);
                SlotManager stack = config.makeSlotManager();
                ExpressionTool.allocateSlots(select, stack.getNumberOfVariables(), stack);
                // A fresh Controller and a clean context give the expression no outer variables,
                // and the stack frame opened here holds the slots just allocated.
                var controller = new Controller(config);
                XPathContext context = controller.newXPathContext();
                context = context.newCleanContext();
                ((XPathContextMajor)context).openStackFrame(stack);
                // The value is evaluated eagerly, so the default is fixed once at schema compile
                // time; for example, select='1 to 3' stores the sequence (1, 2, 3).
                defaultValue = SequenceTool.toGroundedValue(select.iterate(context));
            }
            catch (XPathException e)
            {
                // On a compile, type or evaluation failure, the default stays the empty sequence
                // assigned above.
                error(e.Message);
            }

            // The parameter is given package data that marks it as schema-aware with an XML Schema
            // host language, using the configuration's XSD version.
            var packageData = new PackageData(getConfiguration());
            packageData.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA, getConfiguration().getXsdVersion());
            packageData.setSchemaAware(true);
            var declaration = new GlobalParam();
            declaration.setPackageData(packageData);
            declaration.setVariableQName(varName);
            declaration.setRequiredType(requiredType);
            // The body is a literal holding the precomputed value, so nothing remains to be
            // evaluated later.
            declaration.setBody(Literal.makeLiteral(defaultValue));
            getXSDSchema().addGlobalParam(declaration);
        }

        /**
         * Analyze a string containing a SequenceType, returning the sequence type.
         *
         * @param sequenceType the sequence type, in string form
         * @param env          the static Context (used to resolve any namespace prefixes)
         * @return the analyzed SequenceType
         * @throws XPathException if the syntax is invalid
         */


        public SequenceType makeSequenceType(String sequenceType, StaticContext env)
        {
            try
            {
                // Substitute any namespace prefix by the corresponding URI
                XPathParser parser = new XPathParser();
                // The sequence type is parsed as XPath 3.1, with prefixes resolved through env.
                parser.setLanguage(XPathParser.ParsedLanguage.XPATH, 31);
                return parser.parseSequenceType(sequenceType, env);
            }
            catch (XPathException err)
            {
                // After the error is reported, ANY_SEQUENCE lets processing continue with the
                // widest possible type.
                error(err.Message);
                return SequenceType.ANY_SEQUENCE;
            }
        }

        /**
         * Analyze a lexical QName, which may or may not be prefixed
         *
         * @param lexicalQName the lexical QName
         * @return a QName structure representing the lexical QName
         */

        public StructuredQName makeQName(String lexicalQName)
        {
            try
            {
                return StructuredQName.fromLexicalQName(
                    lexicalQName,
                    false,
                    true,
                    this);
            }
            catch (XPathException err)
            {
                // Name parse errors are made static. FONS0004 maps to XTSE0280, and FOCA0002 or a
                // missing code maps to XTSE0020; any other code is kept as it is.
                err.setIsStaticError(true);

                String code = err.getErrorCodeLocalPart();
                if ("FONS0004".Equals(code))
                {
                    err.setErrorCode("XTSE0280");
                }
                else if ("FOCA0002".Equals(code))
                {
                    err.setErrorCode("XTSE0020");
                }
                else if (code == null) {
                    err.setErrorCode("XTSE0020");
                }

                throw new SchemaException(err);
            }
        }
    }
}
