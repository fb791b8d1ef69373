using Saxon.Hej.@event;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream
{


    /**
     * A StreamingSequenceWriter is a sequence writer that performs each action as the
     * item is written to it, rather than saving up the sequence
     */

    public class StreamingSequenceWriter : SequenceWriter
    {

        /// <summary>
        /// Items go straight to this outputter; nothing is buffered, so the sequence is never held
        /// in memory.
        /// </summary>
        private readonly Outputter @out;

        public StreamingSequenceWriter(PipelineConfiguration pipe, Outputter @out) : base(pipe)
        {
            this.@out = @out;
        }

        /// <summary>
        /// Each item is forwarded as soon as it arrives, which keeps memory constant for long
        /// streamed sequences.
        /// </summary>
        public override void write(Item item)
        {
            @out.append(item);
        }


    }



}
