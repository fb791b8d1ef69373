/*
 * Wraps a parsed document tree and classifies it by its document element. An XSDSchema element
 * makes it a source schema document, and an element in the fixed schema-component-model namespace
 * makes it a compiled one.
 */
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc {

  /**
   * Handler for a document read during static schema analysis
   */

  public class SchemaDocument {

    private readonly TreeInfo document;

    public SchemaDocument(TreeInfo doc) {
      document = doc;
    }

    public TreeInfo getDocument() {
      return document;
    }

    public bool isSourceSchemaDocument() {
      return getXSDSchema() != null;
    }

    public bool isCompiledSchemaDocument() {
      // Only the first element child of the root is examined.
      NodeInfo docNode = (NodeInfo)document.getRootNode().iterateAxis(AxisInfo.CHILD, NodeKindTest.makeNodeKindTest(Type.ELEMENT))
        .next();
      return docNode.getURI().Equals("http://ns.weldelia.com/schema-component-model");
    }

    public XSDSchema getXSDSchema() {
      var use = ((NodeInfo)document.getRootNode().iterateAxis(AxisInfo.CHILD, NodeKindTest.makeNodeKindTest(Type.ELEMENT))
        .next());
      if (!(use is XSDSchema)) {
        return null;
      }
      return (XSDSchema)use;
    }

    /// <summary>
    /// Returns null when the document element is not an XSDSchema, as in a compiled schema
    /// document.
    /// </summary>
    public string getTargetNamespace()
    {
      var schema = getXSDSchema();
      if (schema != null) {
        return getXSDSchema().getTargetNamespace();
      } else {
        return null;
      }
    }
  }
}
