using System;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;
using static Saxon.Hej.@event.Event;

namespace Saxon.Eej.ee.stream
{
	/// <summary>
	/// This class is to detect whether an element is a zero-length element, used
	/// in the "match" streaming alogorithm.
	/// </summary>
	public class ContentDetector : ProxyReceiver
	{

		/// <summary>
		/// A start tag held back until the next event shows whether the element has content; null
		/// when nothing is held.
		/// </summary>
		private StartElement pendingEvent;

		/// <summary>
		/// Create a ContentDetector
		/// </summary>
		/// <param name="nextReceiver">the next receiver in the pipeline</param>
		public ContentDetector(WatchManager nextReceiver)
			: base(nextReceiver)
		{
		}

		/// <summary>
		/// Handle a start element event
		/// </summary>
		/// <param name="elemName">the element name</param>
		/// <param name="type">the element type annotation</param>
		/// <param name="attributes">the element attributes</param>
		/// <param name="namespaces">the in-scope namespaces</param>
		/// <param name="location">the location of the element in the source</param>
		/// <param name="properties">bit-fields of properties describing the node</param>

		public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
		{
			// A new child start tag proves the held parent is non-empty, so the parent is written
			// before the child is buffered.
			flush(true);
			pendingEvent = new StartElement(
					elemName, type, attributes, namespaces,
					location, properties);
		}

		/// <summary>
		/// Handle end of element. Because of buffering, it's quite possible that the pending event will still not
		/// have been written out.
		/// </summary>

		public override void endElement()
		{
			// End tag straight after a held start tag means the element is empty, so it is written
			// without the non-empty flag and its end follows at once.
			flush(false);
			nextReceiver.endElement();
		}

		/// <summary>
		/// Handle a text node.
		/// </summary>
		/// <param name="chars">the character content of the node.</param>
		/// <param name="locationId">the location of the node for diagnostics</param>
		/// <param name="properties">Bit significant field used to supply properties of the text node
		/// that might be useful to the Receiver. In particular, the DISABLE_ESCAPING property is
		/// available to suppress escaping of special characters.</param>
		public override void characters(UnicodeString chars, Location locationId, int properties)
		{
			// Text, comments and processing instructions each prove that the held element has
			// content, so it is flushed as non-empty first.
			flush(true);
			nextReceiver.characters(chars, locationId, properties);
		}

		/// <summary>
		/// Handle a processing instruction.
		/// </summary>
		/// <param name="target">The PI name. This must be a legal name (it will not be checked).</param>
		/// <param name="data">the data portion of the processing instruction</param>
		/// <param name="locationId">the provenance of the instruction in the stylesheet</param>
		/// <param name="properties"> Additional information about the PI.</param>
		public override void processingInstruction(String target, UnicodeString data, Location locationId, int properties)
		{
			flush(true);
			nextReceiver.processingInstruction(target, data, locationId, properties);
		}

		/// <summary>
		/// Handle a comment.
		/// </summary>
		/// <param name="chars">The content of the comment.</param>
		/// <param name="locationId">the location of the node for diagnostics</param>
		/// <param name="properties">Additional information about the comment.</param>
		public override void comment(UnicodeString chars, Location locationId, int properties)
		{
			flush(true);
			nextReceiver.comment(chars, locationId, properties);
		}

		/// <summary>
		/// Write out a pending start tag (because its content turns out to be non-empty)
		/// </summary>
		/// <param name="nonEmpty">true if the end tag is later matched by output of an actual non-empty element
		/// node (as opposed to a zero-length element node).</param>
		private void flush(bool nonEmpty)
		{
			if (pendingEvent != null)
			{
				int props = pendingEvent.getProperties();
				if (nonEmpty)
				{
					// Marks the replayed start tag as having content, so receivers further on can
					// tell it apart from a zero-length element.
					props |= 0x40000;
				}
				pendingEvent.replay(nextReceiver, props);
				// Cleared after replay so an event is never written twice.
				pendingEvent = null;
			}
		}

	}
}
