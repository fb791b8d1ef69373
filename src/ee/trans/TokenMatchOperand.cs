using System;
using System.Runtime.CompilerServices;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Item = Saxon.Hej.om.Item;

namespace Saxon.Eej.ee.trans
{

	/// <summary>
	/// A match operand that takes the form xsl:match="tokens(X)". The expression supplies
	///  an arbitrary set of characteristics that can be used for path selection.
	/// </summary>
	public class TokenMatchOperand : Characteristic
	{

		internal Expression exp;

		public TokenMatchOperand(Expression exp)
		{
			this.exp = exp;
		}

		/// <summary>
		/// Evaluate the match pattern. Given a node, return the hashcodes of the tokens in the string
		/// value of the node.
		/// </summary>
		/// <param name="context">the dynamic context that can be used to evaluate the expression</param>
		/// <exception cref="XPathException">if evaluation of an expression
		/// used in the match pattern fails</exception>
		/// <returns> the set of hashcodes of all the items that match the pattern,
		/// or null to indicate that the pattern does not match this node</returns>

		public override IntSet evaluate(XPathContext context)
		{
			// Tokens are keyed by the hash code of their codepoint collation key, so two distinct
			// tokens with equal hashes give the same key; the returned set is never null, and is
			// empty when the expression yields no items or only whitespace.
			SequenceIterator iter = exp.iterate(context);
			IntSet keys = new IntHashSet();
			StringCollator collator = CodepointCollator.getInstance();
			SequenceTool.supply(iter, (Item i) =>
			{
				// Each item is split on whitespace only, so "a b" yields two tokens and "a,b"
				// yields one.
				Saxon.Hej.value.Whitespace.Tokenizer tokenizer = new Saxon.Hej.value.Whitespace.Tokenizer(i.getUnicodeStringValue());
				while (tokenizer.next() is StringValue token)
				{
					keys.add(collator.getCollationKey(token.getUnicodeStringValue()).GetHashCode());
				}
			});
			return keys;
		}

		/// <summary>
		/// Hashing on the expression alone agrees with Equals, which compares only the expression
		/// through isEqual.
		/// </summary>
		public override int GetHashCode()
		{
			return exp.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			return obj is TokenMatchOperand && exp.isEqual(((TokenMatchOperand)obj).exp);
		}

		public override String ToString()
		{
			return exp.ToString();
		}

	}
}
