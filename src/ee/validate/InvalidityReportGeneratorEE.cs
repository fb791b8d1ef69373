/*
 * Builds an XML validation report from schema-validity failures, writing it as a push document to
 * a Destination or Receiver given at construction or through a setter. The report root is created
 * by startReporting. Each reportInvalidity call then appends an error element, with a
 * contributing-node child for each offending node of a ValidationFailure. endReporting appends a
 * meta-data element with counts, schema name and run time, and closes the document. After that it
 * returns either the tree built by a Builder receiver or the base class result. Once closed, later
 * calls to the reporting methods do nothing.
 */
using Saxon.Api;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.esc;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.s9api.push;
using Saxon.Hej.s9api.streams;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using System;
using Type = Saxon.Hej.type.Type;
using Version = Saxon.Hej.Version;

namespace Saxon.Eej.ee.validate
{
    public class InvalidityReportGeneratorEE : InvalidityReportGenerator
    {

        private Destination destination;
        /// <summary>
        /// This is readonly and initialised to 0, so getWarningCount and the warnings attribute in
        /// the meta-data both report 0.
        /// </summary>
        private readonly int warningCount = 0;
        private int errorCount = 0;
        private string systemId;
        private string schemaName;
        private string xsdversion = "1.0";

        /// <summary>
        /// This is set only when the supplied receiver is itself a Builder, and endReporting then
        /// returns that builder's current root as the result.
        /// </summary>
        private Builder builder;
        /// <summary>
        /// This becomes true at the end of endReporting, after which reportInvalidity,
        /// startReporting and endReporting return immediately.
        /// </summary>
        private bool closed = false;

        private Document doc;
        private Element report;
        /// <summary>
        /// This guards the root element so that it is written once, even if startReporting is
        /// called again for another system ID.
        /// </summary>
        internal bool started = false;

        public InvalidityReportGeneratorEE(Configuration config) : base(config)
        {
        }

        public InvalidityReportGeneratorEE(Configuration config, Destination destination) : base(config)
        {
            this.destination = destination;
            // The receiver uses a fresh pipeline configuration and the configuration's default
            // serialization properties, and the push document is opened on it straight away.
            Receiver receiver = destination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
            doc = new PushToReceiver(receiver).document(true);
        }

        public InvalidityReportGeneratorEE(Configuration config, Receiver receiver) : base(config)
        {
            // The Builder is kept before wrapping, because after wrapping only the
            // NamespaceReducer is visible to the push document.
            if (receiver is Builder)
            {
                builder = (Builder)receiver;
            }
            // All report events pass through this NamespaceReducer before they reach the supplied
            // receiver.
            Receiver reducer = new NamespaceReducer(receiver);
            try
            {
                doc = new PushToReceiver(reducer).document(true);
            }
            catch (SaxonApiException e)
            {
                throw XPathException.makeXPathException(e);
            }
        }

        public void setReceiver(Receiver receiver)
        {
            if (receiver is Builder)
            {
                builder = (Builder)receiver;
            }
            Receiver reducer = new NamespaceReducer(receiver);
            try
            {
                doc = new PushToReceiver(reducer).document(true);
            }
            catch (SaxonApiException e)
            {
                throw new UncheckedXPathException(XPathException.makeXPathException(e));
            }
        }

        public void setDestination(Destination destination)
        {
            this.destination = destination;
            Receiver receiver = destination.getReceiver(
                getConfiguration().makePipelineConfiguration(),
                getConfiguration().obtainDefaultSerializationProperties());
            doc = new PushToReceiver(receiver).document(true);
        }

        public override void setSystemId(string id)
        {
            systemId = id;
        }

        public override void setSchemaName(string name)
        {
            schemaName = name;
        }

        public string getSchemaName()
        {
            return schemaName;
        }

        public override int getErrorCount()
        {
            return errorCount;
        }

        public override int getWarningCount()
        {
            return warningCount;
        }

        public override void setXsdVersion(string version)
        {
            xsdversion = version;
        }

