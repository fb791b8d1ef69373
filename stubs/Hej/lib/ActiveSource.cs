// Plain stand-in for the core engine's ActiveSource interface: only the members that src/ calls.
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.@event;

namespace Saxon.Hej.lib
{
    /// <summary>A Source that can itself deliver its content as events to a Receiver.</summary>
    public interface ActiveSource : Source
    {
        void deliver(Receiver receiver, ParseOptions options);
    }
}
