/*
 * Implements the s9api schema validator: the setters store options in fields, and each validation
 * builds a new validating pipeline from those fields. validate sends one source through the
 * receiver that getReceiver builds, with startReporting and endReporting on the invalidity handler
 * around the parse. validateMultiple hands all sources to Validation.ValidateMultiple, which
 * collects per-document reports in a ReportList. It then writes those reports as one combined
 * document to the report generator's destination, and rethrows any failure afterwards. Supplied
 * parameters are held as materialized values and converted against the configuration's declared
 * schema parameters each time a pipeline is built.
 */
using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Ejava.util;
using Saxon.Eej.ee.validate;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Impl.Parallel;
using ItemType = Saxon.Hej.type.ItemType;
using Location = Saxon.Hej.s9api.Location;
using Loc = Saxon.Hej.expr.parser.Loc;
using SchemaValidator = Saxon.Hej.s9api.SchemaValidator;
using Processor = Saxon.Hej.s9api.Processor;
using Destination = Saxon.Hej.s9api.Destination;
using Validation = Saxon.Impl.Parallel.Validation;

namespace Saxon.Eej.ee.s9api
{
    internal class SchemaValidatorImpl : SchemaValidator
    {
        private readonly Processor processor;
        private bool lax = false;
        private InvalidityHandler invalidityHandler;
        private Destination destination;
        private QName documentElementName;
        private SchemaType documentElementType;
        private bool expandAttributeDefaults = true;
        private readonly GlobalParameterSet suppliedParams = new GlobalParameterSet();
        private bool useXsiSchemaLocation;
        private bool keepStatistics = false;
        /// <summary>
        /// Defaults to the processor count; validateMultiple lowers it to 1 when multithreading is
        /// disallowed or when it is below 1.
        /// </summary>
        private int threadCount = Runtime.getRuntime().availableProcessors();
        
        public SchemaValidatorImpl(Processor processor)
        {
            this.processor = processor;
            useXsiSchemaLocation = processor.getConfigurationProperty<bool>(Feature<bool>.USE_XSI_SCHEMA_LOCATION);
            // Reports invalidity through the configuration's error reporter until
            // setValidityReporting or setInvalidityHandler replaces this handler.
            invalidityHandler = new InvalidityHandlerWrappingErrorReporter(processor.getUnderlyingConfiguration().makeErrorReporter());
        }
        
        public override void setLax(bool lax)
        {
            this.lax = lax;
        }

        public override bool isLax()
        {
            return lax;
        }

        public override void setValidityReporting(Destination destination)
        {
            // The configuration's validity reporter is given the report destination;
            // validateMultiple later reads that destination back from the handler to write the
            // combined report.
            invalidityHandler = processor.getUnderlyingConfiguration().createValidityReporter();
            ((InvalidityReportGeneratorEE)invalidityHandler).setDestination(destination);
        }

        public override InvalidityHandler getInvalidityHandler()
        {
            return invalidityHandler;
        }

        public override void setInvalidityHandler(InvalidityHandler handler)
        {
            invalidityHandler = handler;
        }

        public override void setCollectStatistics(bool collect)
        {
            // not currently supported
        }

        public override bool isCollectStatistics()
        {
            return keepStatistics;
        }

        public override void reportValidationStatistics(Destination destination)
        {
            // not currently supported
        }

        public override void setUseXsiSchemaLocation(bool recognize)
        {
            useXsiSchemaLocation = recognize;
        }

        public override bool isUseXsiSchemaLocation()
        {
            return useXsiSchemaLocation;
        }

        public override void setDestination(Destination destination)
        {
            this.destination = destination;
        }

        public override Destination getDestination()
        {
            return destination;
        }

        public override void setDocumentElementName(QName name)
        {
            documentElementName = name;
        }

        public override QName getDocumentElementName()
        {
            return documentElementName;
        }
        
        public override void setDocumentElementTypeName(QName name)
        {
            var config = processor.getUnderlyingConfiguration();
            // If the name is unknown, the field is left null, which clears any earlier type, and
            // SaxonApiException is thrown.
            documentElementType = config.getSchemaType(name.GetStructuredQName());
            if (documentElementType != null)
            {
                return;
            }
            throw new SaxonApiException("Unknown type " + name.ClarkName);
        }

        public override QName getDocumentElementTypeName()
        {
            if (documentElementType == null)
            {
                return null;
            }
            return new QName(documentElementType.getStructuredQName());
        }

        protected internal override SchemaType getDocumentElementType()
        {
            return documentElementType;
        }

        public override void setExpandAttributeDefaults(bool expand)
        {
            expandAttributeDefaults = expand;
        }

