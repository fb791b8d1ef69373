using System;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;

/// <summary>
/// This class implements the extension function saxon:new-processing-instruction(). The function creates a new processing
/// instruction node with name and contents given by the two arguments.
/// </summary>

namespace Saxon.Eej.functions.extfn 
{
    /// <summary>
    /// Creates a parentless processing instruction node from a name and optional content.
    /// </summary>
    public class NewProcessingInstruction : SystemFunction
    {
        /**
         * Make a new processing instruction node
         *
         * @param context the XPath evaluation context
         * @param arguments the values of the arguments, supplied as SequenceIterators
         * @return a Sequence representing the value of the function call, which is the single node that is created
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan o = new Orphan(context.getConfiguration());

            o.setNodeKind(Saxon.Hej.type.Type.PROCESSING_INSTRUCTION);

            string name = arguments[0].head().getStringValue();

            // The name must be an NCName, so it can never contain a colon or start with a digit;
            // both checks report XTDE0890.
            if (!NameChecker.isValidNCName(StringTool.codePoints(name))) {
                throw new XPathException("Name of processing instruction must be a valid NCName: "+name, "XTDE0890");
            }
            // Any case of "xml" is rejected, e.g. "XmL", since that target name is reserved by XML
            // itself.
            if (Saxon.Impl.Helpers.StringUtils.stringEqualsIgnoreCase(name, "xml")) {
                throw new XPathException("Name of processing instruction must must not match [Xx][Mm][Ll]: "+name, "XTDE0890");
            }
         
            StringValue valueArg = (StringValue) arguments[1].head();
            // An empty second argument yields a processing instruction with empty content.
            string value = valueArg == null ? "" : valueArg.getStringValue();
            
        // "?>" would end the instruction early when serialized, so a space is inserted: "a?>b"
        // becomes "a? >b".
        value = Regex.Replace(value, "\\?>", "? >");
            

               
            // Processing instruction names are never in a namespace, so prefix and URI are both
            // empty.
            o.setNodeName(new FingerprintedQName("", "", name));
            
       	    o.setStringValue(StringView.tidy(value));
            return o;
        }
    }
}
