/*
 * Compiles an xs:alternative child of an element declaration into the TypeAlternative held in the
 * alternative field. prepareAttributes builds it from the test, type and xpathDefaultNamespace
 * attributes. validate then checks the order of the children through the state tables and rejects
 * an inline type when the type attribute is also present. postValidate points the alternative at
 * an inline simpleType or complexType child. validate reads the type reference set by
 * prepareAttributes, so that call must come first, and postValidate needs the parent to be an
 * XSDElement whenever an inline type is present.
 */
using System.Collections.Generic;

using Saxon.Eej.config;
using Saxon.Eej.ee.expr.instruct;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.tree.attr;
using Saxon.Hej.trans;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
	/// <summary>
	/// A type alternative that appears as a child of an element declaration
	/// </summary>
	public class XSDAlternative : AnnotationParent 
	{
        /** (for an alternative) a representation of the alternative */
        private TypeAlternative alternative;

		public XSDAlternative()
		{
		}

		protected internal override void prepareAttributes()
		{
			AttributeMap atts = attributes();
			string[] allowed = { "id", "test", "type", "xpathDefaultNamespace" };
			allowAttributes(atts, allowed);

			// The local attribute overrides the schema-wide default, and the result is then mapped
			// from the special tokens to a URI; any other value is used as the URI itself.
			string xpathDefaultNS = atts.getValue("", "xpathDefaultNamespace");
			if (xpathDefaultNS == null)
			{
				xpathDefaultNS = getXSDSchema().getXPathDefaultNamespace();
			}

			// ##defaultNamespace takes the URI bound to the empty prefix at this element, the
			// target-namespace token takes the schema's target namespace, and the local token
			// means no namespace.
			if (xpathDefaultNS.Equals("##defaultNamespace"))
			{
				xpathDefaultNS = getURIForPrefix("", true);
			}
			else if (xpathDefaultNS.Equals(NAMESPACE_TARGET))
			{
				xpathDefaultNS = getXSDSchema().getTargetNamespace();
			}
			else if (xpathDefaultNS.Equals(NAMESPACE_LOCAL))
			{
				xpathDefaultNS = "";
			}

			string test = atts.getValue("", "test");
			XPathExpression xtest = null;
			// Stays empty when there is no test; otherwise it maps each global parameter name to
			// the variable declared for it, and it is passed to the TypeAlternative together with
			// the compiled test.
			IDictionary<StructuredQName, XPathVariable> parameters =
					new Dictionary<StructuredQName, XPathVariable>();
			// With no test attribute xtest stays null, and the TypeAlternative is built with a
			// null expression and a null test string.
			if (test != null)
			{
				XPathStaticContext env = new XPathStaticContext(this);
				env.setDefaultElementNamespace(xpathDefaultNS);
				env.setBaseURI(getBaseURI());
				// The higher language level is chosen only when the schema's allowed extensions
				// include any-xpath-version.
				env.setXPathLanguageLevel(
						getXSDSchema().getAllowedExtensions().Contains("any-xpath-version")
								? 31 : 20);

				// Each global parameter becomes an in-scope variable whose default is the
				// parameter's value; the cast requires every parameter body to be a Literal.
				foreach (GlobalParam gp in getXSDSchema().getGlobalParams())
				{
					XPathVariable xp = env.declareVariable(gp.getVariableQName());
					GroundedValue qvalue = ((Literal)gp.getBody()).getGroundedValue();
					xp.setDefaultValue(qvalue);
					Saxon.Impl.Helpers.MapUtils.Put<Saxon.Hej.om.StructuredQName, Saxon.Hej.sxpath.XPathVariable>(parameters, gp.getVariableQName(), xp);
				}

				XPathEvaluator xpe = new XPathEvaluator(getSchema().getConfiguration());
				try
				{
					xpe.setStaticContext(env);
					xtest = xpe.createExpression(test);
				}
				catch (XPathException e)
				{
					// A static error is reported and the test is replaced by false(), so the rest
					// of the schema is still compiled, with an alternative whose test never holds.
					error(e.Message);
					try
					{
						xtest = xpe.createExpression("false()");
					}
					catch (XPathException )
					{
					}
				}
			}

			EnterpriseConfiguration config = getSchema().getConfiguration();
			alternative = new TypeAlternative(config, xtest, test);
			alternative.setLocator(this);
			alternative.setNamespaceContext(makeNamespaceContext());
			alternative.setDefaultElementNamespace(xpathDefaultNS);
			alternative.setBaseURI(getBaseURI());
			alternative.setParameters(parameters);

			string typeAtt = atts.getValue("", "type");
			if (typeAtt != null)
			{
				try
				{
					// The type attribute is resolved to a fingerprint here. xs:NOTATION and
					// xs:anyAtomicType are reported as errors, but the reference is still
					// recorded.
					int typeRef = getFingerprint(typeAtt, 0);
					if (typeRef == StandardNames.XS_NOTATION ||
						typeRef == StandardNames.XS_ANY_ATOMIC_TYPE)
						error("Type " + typeAtt + " cannot be used as an element type");
					alternative.setTypeReference(
						new TypeReference(typeRef, config, this));
				}
				catch (SchemaException e)
				{
					error(e.Message);
				}
			}

			processId();
		}

		/// <summary>
		/// Check that the content model obeys UPA
		/// </summary>
		/// <exception cref="XPathException"></exception>
		public override void validate(SchemaCompiler compiler)
		{
			// The state tables permit an optional annotation followed by at most one simpleType or
			// complexType; the conflict between an inline type and the type attribute is checked
			// separately below.
			checkContentModel(stateTerms, stateTargets, false);

			foreach (NodeInfo child in children())
			{
				int fp = child.getFingerprint();
				switch (fp)
				{
					case StandardNames.XS_COMPLEX_TYPE:
						// The reference tested here is the one set from the type attribute in
						// prepareAttributes, so combining it with an inline type definition is
						// reported as a conflict.
						if (alternative.getTypeReference() != null)
						{
							mutuallyExclusiveElementAndAttribute("complexType", "type");
						}
						break;

					case StandardNames.XS_SIMPLE_TYPE:
						if (alternative.getTypeReference() != null)
						{
							mutuallyExclusiveElementAndAttribute("simpleType", "type");
						}
						break;

					case StandardNames.XS_ANNOTATION:
						break;
				}
			}
		}

		/// <summary>
		/// These are transition tables for the child content model, indexed by state. From state 0
		/// an annotation goes to state 1 and either type definition goes to state 2; from state 1
		/// only a type definition is allowed, going to 2; state 2 accepts nothing more. For
		/// example, annotation then complexType runs 0 to 1 to 2, while a second annotation finds
		/// no transition in state 1.
		/// </summary>
		private static readonly int[] state0terms = { StandardNames.XS_ANNOTATION,
			StandardNames.XS_SIMPLE_TYPE, StandardNames.XS_COMPLEX_TYPE };

		private static readonly int[] state0targets = { 1 , 2 , 2 };

		private static readonly int[] state1terms = { StandardNames.XS_SIMPLE_TYPE,
			StandardNames.XS_COMPLEX_TYPE };

		private static readonly int[] state1targets = { 2 , 2 };

		private static readonly int[] state2terms = {};

		private static readonly int[] state2targets = {};

		private static readonly int[][] stateTerms = 
			{ state0terms , state1terms , state2terms };

		private static readonly int[][] stateTargets = 
			{ state0targets , state1targets , state2targets };

		/// <summary>
		/// Every state is accepting, so an alternative with no children, or with only an
		/// annotation, passes the content-model check.
		/// </summary>
		protected internal override bool isFinalState(int state)
		{
			return state == 0 || state == 1 || state == 2;
		}

		public override void postValidate(SchemaCompiler compiler) 
		{
			EnterpriseConfiguration config = (EnterpriseConfiguration)getConfiguration();
			foreach (NodeInfo child in children()) 
			{
				int fp = child.getFingerprint();
				switch (fp) {
					case StandardNames.XS_COMPLEX_TYPE: 
					{
						// The inline type is wrapped in a TypeReference whose target is already
						// set, replacing any reference made in prepareAttributes; the type is also
						// given the parent element declaration's name as its containing
						// declaration.
						UserDefinedType type = ((XSDComplexType)child).getComplexType();
						TypeReference reference = new TypeReference(
							type.getFingerprint(), config, child);
						reference.setTarget(type);
						alternative.setTypeReference(reference);
						type.setContainingDeclaration(((XSDElement)getParent())
								.getElementDeclaration().getComponentName(), true);
					}
					break;

					case StandardNames.XS_SIMPLE_TYPE: 
					{
						UserDefinedType type = ((XSDSimpleType)child).getSimpleTypeDefinition();
						TypeReference reference = new TypeReference(
							type.getFingerprint(), config, child);
						reference.setTarget(type);
						alternative.setTypeReference(reference);
						type.setContainingDeclaration(((XSDElement)getParent())
								.getElementDeclaration().getComponentName(), true);
					}
					break;
				}
			}
		}

		public TypeAlternative getTypeAlternative() 
		{
			return alternative;
		}
	}
}
