// Plain stand-in for the core engine's TraceListener interface: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.trace;

namespace Saxon.Hej.lib
{
    /// <summary>Is told when traced instructions start and end.</summary>
    public interface TraceListener
    {
        void enter(Traceable info, IDictionary<string, object> properties, XPathContext context);
        void leave(Traceable info);
        void close();
    }
}
