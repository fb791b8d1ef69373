// Plain stand-in for the core engine's Callable interface: something that can be called with argument sequences.
using Saxon.Hej.expr;

namespace Saxon.Hej.om
{
    public interface Callable
    {
        Sequence call(XPathContext context, Sequence[] arguments);
    }
}
