/*
 * Compiles an xs:assert element, or another element sharing this class, into an Assertion.
 * prepareAttributes sets up an XPath static context with a parentless element as context item, a
 * $value variable and one variable per global schema parameter, then compiles the test. For a
 * plain assert that is not marked streamable, the expression is compiled with CustomizedXPath,
 * whose rewrite makes the result the nodes that violate the assertion. A streamable assertion is
 * analysed and then either given a sweep or left with a warning.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree;
using Saxon.Hej.tree.attr;
using Saxon.Hej.trans;
using Saxon.Hej.lib;
using Saxon.Hej.sxpath;
using Saxon.Hej.value;
using Saxon.Hej.type;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Type = System.Type;

using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr.flwor;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.sdoc 
{
	/// <summary>
	/// An XSD assert element in the schema
	/// </summary>
	
	public class XSDAssert : AnnotationParent 
	{
		private Assertion assertion;

		public XSDAssert() {}

		protected internal override void prepareAttributes() 
		{
			// Under XSD 1.0 the error is reported, but the assertion is still compiled.
			if (getXSDSchema().getSchemaCompiler().getLanguageVersion()==SchemaCompiler.LANGUAGE_XSD_VERSION_10)
			{
				error("The xs:assert element requires XSD 1.1 to be enabled");
			}
			AttributeMap atts = attributes();
			string[] allowed = { "id", "test", "xpathDefaultNamespace" };
			allowAttributes(atts, allowed);

			string xpathDefaultNS = atts.getValue("", "xpathDefaultNamespace");
			if (xpathDefaultNS == null) 
			{
				xpathDefaultNS = getXSDSchema().getXPathDefaultNamespace();
			}
			// The special tokens become the in-scope default namespace, the target namespace or no
			// namespace; any other value is used as given.
			switch (xpathDefaultNS) 
			{
				case "##defaultNamespace":
					xpathDefaultNS = getURIForPrefix("", true);
					break;
				case NAMESPACE_TARGET:
					xpathDefaultNS = getXSDSchema().getTargetNamespace();
					break;
				case NAMESPACE_LOCAL:
					xpathDefaultNS = "";
					break;
			}

			bool streamable = false;
			// The streamable flag comes from an attribute in the Saxon namespace and is false when
			// that attribute is absent.
			string strm = atts.getValue(NamespaceConstant.SAXON, "streamable");
			if (strm != null) {
				streamable = parseBooleanAttribute("streamable", strm);
			}

			string test = atts.getValue("", "test");
			// A missing test is reported and replaced by "." so that an Assertion object can still
			// be built.
			if (test == null) 
			{
				missingAttribute("test");
				test = ".";
			}

			Configuration config = getConfiguration();

			XPathStaticContext env = new XPathStaticContext(this);
			env.setDefaultElementNamespace(xpathDefaultNS);
			env.setNamespaceResolver(makeNamespaceContext());
			env.setBaseURI(getBaseURI());
			env.setRequiredContextItemType(NodeKindTest.ELEMENT);
			// Static analysis of the test may therefore assume an element context item that has no
			// parent.
			env.setContextItemParentless(true);
			env.setContainingLocation(new AttributeLocation(this, new StructuredQName("", "", "test")));

            // The language level comes from the configuration, unless the schema allows the
            // any-xpath-version extension, which forces the higher level.
            int languageLevel = config.getConfigurationProperty<int>(Feature<int>.XPATH_VERSION_FOR_XSD);
			if (getXSDSchema().getAllowedExtensions().Contains("any-xpath-version"))
			{
				languageLevel = 31;
			}
			env.setXPathLanguageLevel(languageLevel);

			// $value is declared in no namespace and is passed to the Assertion separately from
			// the global parameters.
			XPathVariable var = env.declareVariable("", "value");
			IDictionary<StructuredQName, XPathVariable> parameters =
					new Dictionary<StructuredQName, XPathVariable>();
			foreach (GlobalParam gp in getXSDSchema().getGlobalParams()) 
			{
				XPathVariable xp = env.declareVariable(gp.getVariableQName());
				GroundedValue qvalue = ((Literal)gp.getBody()).getGroundedValue();
				xp.setDefaultValue(qvalue);
				MapUtils.Put<Saxon.Hej.om.StructuredQName, Saxon.Hej.sxpath.XPathVariable>(parameters, gp.getVariableQName(), xp);
			}

			XPathExpression xtest;
			// Only an element whose local name is assert, and which is not streamable, gets the
			// rewrite that returns failing nodes; the same flag is stored on the Assertion.
			bool returnsFailingNodes =
					(getLocalPart().Equals("assert") && !streamable);
			XPathEvaluator xpe = returnsFailingNodes ? new CustomizedXPath(getConfiguration()) : new XPathEvaluator(getConfiguration()); 
			try 
			{
				xpe.setStaticContext(env);
				xtest = xpe.createExpression(test);
			}
			catch (XPathException e) 
			{
				// A compile error is reported and false() is substituted; if even that fails, an
				// AssertionError is thrown.
				error(e.Message);
				try 
				{
					xtest = xpe.createExpression("false()");
				}
				catch (XPathException e2)
				{
					throw new AssertionError(e2.Message);
				}
			}

			assertion = new Assertion(getSchema().getConfiguration(), xtest, var, parameters, test);
			assertion.setReturnsFailingNodes(returnsFailingNodes);
			assertion.setStaticContext(env);

			string message = atts.getValue(NamespaceConstant.SAXON, "message");
			assertion.setMessage(message);

			if (streamable) {
				string assertText = test;
				// This is a plain substring test: any occurrence of the text $value, even inside a
				// string literal, makes the assertion non-streamable and leaves its sweep unset.
				if (assertText.Contains("$value")) {
					warning("Assertion is not streamable because it refers to $value");
				} else {

					ContextItemStaticInfoEE cit = new ContextItemStaticInfoEE(NodeKindTest.ELEMENT, false, Posture.STRIDING);
					IList<string> reasons = new List<string>();
					// Streamability is judged with a striding element as context. A free-ranging
					// result produces a warning that lists the collected reasons, and any other
					// sweep is recorded on the assertion.
					PostureAndSweep pas = Streamability.getStreamability(xtest.getInternalExpression(), cit, reasons);

					if (pas.getSweep() == Sweep.FREE_RANGING)
					{
						StringBuilder sb = new StringBuilder("Assertion {").append(test).append("} is not streamable. ");
						foreach (string reason in reasons)
						{
							sb.append(reason).append(". ");
						}
						warning(sb.ToString());
					}
					else {
						assertion.setSweep(pas.getSweep());

					}
				}
			}
			processId();
		}

		/// <summary>
		/// Customized XPath parser for XSD 1.1 assertions: the parsed expression is rewritten
		/// so that it returns the nodes that cause the assertion to fail.
		/// </summary>
		public class CustomizedXPath : XPathEvaluator 
		{
			public CustomizedXPath(Configuration config) : base(config) {}

			protected internal override Expression postProcess(Expression exp, ExpressionVisitor visitor, ContextItemStaticInfo cit)
			{
				// Look through any let-expressions to the innermost action. If that is an "every"
				// expression over nodes, or a call on empty() over nodes, rewrite it to return
				// the nodes that fail.

				Expression tail = exp;
				// varDeclaration ends up as the action operand of the innermost let, so a
				// rewritten body can be put back in its place while the let bindings stay intact.
				Operand varDeclaration = null;
				while (tail is LetExpression) {
					varDeclaration = ((LetExpression)tail).getActionOp();
					tail = varDeclaration.getChildExpression();
				}

				// Example: every $c in child::x satisfies $c/@a > 0 becomes for $c in child::x
				// return if ($c/@a > 0) then () else $c, which yields exactly the x children that
				// fail.
				if (tail is QuantifiedExpression && ((QuantifiedExpression)tail).getOperator() == Token.EVERY) {
					QuantifiedExpression every = (QuantifiedExpression)tail;
					ItemType eType = every.getSequence().getItemType();
					if (eType is NodeTest) {
						Operand eOp = every.getSequenceOp();
						Expression eBase = every.getActionOp().getChildExpression();
						Expression[] cond = { eBase, Literal.makeLiteral(BooleanValue.TRUE) };
						Expression[] act = { Literal.makeEmptySequence(), new LocalVariableReference(every) };
						Choose choose = new Choose(cond, act);
						ForExpression forx = new ForExpression();
						forx.setSequence(eOp.getChildExpression());

						forx.setVariableQName(every.getVariableQName());
						forx.setAction(choose);
						// References to the quantifier's variable inside the condition are moved
						// to the new for-expression, which binds the same name.
						ExpressionTool.rebindVariableReferences(choose, every, forx);
						if (varDeclaration != null) {
							varDeclaration.setChildExpression(forx);
							// When lets were walked through, the whole let chain is optimized
							// again with its new innermost action.
							return exp.optimize(visitor, cit);

						} else {
							return forx.optimize(visitor, cit);
						}
					}
				} else if (tail.isCallOn(typeof(Empty))) {
					// For empty(E) over nodes, E itself is returned: any node it selects is a
					// failing node, and no nodes means the assertion holds. In the let case the
					// chain is returned without a further optimize call.
					Operand op = ((SystemFunctionCall) tail).getOperanda().getOperand(0);
					if (op.getChildExpression().getItemType() is NodeTest) {
						if (varDeclaration != null) {
							varDeclaration.setChildExpression(op.getChildExpression());
							return exp;
						} else {
							return op.getChildExpression();
						}
					}
				}

				// This is the default behaviour


				Expression notExpr = SystemFunction.makeCall("not", exp.getRetainedStaticContext(), exp);
				return new FilterExpression(new ContextItemExpression(), notExpr);
			}
		}

        public Assertion getAssertion() 
		{
			return assertion;
		}
	}
}