        public override bool isExpandAttributeDefaults()
        {
            return expandAttributeDefaults;
        }

        public override void setParameter(QName name, XdmValue value)
        {
            try
            {
                // A null value is stored as null; any other value is materialized first, and an
                // UncheckedXPathException raised while materializing is rethrown as
                // SaxonApiException.
                suppliedParams.put(name.GetStructuredQName(), value == null ? null : value.Unwrap().materialize());
            }
            catch (UncheckedXPathException err)
            {
                throw new SaxonApiException(err);
            }
        }

        public override XdmValue getParameter(QName name)
        {
            var gsv = suppliedParams.get(name.GetStructuredQName());
            if (gsv != null)
            {
                return XdmValue.Wrap(gsv);
            }
            return null;
        }

        public override ValidationParams getValidationParameters()
        {
            try
            {
                // Each supplied value is checked against the declared parameter of the same name,
                // so the result holds converted values only for declared parameters.
                return convertParams(suppliedParams, processor.getUnderlyingConfiguration().getDeclaredSchemaParameters());
            } 
            catch (XPathException err) 
            {
                throw new SaxonApiException(err);
            }
        }

        /// <summary>
        /// add takes a lock so that parallel validations can append reports at the same time;
        /// enumeration takes no lock, and validateMultiple enumerates only after
        /// doParallelValidation has returned.
        /// </summary>
        public class ReportList : IEnumerable<XdmNode>
        {
            readonly IList<XdmNode> backing = new List<XdmNode>();

            public void add(XdmNode node)
            {
                lock (this)
                {
                    backing.Add(node);
                }
            }

            public IEnumerator<XdmNode> GetEnumerator()
            {
                return backing.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public void setThreadCount(int tc)
        {
            threadCount = tc;
        }

        public override void validateMultiple(IEnumerable<Source> sources)
        {
            var config = (EnterpriseConfiguration) processor.getUnderlyingConfiguration();
            // With multithreading disabled in the configuration, any count set through
            // setThreadCount is overridden.
            if (!config.getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                threadCount = 1;
            }

            if (threadCount < 1)
            {
                threadCount = 1;
            }

            // Validating several documents is refused while a destination is set; close clears it.
            if (destination != null)
            {
                throw new IllegalStateException("Cannot validate multiple documents when destination is set externally");
            }

            Destination reportDestination = null;
            var reportDocs = new ReportList();

            // A combined report is written only when the handler is an
            // InvalidityReportGeneratorEE; for any other handler, reportDestination stays null and
            // the report step is skipped.
            if (invalidityHandler is InvalidityReportGeneratorEE generator)
            {
                reportDestination = generator.getDestination();
            }

            Exception failure = null;
            try
            {
                // A failure is held back until the combined report has been written, so reports
                // from documents that were already validated still reach the destination.
                doParallelValidation(sources, config, reportDocs);
            }
            catch (Exception e)
            {
                // Thrown once the combined report has been written.
                failure = e;
            }

            Location loc = Loc.NONE;

            if (reportDestination != null)
            {
                var receiver = reportDestination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
                try
                {
                    receiver.open();
                    receiver.startDocument(0);
                    // Wraps every report in a single validation-reports element in the validation
                    // namespace, declared as the default namespace.
                    receiver.startElement(new FingerprintedQName("", "http://saxon.sf.net/ns/validation", "validation-reports"), Untyped.getInstance(), EmptyAttributeMap.getInstance(), NamespaceMap.of("", "http://saxon.sf.net/ns/validation"), loc, 0);
                    foreach (XdmNode doc in reportDocs)
                    {
                        // Only the children of each report document are copied, so each report's
                        // root element becomes a child of the wrapper.
                        foreach (var child in doc.Children())
                        {
                            ((NodeInfo)child.Unwrap()).copy(receiver, 0, loc);
                        }
                    }

                    receiver.endElement();
                    receiver.endDocument();
                    receiver.close();
                }
                catch (XPathException e)
                {
                    System.Console.Error.WriteLine(e);
                }
            }
            if (failure != null)
            {
                // ExceptionDispatchInfo rethrows the captured exception and keeps its original
                // stack trace.
                global::System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
            }
        }

        private void doParallelValidation(IEnumerable<Source> sources, EnterpriseConfiguration config, ReportList reportDocs)
        {
            Validation.ValidateMultiple(this, processor, sources, invalidityHandler, reportDocs);
        }

        public override void validate(Source source)
        {
            var config = processor.getUnderlyingConfiguration();
            var receiver = getReceiver(config, source.getSystemId());
            try
            {
                if (invalidityHandler is InvalidityReportGenerator generator)
                {
                    // A configuration XSD version of 11 is reported as "1.1"; any other value is
                    // reported as "1.0".
                    generator.setXsdVersion(config.getXsdVersion() == 11 ? "1.1" : "1.0");
                }
                invalidityHandler.startReporting(source.getSystemId());
                // Parsing pushes events through the validator pipeline; invalid content goes to
                // the invalidity handler set in getReceiver.
                Sender.send(source, receiver, new ParseOptions());
            }
            catch (QuitParsingException quit)
            {
                // Parsing that was stopped on purpose ends validation without an error; the
                // finally block still calls endReporting.
                return;
            }
            catch (XPathException e)
            {
                throw new SaxonApiException(e);
            }
            finally
            {
                if (invalidityHandler != null)
                {
                    try {
                        // Errors from endReporting are swallowed, so they never replace an
                        // exception already thrown from the try block.
                        invalidityHandler.endReporting();
                    } catch (XPathException e) {}
                }
            }
        }

        /// <summary>
        /// Builds a fresh Controller to get a dynamic context for conversion; a declared parameter
        /// with no supplied value gives null and is left out of the result.
        /// </summary>
        protected internal ValidationParams convertParams(GlobalParameterSet suppliedParams, ICollection<GlobalParam> declaredParams)
        {
            var vp = new ValidationParams();

            var controller = new Controller(processor.getUnderlyingConfiguration());
            var context = controller.newXPathContext();

            if (declaredParams != null)
            {
                foreach (var declaredParam in declaredParams)
                {
                    var key = declaredParam.getVariableQName();
                    var value = suppliedParams.convertParameterValue(declaredParam.getVariableQName(),
                        declaredParam.getRequiredType(), true, context);
                    if (value != null)
                    {
                        MapUtils.Put<StructuredQName, Saxon.Hej.om.Sequence>(vp, key, value);
                    }
                }
            }

            return vp;
        }

        public override Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params)
        {
            // Only the configuration is taken from the pipeline, the serialization properties are
            // ignored, and no system ID is passed.
            return getReceiver(pipe.getConfiguration(), null);
        }

