using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.query;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.expr
{
	/// <summary>
	/// This class implements extensions to XPath syntax, registered as a ParserExtension.
	/// </summary>
	public class SaxonSyntaxExtension : ParserExtension
	{
		/// <summary>
		/// Parse a type pattern used within a typeswitch. This method allows XPath extensions to
		/// recognize additional kinds of syntax. The method is called when the parser expects to find a
		/// pattern.
		/// </summary>
		/// <param name="p">the XPath parser; the current token will have been read
		/// and will be the second token of the pattern.</param>
		/// <returns>the parsed pattern</returns>
		/// <exception cref="XPathException">if a static error is found</exception>
		public override Expression parseTypePattern(XPathParser p)
		{

			return new ItemTypePattern(p.parseItemType());
		}

		/// <summary>
		/// Parse a dot function
		/// </summary>

		public override Expression parseDotFunction(XPathParser p)
		{

			// Raises a static error if syntax extensions are not enabled, before any parser state
			// is changed.
			p.checkSyntaxExtensions("dot function");
			Tokenizer t = p.getTokenizer();
			int offset = t.currentTokenStartOffset;
			XPathParser.InlineFunctionDetails details = new XPathParser.InlineFunctionDetails();
			// Outer range variables are saved so they can be captured as closure variables and
			// restored after the body is parsed.
			details.outerVariables = new IndexedStack<LocalBinding>();
			foreach (LocalBinding b in p.getRangeVariables())
			{
				details.outerVariables.push(b);
			}
			details.outerVariablesUsed = new List<LocalBinding>(4);
			details.implicitParams = new List<UserFunctionParameter>(4);
			p.inlineFunctionStack.push(details);
			// The body starts with no range variables in scope, so references to outer ones go
			// through the inline function details.
			p.setRangeVariables(new IndexedStack<LocalBinding>());

			p.nextToken();

			IList<UserFunctionParameter> paramList = new List<UserFunctionParameter>(1);
			SequenceType type = SequenceType.ANY_SEQUENCE;
			// The single implicit parameter is named saxon:dot and occupies slot 0.
			StructuredQName qName = new StructuredQName("saxon", NamespaceConstant.SAXON, "dot");
			UserFunctionParameter param = new UserFunctionParameter();
			param.setRequiredType(SequenceType.SINGLE_ITEM);
			param.setVariableQName(qName);
			param.setSlotNumber(0);
			paramList.Add(param);
			Expression body = p.parseExpression();
			p.expect(Token.RCURLY);
			// The look-ahead is taken before moving past the closing brace so the next token is
			// tokenized in the right mode.
			t.lookAhead();
			p.nextToken();
			body.setRetainedStaticContext(p.getStaticContext().makeRetainedStaticContext());
			// The body is evaluated once for each item of the argument, with that item as context;
			// for an empty argument the result is empty.
			body = new ForEach(new LocalVariableReference(param), body);
			Expression fn = XPathParser.makeInlineFunctionValue(p, AnnotationList.EMPTY, details, paramList, type, body);
			p.setLocation(fn, offset);

			// Restoring the outer range variables and popping the details must happen after the
			// function is built, in this order, to undo the pushes made on entry.
			p.setRangeVariables(details.outerVariables);
			p.inlineFunctionStack.pop();
			return fn;
		}

		/// <summary>
		/// Parse an underscore function
		/// </summary>


		public override Expression parseUnderscoreFunction(XPathParser p)
		{
			p.checkSyntaxExtensions("underscore function");
			Tokenizer t = p.getTokenizer();
			int offset = t.currentTokenStartOffset;
			UnderscoreFunctionDetails details = new UnderscoreFunctionDetails();
			details.outerVariables = new IndexedStack<LocalBinding>();
			foreach (LocalBinding b in p.getRangeVariables())
			{
				details.outerVariables.push(b);
			}
			details.outerVariablesUsed = new List<LocalBinding>(4);
			details.implicitParams = new List<UserFunctionParameter>(4);
			p.inlineFunctionStack.push(details);
			p.setRangeVariables(new IndexedStack<LocalBinding>());

			p.nextToken();
			SequenceType type = SequenceType.ANY_SEQUENCE;
			Expression body = p.parseExpression();
			p.expect(Token.RCURLY);
			t.lookAhead();
			p.nextToken();
			body.setRetainedStaticContext(p.getStaticContext().makeRetainedStaticContext());

			// The numbered parameters (_1, _2, etc) are used only if numbered parameter references
			// are actually encountered in the body. Detecting them on the way through lets us automatically
			// decide the arity of the function

			IList<UserFunctionParameter> paramList = details.numberedParams;
			// The arity equals the highest numbered parameter referenced; a body with no
			// references gives a zero-argument function.
			Expression fn = XPathParser.makeInlineFunctionValue(p, AnnotationList.EMPTY, details, paramList, type, body);
			p.setLocation(fn, offset);

			p.setRangeVariables(details.outerVariables);
			p.inlineFunctionStack.pop();
			return fn;
		}

		/// <summary>
		/// Bind a reference to a numbered function parameter
		/// </summary>
		/// <param name="p">the XPath Parser being used</param>
		/// <returns>the bound reference</returns>
		public override Expression bindNumericParameterReference(XPathParser p)
		{
			p.checkSyntaxExtensions("underscore function");
			Tokenizer t = p.getTokenizer();
			// Stays -1 if parsing fails, so the positive-integer check below also rejects it.
			int pnum = -1;
			try
			{
				pnum = Utils.ParseInt(t.currentTokenValue);
			}
			catch (NumberFormatException)
			{
				p.grumble("Numeric parameter reference must be an integer");
			}

			if (pnum <= 0)
			{
				p.grumble("Numeric parameter reference must be a positive integer");
			}

			// Only the innermost inline function counts, so a reference inside a nested ordinary
			// inline function is rejected.
			if (p.inlineFunctionStack.isEmpty() || !(p.inlineFunctionStack.peek() is UnderscoreFunctionDetails))
			{
				p.grumble("Numeric parameter reference must be contained directly in an underscore function");
			}
			UnderscoreFunctionDetails details = (UnderscoreFunctionDetails)p.inlineFunctionStack.peek();
			// Mentioning _3 first creates _1, _2 and _3 with slots 0 to 2, so unmentioned lower
			// parameters still count toward the arity.
			if (pnum > details.numberedParams.Count)
			{
				// Some parameters have not yet been instantiated. But they are mentioned, so we need
				// to allocate them slot numbers

				for (int i = details.numberedParams.Count; i < pnum; i++)
				{
					UserFunctionParameter param = new UserFunctionParameter();
					param.setRequiredType(SequenceType.ANY_SEQUENCE);
					StructuredQName qName = new StructuredQName("_", NamespaceConstant.ANONYMOUS, "_" + (i + 1));
					param.setVariableQName(qName);
					param.setSlotNumber(i);
					details.numberedParams.Add(param);
				}
			}

			p.nextToken();
			return new LocalVariableReference(details.numberedParams[pnum - 1]);
		}

		/// <summary>
		/// This class contains data specific to an underscore function being parsed
		/// </summary>
		public class UnderscoreFunctionDetails : XPathParser.InlineFunctionDetails
		{

			internal IList<UserFunctionParameter> numberedParams = new List<UserFunctionParameter>();

		}

		/// <summary>
		/// Handle an "external" function declaration found in an XQuery prolog. The function
		/// must be available in the function library, and its declared result and argument
		/// types must match those of the actual function.
		/// </summary>
		/// <param name="p">the parser</param>
		/// <param name="func">the function signature data, as parsed up to the point where the
		/// "external" keyword is encountered</param>
		/// <exception cref="XPathException">if the function is not available or its types do not match</exception>
		public override void handleExternalFunctionDeclaration(XQueryParser p, XQueryFunction func)
		{
			QueryModule env = (QueryModule)p.getStaticContext();
			SymbolicName.F fnName = new SymbolicName.F(func.getFunctionName(), func.getNumberOfArguments());
			// Signature matching uses both name and arity, so a function with the same name but
			// another arity does not satisfy the declaration.
			if (!env.getFunctionLibrary().isAvailable(fnName, env.getXPathVersion()))
			{
				p.grumble("External function " + fnName + " is not available", "XPST0017");
			}

			Function target = env.getFunctionLibrary().getFunctionItem(fnName, env);
			if (target == null)
			{
				p.grumble("External function " + fnName + " is not available", "XPST0017");
				return;
			}

			TypeHierarchy th = env.getConfiguration().getTypeHierarchy();
			if (!target.getFunctionItemType().getResultType().isSameType(func.getResultType(), th))
			{
				p.grumble("The declared return type of the external function (" +
						target.getFunctionItemType().getResultType() +
						") does not match the return type of the actual function (" +
						func.getResultType());
			}

			// Loops over the actual function's arity, which equals the declared count because the
			// lookup matched on arity.
			for (int i = 0; i < target.getArity(); i++)
			{
				if (!target.getFunctionItemType().getArgumentTypes()[i].isSameType(func.getArgumentTypes()[i], th))
				{
					p.grumble("The declared type of argument " + i +
							" of the external function (" +
							target.getFunctionItemType().getArgumentTypes()[i] +
							") does not match the argument type of the actual function (" +
							func.getArgumentTypes()[i]);
				}
			}
		}

		/// <summary>
		/// Parse the content of a "for member" expression: that is, the part starting immediately after
		/// the introductory keywords.
		///
		/// Syntax:
		/// InputVar (, InputVar)* 'return' ExprSingle
		/// InputVar    :=  '$' VarName 'in' ExprSingle
		/// </summary>
		/// <param name="p">the XPath parser</param>
		/// <returns>the new expression.</returns>
		/// <exception cref="XPathException">if the expression is invalid</exception>

		protected internal override Expression parseForMemberExpression(XPathParser p)
		{
			Tokenizer t = p.getTokenizer();
			p.checkSyntaxExtensions("'for member'");

			// The count lets every range variable declared by the clauses be undeclared after the
			// return expression.
			int countClauses = 0;
			ForMemberExpression start = null;

			ForMemberExpression prev = null;
			do
			{
				int firstTokenStartOffset = t.currentTokenStartOffset;
				p.nextToken();
				p.expect(Token.DOLLAR);
				p.nextToken();
				p.expect(Token.NAME);
				string var = t.currentTokenValue;
				countClauses++;
				ForMemberExpression forClause = new ForMemberExpression();
				p.setLocation((Expression)forClause, firstTokenStartOffset);
				forClause.setVariableQName(p.makeStructuredQName(var, ""));
				p.nextToken();
				p.expect(Token.IN);
				p.nextToken();
				forClause.setSequence(p.parseExprSingle());

				// Each variable is in scope for the later clauses and for the return expression.
				p.declareRangeVariable(forClause);
				if (prev != null)
				{
					// Clauses are chained so each later clause becomes the action of the one
					// before it; the return expression is the action of the last.
					prev.setAction(forClause);
				}
				else
				{
					start = forClause;
				}
				prev = forClause;

			} while (t.currentToken == Token.COMMA);

			p.expect(Token.RETURN);
			p.nextToken();
			prev.setAction(p.parseExprSingle());

			for (int i = 0; i < countClauses; i++)
			{
				p.undeclareRangeVariable();
			}
			return p.makeTracer(start, start.getVariableQName());
		}

	}

}
