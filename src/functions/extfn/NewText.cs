using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;

/// <summary>
/// This class implements the extension function saxon:new-text(). The function creates a new text
/// node whose content is given by the argument.
/// </summary>

namespace Saxon.Eej.functions.extfn 
{
    /// <summary>
    /// Creates a parentless text node holding the string value of the argument.
    /// </summary>
    public class NewText : SystemFunction
    {
        /**
         * Make a new text node
         *
         * @param context the XPath evaluation context
         * @param arguments the values of the arguments, supplied as SequenceIterators
         * @return a Sequence representing the value of the function call, which is the single node that is created
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan o = new Orphan(context.getConfiguration());
            o.setNodeKind(Type.TEXT);
            Item item = arguments[0].head();
            // An empty argument gives a text node with zero-length content rather than an error.
            o.setStringValue(item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue());
            return o;
        }
    }
}
