// Plain stand-in for the core engine's PullSource: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Hej.pull
{
    /// <summary>A source whose content is read from a pull provider and delivered as receiver events.</summary>
    public class PullSource : ActiveSource
    {
        private readonly PullProvider provider;
        private string systemId;

        public PullSource(PullProvider provider)
        {
            this.provider = provider;
        }

        public void setSystemId(string systemId) { this.systemId = systemId; }
        public string getSystemId() { return systemId; }

        /// <summary>Reads every event from the provider and sends it to the receiver.</summary>
        public void deliver(Receiver receiver, ParseOptions options)
        {
            if (provider.getPipelineConfiguration() == null)
            {
                provider.setPipelineConfiguration(receiver.getPipelineConfiguration());
            }
            receiver.setSystemId(systemId);
            receiver.open();
            Stack<NamespaceMap> scopes = new Stack<NamespaceMap>();
            scopes.Push(NamespaceMap.emptyMap());
            bool documentStarted = false;
            while (true)
            {
                PullEvent e = provider.next();
                Location loc = provider.getSourceLocator();
                if (e == PullEvent.END_OF_INPUT)
                {
                    break;
                }
                switch (e)
                {
                    case PullEvent.START_DOCUMENT:
                        receiver.startDocument(ReceiverOption.NONE);
                        documentStarted = true;
                        break;
                    case PullEvent.END_DOCUMENT:
                        receiver.endDocument();
                        documentStarted = false;
                        break;
                    case PullEvent.START_ELEMENT:
                    {
                        if (scopes.Count == 1)
                        {
                            // The DTD comes before the document element: its unparsed entities go first.
                            foreach (UnparsedEntity entity in provider.getUnparsedEntities())
                            {
                                receiver.setUnparsedEntity(entity.getName(), entity.getSystemId(), entity.getPublicId());
                            }
                        }
                        NamespaceMap ns = scopes.Peek();
                        NamespaceBinding[] decls = provider.getNamespaceDeclarations();
                        if (decls != null)
                        {
                            foreach (NamespaceBinding nb in decls)
                            {
                                if (nb != null)
                                {
                                    ns = ns.put(nb.getPrefix(), nb.getURI());
                                }
                            }
                        }
                        scopes.Push(ns);
                        // Every element is reported as untyped, unlike Saxon's pull-to-push copy,
                        // which passes on the schema type the provider gives.
                        receiver.startElement(provider.getNodeName(), Untyped.getInstance(), provider.getAttributes(), ns, loc, ReceiverOption.NONE);
                        break;
                    }
                    case PullEvent.END_ELEMENT:
                        scopes.Pop();
                        receiver.endElement();
                        break;
                    case PullEvent.TEXT:
                        receiver.characters(provider.getStringValue(), loc, ReceiverOption.NONE);
                        break;
                    case PullEvent.COMMENT:
                        receiver.comment(provider.getStringValue(), loc, ReceiverOption.NONE);
                        break;
                    case PullEvent.PROCESSING_INSTRUCTION:
                        receiver.processingInstruction(provider.getNodeName().getLocalPart(), provider.getStringValue(), loc, ReceiverOption.NONE);
                        break;
                }
            }
            if (documentStarted)
            {
                receiver.endDocument();
            }
            provider.close();
            receiver.close();
        }
    }
}
