using System;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Always raises SXJS0001; the argument is read but never used.
    /// </summary>
    public class ParseXPath : SystemFunction
    {
        /**
         * Supporting code for saxon:parse-XPath
         * This function is not supported on this platform: the call always fails
         * with a dynamic error.
         *
         * @param context The XPath dynamic evaluation context
         * @param arguments Array of arguments supplied to the function
         * @throws XPathException always
         */

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Configuration config = context.getController().getConfiguration();
            AtomicValue arg0value = (AtomicValue)arguments[0].head();

            throw new XPathException("saxon:parse-XPath() is only supported in SaxonJS", "SXJS0001");
        }
    }
}
