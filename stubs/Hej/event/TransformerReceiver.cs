// Plain stand-in for the core engine's TransformerReceiver: only the members that src/ calls.
using System;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Builds the events it receives into a tree, and then would run a stylesheet on that tree,
    /// sending the result to the destination. Running a stylesheet needs the full engine.
    /// </summary>
    public class TransformerReceiver : ProxyReceiver
    {
        private readonly Saxon.Hej.trans.XsltController controller;
        private Receiver destination;

        public TransformerReceiver(Saxon.Hej.trans.XsltController controller) : base(controller.makeBuilder())
        {
            this.controller = controller;
        }

        public virtual void setDestination(Receiver destination) { this.destination = destination; }

        public override void close()
        {
            nextReceiver.close();
            throw new NotSupportedException("TransformerReceiver: running the next stylesheet needs the full engine, which this stand-in does not contain");
        }
    }
}
