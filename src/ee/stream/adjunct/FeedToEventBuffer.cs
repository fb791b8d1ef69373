/*
 * Records each outputter event it receives as an OutputterEvent in a list instead of passing it
 * on, and later sends the whole list, in arrival order, to whatever Outputter is handed to replay.
 * This covers document and element boundaries, attributes, namespaces, text, comments, processing
 * instructions and appended items. Nothing reaches the next destination during recording. A
 * failure marked on this feed is also marked on the agglomerator, and a failed feed replays
 * nothing.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.adjunct;

/**
 * Outputter used when feeding a Reusable sequence: supports all the l event-based
 * calls
 */

public class FeedToEventBuffer: ItemFeed {
    /// <summary>
    /// Used here only to pass on a failure mark in setHasFailed.
    /// </summary>
    private readonly ItemFeed agglomerator;

    /*@Nullable*/
    private IList<OutputterEvent> buffer = new List<OutputterEvent>();

    /**
     * Create a FeedToEventBuffer
     *
     * @param next         the next output destination, responsible for doing the actual work
     * @param agglomerator Knows how to take the stuff we've got and append it to the queue.
     * @param context      XPath context
     */
    public FeedToEventBuffer(Outputter next, ItemFeed agglomerator, XPathContext context) : base(next, context, true) {
        this.agglomerator = agglomerator;
    }

    /// <summary>
    /// Events recorded before this call stay in the old list and later events go into the new one,
    /// so a caller can supply a list it keeps and reads itself.
    /// </summary>
    public void setBuffer(IList<OutputterEvent> buffer) {
        this.buffer = buffer;
    }

    public override void startDocument(int properties) {
        buffer.Add(new OutputterEvent.StartDocument(properties));
    }

    public override void endDocument() {
        buffer.Add(new OutputterEvent.EndDocument());
    }

    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
        buffer.Add(new OutputterEvent.StartElement(elemName, typeCode, location, properties));
    }

    public override void startElement(
        NodeName elemName,
        SchemaType type,
        AttributeMap attributes,
        NamespaceMap namespaces,
        Location location,
        int properties) {
        // The one-call form of startElement is stored as a StartElement event, then one Attribute
        // event per attribute and one Namespace event per binding, then StartContent. Replay
        // therefore always uses the step-by-step calls, and each namespace event carries the
        // element's properties.
        buffer.Add(new OutputterEvent.StartElement(elemName, type, location, properties));
        foreach (AttributeInfo att in attributes) {
            buffer.Add(new OutputterEvent.Attribute(att.getNodeName(), att.getType(), att.getValue(), att.getLocation(), att.getProperties()));
        }
        foreach (NamespaceBinding ns in namespaces) {
            buffer.Add(new OutputterEvent.Namespace(ns.getPrefix(), ns.getURI(), properties));
        }
        buffer.Add(new OutputterEvent.StartContent());
    }

    public override void attribute(NodeName name, SimpleType type, String value,
                                   Location location, int properties) {
        buffer.Add(new OutputterEvent.Attribute(name, type, value.ToString(), location, properties));
    }

    public override void @namespace(String prefix, String uri, int properties) {
        buffer.Add(new OutputterEvent.Namespace(prefix, uri, properties));
    }

    public override void startContent() {
        buffer.Add(new OutputterEvent.StartContent());
    }

    public override void endElement() {
        buffer.Add(new OutputterEvent.EndElement());
    }

    public override void characters(UnicodeString chars, Location location, int properties) {
        buffer.Add(new OutputterEvent.Text(chars, location, properties));
    }

    public override void processingInstruction(
        String name,
        UnicodeString data,
        Location location,
        int properties) {
        buffer.Add(new OutputterEvent.ProcessingInstruction(name, data, location, properties));
    }

    public override void comment(UnicodeString content, Location location, int properties) {
        buffer.Add(new OutputterEvent.Comment(content, location, properties));
    }

    public override void append(Item item) {
        // Appended items are stored with no location and zero properties.
        buffer.Add(new OutputterEvent.Append(item, Loc.NONE, 0));
    }

    /// <summary>
    /// Nothing is forwarded on close, so the buffer keeps its events for a later replay.
    /// </summary>
    public override void close() {
        // no-op
    }

    public void replay(Outputter output) {
        // The buffer is not cleared, so replaying twice sends every event twice.
        if (!hasFailed()) {
            foreach (OutputterEvent event1 in buffer) {
                event1.replay(output);
            }
        }
    }

    public override void setHasFailed() {
        base.setHasFailed();
        agglomerator.setHasFailed();
    }
}