        private Receiver getReceiver(Configuration config, String systemId)
        {
            // Build a validating pipeline
            var controller = new Controller(config);
            var exec = controller.getExecutable();
            var pkg = new PackageData(config);

            // Marks the executable schema-aware under a package that carries the super schema's
            // local license ID, before the pipeline configuration is made from the controller.
            pkg.setLocalLicenseId(((EnterpriseConfiguration)config).getSuperSchema().getLocalLicenseId());

            pkg.setSchemaAware(true);
            exec.setTopLevelPackage(pkg);
            exec.setSchemaAware(true);
            var pipe = controller.makePipelineConfiguration();
            pipe.setUseXsiSchemaLocation(useXsiSchemaLocation);
            pipe.setHostLanguage(HostLanguage.XML_SCHEMA);
            var options = pipe.getParseOptions();
            options.setCheckEntityReferences(true);
            options.setExpandAttributeDefaults(expandAttributeDefaults);
            // lax selects LAX validation and otherwise STRICT; NoElementsSpaceStrippingRule means
            // no whitespace is stripped before validation.
            options.setSchemaValidationMode(lax ? Saxon.Hej.lib.Validation.LAX : Saxon.Hej.lib.Validation.STRICT);
            options.setSpaceStrippingRule(NoElementsSpaceStrippingRule.getInstance());
            // A null documentElementType leaves the top-level type unconstrained; the top-level
            // element name is set only when one was supplied.
            options.setTopLevelType(documentElementType);
            options.setInvalidityHandler(invalidityHandler);
            if (documentElementName != null)
            {
                options.setTopLevelElement(new StructuredQName(documentElementName.Prefix, documentElementName.Uri, documentElementName.LocalName));
            }
            try {
                // Parameters are converted again for every pipeline, so values set after earlier
                // validations take effect.
                options.setValidationParams(convertParams(suppliedParams, config.getDeclaredSchemaParameters()));
            } catch (XPathException e) {
                throw new SaxonApiException(e);
            }
            options.setCheckEntityReferences(true);
            Receiver out0;
            // Without a destination, the validated output goes to a Sink and only the reporting
            // remains.
            out0 = destination != null
                ? destination.getReceiver(pipe, config.obtainDefaultSerializationProperties())
                : new Sink(pipe);
            Receiver @out = out0;
            @out.setPipelineConfiguration(pipe);
            // The returned document validator receives parse events first and passes validated
            // events on to out.
            return config.getDocumentValidator(@out, systemId, options, null);
        }

        public override void close()
        {
            // Clearing the destination after closing it lets validateMultiple run afterwards.
            if (destination != null)
            {
                destination.close();
                destination = null;
            }
        }
    }
}
