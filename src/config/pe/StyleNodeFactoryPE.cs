using System;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.style;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Eej.xsltextn;

namespace Saxon.Eej.config.pe
{
    /// <summary>
    /// The stylesheet node factory of the professional configuration. Beyond the standard XSLT
    /// elements it builds the style elements of extension instructions: an element in a namespace
    /// for which the configuration has an extension element factory, and whose local name that
    /// factory maps to a class, becomes an instance of that class.
    /// </summary>
    public class StyleNodeFactoryPE : StyleNodeFactory
    {
        private readonly Configuration config;

        public StyleNodeFactoryPE(Configuration config, Compilation compilation) : base(config, compilation)
        {
            this.config = config;
        }

        public override ElementImpl makeElementNode(NodeInfo parent, NodeName elemName, SchemaType elemType, bool isNilled,
                                                    AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe,
                                                    Location locationId, int sequence)
        {
            System.Type extensionClass = getExtensionClass(elemName);
            if (extensionClass == null)
            {
                return base.makeElementNode(parent, elemName, elemType, isNilled, attlist, namespaces, pipe, locationId, sequence);
            }
            // Location values are copied out first, as the location object may be reused.
            string systemId = locationId.getSystemId();
            int lineNumber = locationId.getLineNumber();
            int columnNumber = locationId.getColumnNumber();
            StyleElement node = (StyleElement)Activator.CreateInstance(extensionClass);
            node.setNamespaceMap(namespaces);
            node.initialise(elemName, elemType, attlist, parent, sequence);
            node.setLocation(systemId, lineNumber, columnNumber);
            return node;
        }

        /// <summary>
        /// The class implementing an element as an extension instruction, or null if the element's
        /// namespace has no extension element factory or the factory does not know the name.
        /// </summary>
        private System.Type getExtensionClass(NodeName elemName)
        {
            if (!(config is ProfessionalConfiguration pc))
            {
                return null;
            }
            string uri = elemName.getURI();
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            ExtensionElementFactory factory = pc.getExtensionElementFactory(uri);
            return factory == null ? null : factory.getExtensionClass(elemName.getLocalPart());
        }
    }
}
