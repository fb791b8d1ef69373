using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Implementation of the characters() extension function
    /// </summary>

    public class CharactersFn : SystemFunction
	{
		/**
		 * Call this external function.
		 * @param context the XPath dynamic context
		 * @param arguments the actual arguments to be supplied
		 * @return the result of the function
		 * @throws XPathException if a failure occurs
		 */

		public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // This is evaluated lazily: each code point becomes a one-character string only when
            // consumed, so "abc" yields "a", "b", "c". Only the first item of the argument is
            // read.
            return
                new LazySequence(
                    new ItemMappingIterator(
                        ((StringValue) arguments[0].head()).iterateCharacters(),
                        ItemMapper.of(
                            cp => new StringValue(new UnicodeChar((int) ((IntegerValue) cp).longValue())))));
        }
    }
}
