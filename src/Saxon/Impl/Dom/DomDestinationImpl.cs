/*
 * Lets a DomBuilder serve as a Saxon destination: each getReceiver call hands the pipeline
 * configuration to the same builder and wraps it in the sequence normalizer produced by the
 * serialization properties.
 */
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;

namespace Saxon.Impl.Dom
{
    public class DomDestinationImpl : AbstractDestination {

        private readonly DomBuilder builder;

        public DomDestinationImpl(DomBuilder builder) {
            this.builder = builder;
        }

        public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params) {
            builder.setPipelineConfiguration(pipe);
            return @params.makeSequenceNormalizer(builder);
        }

        /// <summary>
        /// Closing has nothing to release; the built tree stays available from the builder.
        /// </summary>
        public override void close() { }
    }
}
