/*
 * Base class for item feeds that take only atomic items. Every node-building event a Receiver can
 * send, from document and element starts through attributes, namespaces, text, comments and
 * processing instructions, is overridden to throw, so a subclass only has to handle items.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.tree.iter;
using Saxon.Hej.s9api;

namespace Saxon.Eej.ee.stream.feed
{
	/// <summary>An item feed that accepts only atomic items: any attempt to pass it nodes is rejected
	/// 	</summary>
	public abstract class AtomicItemFeed : ItemFeed
	{
		/// <summary>
		/// Throws IllegalStateException naming the concrete subclass, so the message shows which
		/// feed received a node.
		/// </summary>
		private void notAllowed()
		{
			throw new IllegalStateException("Nodes cannot be passed to an instance of " + GetType().Name);
		}

		/// <summary>
		/// Both constructors only pass their arguments on to the base class; the second also
		/// supplies an expression.
		/// </summary>
		public AtomicItemFeed(ItemFeed result, XPathContext context) : base(result, context
			)
		{
		}

		public AtomicItemFeed(Expression exp, ItemFeed result, XPathContext context) : base
			(exp, result, context)
		{
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void startDocument(int properties)
		{
			// A document start is rejected before any of its content can arrive.
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void endDocument()
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void setUnparsedEntity(string name, string systemID, string publicID
			)
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void startElement(NodeName elemName, SchemaType typeCode, Location
			 location, int properties)
		{
			// Element starts are rejected in both overloads, including the attribute-map form
			// further down.
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void @namespace(string prefix, string namespaceUri, int properties
			)
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void attribute(NodeName attName, SimpleType typeCode, string value
			, Location location, int properties)
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void startContent()
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void endElement()
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void characters(UnicodeString chars, Location location, int properties
			)
		{
			// Text events are refused as well, even though text content is only a string.
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void processingInstruction(string name, UnicodeString data, Location
			 location, int properties)
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void comment(UnicodeString content, Location location, int properties
			)
		{
			notAllowed();
		}

		/// <exception cref="Saxon.Hej.trans.XPathException"/>
		public override void startElement(NodeName elemName, SchemaType type, AttributeMap
			 attributes, NamespaceMap namespaces, Location location, int properties)
		{
			// This overload carries attributes and namespaces along with the start tag, and it is
			// refused in the same way.
			notAllowed();
		}
	}
}
