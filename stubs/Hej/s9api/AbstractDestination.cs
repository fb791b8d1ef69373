// Plain stand-in for the core engine's AbstractDestination: only the members that src/ calls.
using Saxon.Hej.@event;
using Saxon.Hej.serialize;

namespace Saxon.Hej.s9api
{
    /// <summary>A base for destinations; subclasses supply the receiver.</summary>
    public abstract class AbstractDestination : Destination
    {
        public abstract Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params);

        public abstract void close();
    }
}
