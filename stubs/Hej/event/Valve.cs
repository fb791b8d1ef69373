// Plain stand-in for the core engine's Valve: only the members that src/ calls.
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Sends events to a primary receiver, unless the outermost element is in a given namespace:
    /// then the whole document goes to an alternative receiver instead.
    /// </summary>
    public class Valve : ProxyReceiver
    {
        private readonly string testNamespace;
        private readonly Receiver alternativeReceiver;
        private bool started = false;
        private bool diverted = false;
        private bool documentStarted = false;
        private int documentProperties;

        public Valve(string testNamespace, Receiver primary, Receiver secondary) : base(primary)
        {
            this.testNamespace = testNamespace;
            alternativeReceiver = secondary;
        }

        public override void startDocument(int properties)
        {
            documentStarted = true;
            documentProperties = properties;
            base.startDocument(properties);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces,
                                          Location location, int properties)
        {
            if (!started)
            {
                started = true;
                if (elemName.getURI() == testNamespace)
                {
                    diverted = true;
                    alternativeReceiver.setPipelineConfiguration(getPipelineConfiguration());
                    setUnderlyingReceiver(alternativeReceiver);
                    alternativeReceiver.open();
                    if (documentStarted)
                    {
                        alternativeReceiver.startDocument(documentProperties);
                    }
                }
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        /// <summary>True if the events went to the alternative receiver.</summary>
        public bool wasDiverted() { return diverted; }
    }
}