        public override void reportInvalidity(Invalidity failure)
        {
            if (closed)
            {
                return;
            }
            // The count goes up before any output is written, so a failure that then throws while
            // being written is still counted in the meta-data.
            errorCount++;
            try
            {
                // The error element is added as a child of the root made by startReporting, so the
                // root must already be open.
                Element el = report.element("error")
                        .attribute("line", ifPositive(failure.getLineNumber()))
                        .attribute("column", ifPositive(failure.getColumnNumber()))
                        .attribute("path", failure.getPath() == null ? null : failure.getPath().ToString())
                        .attribute("system-id",
                                           failure.getSystemId() != null && !failure.getSystemId().Equals(systemId)
                                                   ? failure.getSystemId()
                                                   : null)
                        .attribute("xsd-part", ifPositive(failure.getSchemaPart()))
                        .attribute("constraint", failure.getConstraintReference())
                        .attribute("context-path",
                                           failure.getContextPath() == null ? null : failure.getContextPath().ToString())

                        .text(failure.getMessage());

                if (failure is ValidationFailure)
                {
                    // Each offending node becomes a closed contributing-node child of the error,
                    // before the error element itself is closed.
                    foreach (NodeInfo node in ((ValidationFailure)failure).getOffendingNodes())
                    {
                        el.element("contributing-node")
                                .attribute("type", Type.displayTypeName(node))
                                .attribute("content",
                                                   node.getNodeKind() == Type.TEXT && node.getUnicodeStringValue().estimatedLength() < 200
                                                           ? node.getStringValue()
                                                           : null)
                                .attribute("line", ifPositive(node.getLineNumber()))
                                .attribute("column", ifPositive(node.getColumnNumber()))
                                .attribute("path", Navigator.getPath(node))
                                .attribute("system-id",
                                                   node.getSystemId() != null && !node.getSystemId().Equals(systemId)
                                                           ? node.getSystemId()
                                                           : null)
                                .close();
                    }
                }

                el.close();
            }
            catch (SaxonApiException err)
            {
                throw new XPathException(err);
            }
        }

        /// <summary>
        /// Zero counts as present here, so 0 gives "0" and -1 gives null, which is how line, column
        /// and xsd-part values that are not known get passed as null.
        /// </summary>
        private string ifPositive(int value)
        {
            if (value >= 0)
            {
                return value.ToString() + "";
            }
            else
            {
                return null;
            }
        }

        /**
 * Ask whether a destination is defined
 *
 * @return the destination if one was allocated
 */
        public
        Destination getDestination()
        {
            return destination;
        }

        public override void startReporting(string systemId)
        {
            if (closed)
            {
                return;
            }
            this.systemId = systemId;
            if (systemId != null)
            {
                try
                {
                    // A system ID that parses as a URI is stored in Uri.ToString form. If parsing
                    // fails, the string is kept exactly as supplied.
                    this.systemId = new Uri(systemId, UriKind.RelativeOrAbsolute).ToString();
                }
                catch (UriFormatException)
                {
                    // keep the system ID as supplied
                }
            }
            if (!started)
            {
                try
                {
                    started = true;
                    // The default namespace is set before the first element, so validation-report
                    // and all of its descendants are in REPORT_NS.
                    doc.setDefaultNamespace(REPORT_NS);
                    report = doc.element("validation-report");
                    if (this.systemId != null)
                    {
                        report.attribute("system-id", this.systemId);
                    }
                }
                catch (SaxonApiException e)
                {
                    throw new XPathException(e);
                }
            }
        }

        public override Sequence endReporting()
        {
            if (closed)
            {
                return null;
            }
            // The meta-data is written before the started check, and it ends up as the last child
            // of the root, after every error element.
            createMetaData();
            try
            {
                if (!started)
                {
                    throw new IllegalStateException("Reporting not started");
                }
                // The root element is closed before the document. Setting closed afterwards means
                // a SaxonApiException thrown while closing leaves the generator still open.
                report.close();
                doc.close();
                closed = true;
            }
            catch (SaxonApiException e)
            {
                throw new XPathException(e);
            }
            // With a Builder receiver the caller gets the built report tree. Otherwise the base
            // class decides the result.
            if (builder != null)
            {
                return builder.getCurrentRoot();
            }
            else
            {
                return base.endReporting();
            }
        }

        public override void createMetaData()
        {
            try
            {
                Container meta = report.element("meta-data");
                meta.element("validator")
                        .attribute("name", Version.getProductName() + "-" + getConfiguration().getEditionCode())
                        .attribute("version", Version.getProductVersion());
                meta.element("results")
                        .attribute("errors", errorCount + "")
                        .attribute("warnings", warningCount + "");
                meta.element("schema")
                        .attribute("file", schemaName)
                        .attribute("xsd-version", xsdversion);
                // The time written is the current date-time at the moment the report is finished,
                // not when it was started.
                meta.element("run")
                        .attribute("at", DateTimeValue.getCurrentDateTime(null).getStringValue());
                meta.close();
            }
            catch (SaxonApiException e)
            {
                throw new XPathException(e);
            }
        }
    }
}
