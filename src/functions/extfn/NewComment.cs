using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class NewComment : SystemFunction
    {
        /**
         * Construct a new parentless comment node with the supplied content.
         *
         * @param context       The dynamic XPath evaluation context
         * @param arguments     The actual arguments passed to the function
         * @return a NodeInfo representing the formed comment.
         * @throws XPathException for example if the argument is of the wrong type
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan c = new Orphan(context.getConfiguration());
            c.setNodeKind(Saxon.Hej.type.Type.COMMENT);
            Item content = arguments[0].head();
            UnicodeString valueS = content == null ? EmptyUnicodeString.getInstance() : content.getUnicodeStringValue();
            // Rejects or fixes content that would be invalid in a comment, following the XSLT
            // rules for comment content.
            valueS = Comment.checkContentXSLT(valueS);
            c.setStringValue(valueS);
            return c;
        }
    }
}
