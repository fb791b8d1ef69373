// Plain stand-in for the core engine's fn:trace function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.lib;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:trace.</summary>
    public class Trace : SystemFunction
    {
        /// <summary>Report a traced value to the trace listener of the controller.</summary>
        public void notifyListener(string label, Sequence val, XPathContext context)
        {
            throw new NotSupportedException("trace listener notification: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Write one traced item, with its label, to the logger.</summary>
        public static void traceItem(Item val, string label, Logger output)
        {
            if (val == null)
            {
                output.info(label + ": empty sequence");
            }
            else
            {
                output.info(label + ": " + val.getStringValue());
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:trace(): needs the full engine, which this stand-in does not contain");
        }
    }
}
