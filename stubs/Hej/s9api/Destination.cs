// Plain stand-in for the core engine's Destination interface: only the members that src/ calls.
using Saxon.Hej.@event;
using Saxon.Hej.serialize;

namespace Saxon.Hej.s9api
{
    /// <summary>Somewhere a stream of events can be sent: it supplies a Receiver on demand.</summary>
    public interface Destination
    {
        Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params);
        void close();
    }
}
