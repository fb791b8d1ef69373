/*
 * Turns a stream of push events into items that are passed to append. A document or element start
 * with no tree under way begins a TinyBuilder tree, and a depth counter tracks the nesting. When
 * the matching end brings the counter back to zero, the finished root node is appended and the
 * builder is dropped. Attributes, namespaces, text, comments and processing instructions that
 * arrive with no tree under way become standalone Orphan nodes and are appended at once; inside a
 * tree they go to the builder.
 */
using System;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;

           ///////////////////////////////////////////////////////////////////////
                   // GroundedItemFeed: base class for feeds that create nodes          //
                  ///////////////////////////////////////////////////////////////////////
namespace Saxon.Eej.ee.stream.feed;

public abstract class GroundedItemFeed : ItemFeed {

    /// <summary>
    /// Nesting depth within the tree being built; it returns to 0 exactly when the outermost
    /// document or element closes.
    /// </summary>
    private int level = 0; // relative to the base node within the construction of a subtree
    private Builder builder;
    /// <summary>
    /// Non-null only while a tree is being built. It is created and cleared together with builder,
    /// so either one tells whether a tree is under way.
    /// </summary>
    private Outputter buildingOutputter;

    public GroundedItemFeed(ItemFeed result, XPathContext context) : base(result, context) {
    }

    public GroundedItemFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
    }

    /// <summary>
    /// The outputter is opened here so that the triggering event can be passed to it straight away.
    /// </summary>
    private void makeBuilder() {
        builder = new TinyBuilder(getPipelineConfiguration());
        buildingOutputter = new ComplexContentOutputter(builder);
        buildingOutputter.open();
    }

    /// <summary>
    /// A document start with no tree under way begins a new tree at depth 1; a nested one only
    /// deepens the current tree.
    /// </summary>
    public override void startDocument(int properties)  {
        if (buildingOutputter == null) {
            level = 1;
            makeBuilder();
        } else {
            level++;
        }
        // The builder is always given properties 0, whatever value was supplied.
        buildingOutputter.startDocument(0);
    }

    public override void endDocument()  {
        level--;
        buildingOutputter.endDocument();
        // Back at depth 0, the outermost document is complete: its root goes to append, and the
        // builder state is cleared so the next start begins a fresh tree.
        if (level == 0) {
            buildingOutputter.close();
            NodeInfo node = builder.getCurrentRoot();
            append(node);
            builder = null;
            buildingOutputter = null;
        }
    }

    public override void setUnparsedEntity(String name, String systemID, String publicID) {
        if (buildingOutputter != null) {
            buildingOutputter.setUnparsedEntity(name, systemID, publicID);
        }
    }

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Saxon.Hej.s9api.Location location, int properties)  {
        // An element with no tree under way becomes the root of a new tree. Example: the events a,
        // b, /b, /a take level through 1, 2, 1, 0 and append one tree.
        if (builder == null) {
            level = 0;
            makeBuilder();
        }
        level++;
        buildingOutputter.startElement(elemName, type, attributes, namespaces, location, properties);
    }

    public override void startElement(NodeName elemName, SchemaType typeCode, Saxon.Hej.s9api.Location location, int properties)  {
        if (builder == null) {
            level = 0;
            makeBuilder();
        }
        level++;
        buildingOutputter.startElement(elemName, typeCode, location, properties);
    }

    public override void @namespace(string prefix, string namespaceUri, int properties)  {
        if (buildingOutputter == null) {
            // With no tree under way, the namespace becomes a parentless node whose name is the
            // prefix and whose value is the URI.
            Orphan node = new Orphan(getConfiguration());
            node.setNodeKind(Saxon.Hej.type.Type.NAMESPACE);
            node.setNodeName(new NoNamespaceName(prefix));
            node.setStringValue(StringView.tidy(namespaceUri));
            append(node);
            return;
        }
        buildingOutputter.@namespace(prefix, namespaceUri, properties);
    }

    public override void attribute(NodeName attName, SimpleType typeCode, string value, Saxon.Hej.s9api.Location location, int properties)  {
        if (buildingOutputter == null) {
            Orphan node = new Orphan(getConfiguration());
            node.setNodeKind(Saxon.Hej.type.Type.ATTRIBUTE);
            node.setTypeAnnotation(typeCode);
            node.setNodeName(attName);
            node.setStringValue(StringView.tidy(value));
            append(node);
            return;
        }
        buildingOutputter.attribute(attName, typeCode, value, location, properties);
    }

    public override void startContent()  {
        // With no tree under way there is no open start tag, so the event is dropped.
        if (buildingOutputter != null) {
            buildingOutputter.startContent();
        }
    }

    public override void endElement()  {
        // level is decremented even when no tree is under way; a node is emitted only when a tree
        // is open and level returns to 0.
        level--;
        if (buildingOutputter != null) {
            buildingOutputter.endElement();
            if (level == 0) {
                buildingOutputter.close();
                NodeInfo node = builder.getCurrentRoot();
                append(node);
                builder = null;
                buildingOutputter = null;
            }
        }
    }

    public override void characters(UnicodeString chars, Saxon.Hej.s9api.Location location, int properties)  {
        if (buildingOutputter == null) {
            // Text outside any tree is emitted at once as a standalone text node.
            Orphan node = new Orphan(getConfiguration());
            node.setNodeKind(Saxon.Hej.type.Type.TEXT);
            node.setStringValue(chars.tidy());
            append(node);
            return;
        }
        buildingOutputter.characters(chars, location, properties);
    }

    public override void processingInstruction(string name, UnicodeString data, Saxon.Hej.s9api.Location location, int properties)  {
        if (buildingOutputter == null) {
            Orphan node = new Orphan(getConfiguration());
            node.setNodeKind(Saxon.Hej.type.Type.PROCESSING_INSTRUCTION);
            node.setNodeName(new NoNamespaceName(name));
            node.setStringValue(data.tidy());
            append(node);
            return;
        }
        buildingOutputter.processingInstruction(name, data, location, properties);
    }

    public override void comment(UnicodeString content, Saxon.Hej.s9api.Location location, int properties)  {
        if (buildingOutputter == null) {
            Orphan node = new Orphan(getConfiguration());
            node.setNodeKind(Saxon.Hej.type.Type.COMMENT);
                node.setStringValue(content.tidy());
            append(node);
            return;
        }
        buildingOutputter.comment(content, location, properties);
    }
}
