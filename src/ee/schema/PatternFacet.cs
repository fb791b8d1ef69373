/*
 * Holds a pattern facet made of the tidied regular-expression source, its flags and the compiled
 * expression. compile builds that expression using the configuration's XSD version.
 * testAtomicValue uses the compiled expression, so compile must run first. addBranch merges
 * another pattern into this one as an alternation and recompiles it. The facet also keeps a
 * do-not-merge flag and exposes its properties through a one-argument function item.
 */
using Saxon.Eej.trans;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema
{
	public class PatternFacet : Facet
	{
		private readonly Configuration config;
		private UnicodeString requiredValue;
		private RegularExpression regex;
		/// <summary>
		/// Empty by default, so compile passes no flags unless setFlags was called.
		/// </summary>
		private string flags = "";
		private bool noMerge;

		public PatternFacet(Configuration config)
		{
			this.config = config;
		}

		public override string getName()
		{
			return "pattern";
		}

		public override UnicodeString getValue()
		{
			return requiredValue;
		}

		public RegularExpression getRegularExpression()
		{
			return regex;
		}

		public void setValue(string value)
		{
			requiredValue = StringView.of(value).tidy();
		}

		public void setFlags(string flags)
		{
			this.flags = flags;
		}

		public string getFlags()
		{
			return flags;
		}

		public void compile(IList<string> warnings)
		{
			try
			{
				// Any XSD version other than 11 selects XSD 1.0 regular-expression syntax.
				string lang = config.getXsdVersion() == 11 ? "XSD11" : "XSD10";
				regex = config.compileRegularExpression(requiredValue, flags, lang, warnings);
			}
			catch (XPathException e)
			{
				// A regex syntax error surfaces as a SchemaException carrying the same message.
				throw new SchemaException(e.Message);
			}
		}

		public void setDoNotMerge(bool dont)
		{
			noMerge = dont;
		}

		public bool isDoNotMerge()
		{
			return noMerge;
		}

		public void addBranch(UnicodeString pat)
		{
			try
			{
				// Each side is parenthesised so the alternation keeps its scope: merging a+ with b
				// gives (a+)|(b). Recompiling passes no warnings list, and any failure becomes an
				// AssertionError.
				setValue("(" + getValue() + ")|(" + pat + ")");
				compile(null);
			}
			catch (SchemaException err)
			{
				throw new AssertionError(err);
			}
		}

		public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
		{
		}

		public override bool testAtomicValue(AtomicValue value)
		{
			// The value's canonical lexical form is matched, not the text as it was written.
			return regex.matches(value.getCanonicalLexicalRepresentation());
		}

		public override Function getFacetAsFunctionItem()
		{
			PatternFacet facet = this;
			Callable callable = new CallableDelegate(
				(context, arguments) => handleCall(arguments[0].head().getStringValue()));

			CallableFunction fn = new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
			return fn;

			Sequence handleCall(string prop)
			{
				switch (prop)
				{
					case "class":
						return new StringValue(getName());
					case "implementation":
						return new ObjectValue<PatternFacet>(facet);
					case "value":
						return new StringValue(requiredValue);
					default:
						return EmptySequence.getInstance();
				}
			}
		}
	}
}
