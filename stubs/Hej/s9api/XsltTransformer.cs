// Plain stand-in for the core engine's s9api XsltTransformer: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// Holds the settings for one run of a compiled stylesheet (source, initial mode or template,
    /// parameters, destination). Running the stylesheet needs the full engine.
    /// </summary>
    public class XsltTransformer : Destination
    {
        private readonly Processor processor;
        /// <summary>The controller for the run.</summary>
        public readonly XsltController controller;
        private Source source;
        private XdmNode initialContextNode;
        private QName initialMode;
        private QName initialTemplate;
        private Destination destination;
        private readonly Dictionary<QName, XdmValue> parameters = new Dictionary<QName, XdmValue>();
        private readonly List<Action> closeActions = new List<Action>();

        public XsltTransformer(Processor processor, XsltController controller)
        {
            this.processor = processor;
            this.controller = controller;
        }

        public XsltController getUnderlyingController() { return controller; }
        public void setSource(Source source) { this.source = source; }
        public void setInitialContextNode(XdmNode node) { initialContextNode = node; }
        public XdmNode getInitialContextNode() { return initialContextNode; }
        public void setInitialMode(QName modeName) { initialMode = modeName; }
        public QName getInitialMode() { return initialMode; }
        public void setInitialTemplate(QName templateName) { initialTemplate = templateName; }
        public void setDestination(Destination destination) { this.destination = destination; }
        public void setBaseOutputURI(string uri) { controller.setBaseOutputURI(uri); }
        public string getBaseOutputURI() { return controller.getBaseOutputURI(); }

        public void setParameter(QName name, XdmValue value)
        {
            parameters[name] = value;
        }

        public void setSchemaValidationMode(ValidationMode mode)
        {
            controller.setSchemaValidationMode((int)mode);
        }

        public void setTraceFunctionDestination(Logger stream)
        {
            controller.setTraceFunctionDestination(stream);
        }

        /// <summary>Registers an action to run when the transformer is closed.</summary>
        public void onClose(Action action)
        {
            closeActions.Add(action);
        }

        public void transform()
        {
            // This stub always throws NotSupportedException here, whereas Saxon's XsltTransformer
            // runs the stylesheet with the source, initial mode or template and parameters set
            // above, and sends the result to the destination.
            throw new NotSupportedException("Running a stylesheet: needs the full engine, which this stand-in does not contain");
        }

        public Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            // This also throws here, whereas Saxon's version returns a Receiver whose events
            // become the source document of the transformation.
            throw new NotSupportedException("Running a stylesheet on pushed input: needs the full engine, which this stand-in does not contain");
        }

        public void close()
        {
            foreach (Action a in closeActions)
            {
                a();
            }
            closeActions.Clear();
            destination?.close();
        }
    }
}
