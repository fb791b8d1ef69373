using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Saxon.Eej.ee.trans
{
    // This class transforms the XML representation of an expression tree produced by ExpressionP
    // into a JSON representation in which the element names become property names. In effect it
    // converts 'X' (an element with attributes A(n)) into '{X:{A(1):...,A(n):...}}', except that
    // the element name X can occur multiple times as sibling elements, in which case they are
    // gathered into a JSON list. The code works usually (but not always) on the basis that information
    // that's available a lookahead is used for a decision whether something should go into a JSON list.

    // For example, the output from Saxon.Hp for the expression 1+2 might be:
    // <timingDetails language="Saxon-HE 9.9.0.4J-optimizer-tracing">
    //    <expression tag="plus" type="xs:integer*">
    //        <location uri="query-text" line="1"/>
    //        <value type="xs:integer*">1</value>
    //        <value type="xs:integer*">2</value>
    //    </expression>
    // </timingDetails>
    public class ExpressionPresenterToJson : ProxyReceiver
    {
        private readonly JSONEmitter @out;
        private bool pending = false;
        private int level = 0;

        public ExpressionPresenterToJson(JSONEmitter @out, PipelineConfiguration pipe) : base(new Sink(pipe))
        {
            this.@out = @out;
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            // The first child of an element opens a "C" array; pending means the current element
            // has no child yet.
            if (pending)
            {
                @out.writeKey("C");
                @out.startArray(false);
            }

            @out.startMap(false);
            @out.writeKey("N");
            // Each element becomes a map with its name under "N" and one key per attribute,
            // holding the attribute's local name and string value.
            @out.writeAtomicValue(new StringValue(elemName.getLocalPart()));
            foreach (AttributeInfo att in attributes)
            {
                @out.writeKey(att.getNodeName().getLocalPart());
                @out.writeAtomicValue(new StringValue(att.getValue()));
            }
            pending = true;
            level++;

        }

        public override void endElement()
        {
            // A non-pending state means a child array was opened and must be closed. An element
            // with no children leaves no array.
            if (!pending)
            {
                @out.endArray();
            }
            --level;
            // The map of the outermost element is not closed here; endDocument closes it.
            if (level > 0)
            {
                @out.endMap();
            }
            pending = false;
        }

        public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties)
        {
            // A processing instruction becomes a key/value pair in the map that is currently open.
            @out.writeKey(target);
            @out.writeAtomicValue(new StringValue(data.tidy()));
        }

        public override void endDocument()
        {
            @out.endMap();
        }

        public override void close()
        {
            @out.close();
        }
    }

}
