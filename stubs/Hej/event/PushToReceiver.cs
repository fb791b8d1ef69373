// Plain stand-in for the core engine's PushToReceiver: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Hej.esc;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Lets a document be written by calls (document, element, attribute, text, close) that are
    /// turned into events for a receiver.
    /// </summary>
    public class PushToReceiver
    {
        private readonly ComplexContentOutputter @out;
        private readonly Stack<Node> open = new Stack<Node>();
        private string defaultNamespace = "";

        public PushToReceiver(Receiver receiver)
        {
            @out = new ComplexContentOutputter(receiver);
        }

        /// <summary>Starts the document.</summary>
        public Document document(bool wellFormed)
        {
            // The wellFormed argument is ignored in this stub, while in Saxon's push interface
            // true means the finished document must have exactly one element child and no
            // top-level text, and an error is raised otherwise.
            @out.open();
            @out.startDocument(ReceiverOption.NONE);
            DocumentNode d = new DocumentNode(this);
            open.Push(d);
            return d;
        }

        private void closeChildrenOf(Node parent)
        {
            while (open.Count > 0 && !ReferenceEquals(open.Peek(), parent))
            {
                open.Pop().finish();
            }
        }

        private abstract class Node : Container
        {
            protected readonly PushToReceiver owner;
            protected bool closed = false;

            protected Node(PushToReceiver owner) { this.owner = owner; }

            public void setDefaultNamespace(string uri) { owner.defaultNamespace = uri ?? ""; }

            public Element element(string name)
            {
                check();
                owner.closeChildrenOf(this);
                NodeName nodeName = new FingerprintedQName("", owner.defaultNamespace, name);
                owner.@out.startElement(nodeName, Untyped.getInstance(), Loc.NONE, ReceiverOption.NONE);
                if (owner.defaultNamespace.Length != 0)
                {
                    owner.@out.@namespace("", owner.defaultNamespace, ReceiverOption.NONE);
                }
                ElementNode e = new ElementNode(owner);
                owner.open.Push(e);
                return e;
            }

            protected void writeText(string value)
            {
                check();
                owner.closeChildrenOf(this);
                if (!string.IsNullOrEmpty(value))
                {
                    owner.@out.characters(StringView.of(value), Loc.NONE, ReceiverOption.NONE);
                }
            }

            public void close()
            {
                if (!closed)
                {
                    owner.closeChildrenOf(this);
                    if (owner.open.Count > 0 && ReferenceEquals(owner.open.Peek(), this))
                    {
                        owner.open.Pop();
                    }
                    finish();
                }
            }

            private void check()
            {
                if (closed)
                {
                    throw new InvalidOperationException("This node has already been closed");
                }
            }

            internal abstract void finish();
        }

        private sealed class DocumentNode : Node, Document
        {
            public DocumentNode(PushToReceiver owner) : base(owner) { }

            internal override void finish()
            {
                closed = true;
                owner.@out.endDocument();
                owner.@out.close();
            }
        }

        private sealed class ElementNode : Node, Element
        {
            private bool contentStarted = false;

            public ElementNode(PushToReceiver owner) : base(owner) { }

            public Element attribute(string name, string value)
            {
                if (contentStarted)
                {
                    throw new InvalidOperationException("Attributes must be added before any content");
                }
                if (value != null)
                {
                    owner.@out.attribute(new NoNamespaceName(name), BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, ReceiverOption.NONE);
                }
                return this;
            }

            Element Element.text(string value)
            {
                contentStarted = true;
                writeText(value);
                return this;
            }

            internal override void finish()
            {
                closed = true;
                owner.@out.endElement();
            }
        }
    }
}
