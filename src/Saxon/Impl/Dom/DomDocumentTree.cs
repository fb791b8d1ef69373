using System;
using System.Xml;
using Saxon.Ejavax.xml.transform.dom;
using Saxon.Hej.om;
using Configuration = Saxon.Hej.Configuration;

namespace Saxon.Impl.Dom
{

    /// <summary>
    /// A DocumentInfo implementation that speaks the DOM API.
    /// </summary>
    public class DomDocumentTree : GenericTreeInfo {

        /**
         * Wrap a DOM Document node to create a Saxon DocumentInfo
         *
         * @param doc the DOM Document node which is to be wrapped
         * @param baseURI the base URI of the document
         * @param config  the Saxon configuration
         */

        public DomDocumentTree(XmlDocument doc, String baseURI, Configuration config) : base(config) {
            setRootNode(wrap(doc));
            setSystemId(baseURI);
        }

        public DomNodeWrapper wrap(XmlNode node) {
            return DomNodeWrapper.makeWrapper(node, this);
        }

        /**
         * Get a NodeInfo corresponding to a given XML ID.
         *
         * @param id       the unique ID of the required node
         * @param getParent true if the "node" of interest is actually a parent of the required node.
         *                  This arises when DTD entities are exposed as Attr nodes on the tree.
         * @return the NodeInfo for the given id if there is one, or null otherwise.
         */

        public override NodeInfo selectID(string id, bool getParent) {
            // IDs are looked up only when the root wraps an XmlDocument. GetElementById finds only
            // attributes that a DTD declares as type ID.
            if (((DomNodeWrapper)getRootNode()).getUnderlyingNode() is XmlDocument document) {
                XmlNode node = document.GetElementById(id);
                if (node != null) {
                    return wrap(node);
                }
                return null;
            }

            return null;
        }
    }
}
