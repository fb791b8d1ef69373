/*
 * Converts a name string into an xs:QName value, resolving it against the static context retained
 * by this function call.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
	/// <summary>
	/// Implements the f:EQName() extension function
	/// </summary>

	public class EQName : SystemFunction
	{
		public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            var item = arguments[0].head();
            // An empty first argument gives the empty sequence rather than an error.
            if (item == null) {
                return EmptySequence.getInstance();
            }
            return new QNameValue(
                    StructuredQName.fromLexicalQName(item.getStringValue(), false, true, getRetainedStaticContext()),
                    BuiltInAtomicType.QNAME);
        }
    }
}
