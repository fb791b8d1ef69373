/*
 * Decides an instance-of test over a streamed sequence by looking only at its top-level items as
 * they arrive, and emits a single boolean. The adjunct is its own feed maker, so the inspection
 * watch built by the base adjunct gets an InstanceOfFeed for each watch. The feed counts top-level
 * items, tests each one against the required item type, and tracks nesting depth so that content
 * inside a document or element is ignored. A type mismatch, or a second item under a singular
 * cardinality, writes false at once and may end the job early. Otherwise close writes the result
 * and accounts for an empty input.
 */
using Saxon.Eej.ee.stream.watch;
using Item = Saxon.Hej.om.Item;
using NamespaceMap = Saxon.Hej.om.NamespaceMap;
using Cardinality = Saxon.Hej.value.Cardinality;
using BooleanValue = Saxon.Hej.value.BooleanValue;
using InstanceOfExpression = Saxon.Hej.expr.InstanceOfExpression;
using ItemFeed = Saxon.Eej.ee.stream.feed.ItemFeed;
using GroundedItemFeed = Saxon.Eej.ee.stream.feed.GroundedItemFeed;
using FeedMaker = Saxon.Eej.ee.stream.feed.FeedMaker;
using Expression = Saxon.Hej.expr.Expression;
using XPathContext = Saxon.Hej.expr.XPathContext;
using Location = Saxon.Hej.s9api.Location;
using AttributeMap = Saxon.Hej.om.AttributeMap;
using Orphan = Saxon.Hej.tree.util.Orphan;
using EmptyUnicodeString = Saxon.Hej.str.EmptyUnicodeString;
using ItemType = Saxon.Hej.type.ItemType;
using NodeName = Saxon.Hej.om.NodeName;
using SchemaType = Saxon.Hej.type.SchemaType;
using SimpleType = Saxon.Hej.type.SimpleType;
using Type = Saxon.Hej.type.Type;
using UnicodeString = Saxon.Hej.str.UnicodeString;
using WatchManager = Saxon.Eej.ee.stream.watch.WatchManager;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for the InstanceOf expression
	/// </summary>
	public class InstanceOfAdjunct : InspectionAdjunct, FeedMaker
	{
		/// <summary>
		/// Each call gives a feed with its own counters, read from the expression's required item
		/// type and cardinality.
		/// </summary>
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
        {
            return new InstanceOfFeed(watchManager, getExpression(), @out, context);
        }

        private class InstanceOfFeed : GroundedItemFeed
        {
            public readonly WatchManager watchManager;
            private ItemType itemType;
            /// <summary>
            /// Depth of start events not yet ended. Only events at depth 0 are items of the
            /// sequence under test.
            /// </summary>
            private int level;
            /// <summary>
            /// Number of top-level items seen so far, checked against the required cardinality.
            /// </summary>
            private int count;
            private int cardinality;
            /// <summary>
            /// Cleared at the first failure. Once it is false, no further items are tested and
            /// close writes nothing more, so exactly one boolean is emitted.
            /// </summary>
            private bool matchesSoFar;
            /// <summary>
            /// Set when the output was already closed on early exit, so close does not close it a
            /// second time.
            /// </summary>
            private bool closed;

            public InstanceOfFeed(WatchManager watchManager, Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
                this.watchManager = watchManager;
                itemType = ((InstanceOfExpression) exp).getRequiredItemType();
                cardinality = ((InstanceOfExpression) exp).getRequiredCardinality();
                matchesSoFar = true;
            }

            /// <summary>
            /// Open the watch.
            /// </summary>
            /// <param name="terminator">object capable of terminating the job, used for example in the case of
            ///                   instance of and item-type tests.</param>
            public override void open(Terminator terminator) {
                // Resets every counter and flag, so each opening starts a fresh test.
                base.open(terminator);
                count = 0;
                level = 0;
                matchesSoFar = true;
                closed = false;
            }

            public override void append(Item item) {
                if (level == 0 && matchesSoFar) {
                    // A type mismatch fails the test. The item is still counted below.
                    if (!itemType.matches(item, getContext().getConfiguration().getTypeHierarchy())) {
                        matchesSoFar = false;
                    }
                    count++;
                    // The cardinality check fires on the second item. With a cardinality that
                    // allows at most one item, such as exactly-one, item 1 passes and item 2
                    // fails.
                    if (count == 2 && !Cardinality.allowsMany(cardinality)) {
                        matchesSoFar = false;
                    }
                    // False is written as soon as it is known. When the watch manager allows it,
                    // the output is closed and the job is terminated, so the rest of the stream is
                    // not read.
                    if (!matchesSoFar) {
                        getNextOutputter().append(BooleanValue.FALSE);
                        if (watchManager.allowsEarlyExit()) {
                            closed = true;
                            getNextOutputter().close();
                            getTerminator().terminate();
                        }
                    }
                }
            }

            public override void close() {
                if (matchesSoFar) {
                    // An empty input matches only if the cardinality allows zero. With one-or-more
                    // and a count of 0 the result is false; with zero-or-more it is true.
                    if (count == 0 && !Cardinality.allowsZero(cardinality)) {
                        matchesSoFar = false;
                    }
                    getNextOutputter().append(BooleanValue.@get(matchesSoFar));
                }
                if (!closed) {
                    getNextOutputter().close();
                }
            }

            public override void startDocument(int properties) {
                // A top-level document start becomes one parentless document node to test.
                // Everything up to the matching end is nested content.
                if (level == 0) {
                    Orphan node = new Orphan(getConfiguration());
                    node.setNodeKind(Type.DOCUMENT);
                    append(node);
                }
                level++;
            }

            public override void endDocument() {
                level--;
            }

            public override void startElement(NodeName elemName, SchemaType type,
                                      Location location, int properties) {
                if (level == 0 && matchesSoFar) {
                    // The parentless element carries only the name and type annotation, which is
                    // all an item-type test can use before the content has been read.
                    Orphan node = new Orphan(getConfiguration());
                    node.setNodeKind(Type.ELEMENT);
                    node.setNodeName(elemName);
                    node.setTypeAnnotation(type);
                    // we don't know the string value
                    node.setStringValue(EmptyUnicodeString.getInstance());
                    append(node);
                }
                // Depth rises whether or not the element was tested, which keeps it in step with
                // endElement.
                level++;
            }

            public override void @namespace(string prefix, string namespaceUri, int properties) {
                // Only top-level events are items of the sequence. Namespaces, attributes, text,
                // comments and processing instructions at deeper levels belong to a node already
                // tested, so they are dropped.
                if (level == 0) {
                    base.@namespace(prefix, namespaceUri, properties);
                }
            }

            public override void attribute(NodeName attName, SimpleType typeCode, string value,
                                   Location location, int properties) {
                if (level == 0) {
                    base.attribute(attName, typeCode, value, location, properties);
                }
            }

            public override void endElement() {
                level--;
            }

            public override void characters(UnicodeString chars, Location location, int properties) {
                if (level == 0) {
                    base.characters(chars, location, properties);
                }
            }

            public override void processingInstruction(string name, UnicodeString data, Location location, int properties) {
                if (level == 0) {
                    base.processingInstruction(name, data, location, properties);
                }
            }

            public override void comment(UnicodeString content, Location location, int properties) {
                if (level == 0) {
                    base.comment(content, location, properties);
                }
            }

            /// <summary>
            /// Attributes and namespaces are dropped because the test needs only the name and type,
            /// so this overload defers to the shorter one.
            /// </summary>
            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
                startElement(elemName, type, location, properties);
            }
        }
    }

}
