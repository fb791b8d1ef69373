// Plain stand-in for the core engine's PullProvider interface: the members a pull parser supplies.
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;

namespace Saxon.Hej.pull
{
    /// <summary>
    /// A source of document events that the consumer reads one at a time (pull), rather than
    /// having them pushed to it.
    /// </summary>
    public interface PullProvider
    {
        void setPipelineConfiguration(PipelineConfiguration pipe);
        PipelineConfiguration getPipelineConfiguration();

        /// <summary>Moves to the next event and returns its kind (END_OF_INPUT at the end).</summary>
        PullEvent next();

        /// <summary>The attributes of the element just started.</summary>
        AttributeMap getAttributes();

        /// <summary>The namespaces declared on the element just started.</summary>
        NamespaceBinding[] getNamespaceDeclarations();

        /// <summary>The name of the current element or processing instruction.</summary>
        NodeName getNodeName();

        /// <summary>The content of the current text, comment or processing instruction.</summary>
        UnicodeString getStringValue();

        /// <summary>The unparsed entities declared in the document's DTD (known once the document element has started).</summary>
        System.Collections.Generic.IList<UnparsedEntity> getUnparsedEntities();

        /// <summary>Where in the source the current event comes from.</summary>
        Location getSourceLocator();

        void close();
    }
}
