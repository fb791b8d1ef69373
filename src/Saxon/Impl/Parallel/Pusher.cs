using Saxon.Hej.@event;
using Saxon.Hej.expr;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    /// Something that produces a sequence by pushing it, item by item or as events, to an
    /// outputter. PushToPull turns such a producer into an iterator.
    /// </summary>
    public interface Pusher
    {
        /// <summary>Push the whole sequence to the outputter.</summary>
        void push(Outputter output, XPathContext context);
    }
}
