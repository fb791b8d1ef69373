/*
 * Sits in a validation pipeline and looks at attributes in the XML Schema instance namespace on
 * each element start. It gives those attributes their schema types (anyURI, list of anyURI, QName,
 * boolean) and acts on them. Schema location hints may load schemas into the configuration,
 * xsi:type is resolved to a type stored in the validation context, and xsi:nil sets a nilled flag
 * on the next ValidationStack. Errors in xsi:type and xsi:nil go into a list that is cleared at
 * each element start. Two fields carry state across elements: the namespaces used so far, and the
 * last schema location read for each namespace.
 */
using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Impl.Helpers;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.serialize;
using Saxon.Hej.trace;
using Saxon.Hej.value;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using System.Linq;
using Saxon.Hej.str;
using Saxon.Hej.type;
using AttributeInfo = Saxon.Hej.om.AttributeInfo;
using Location = Saxon.Hej.s9api.Location;

namespace Saxon.Eej.ee.validate 
{
    public class XSIAttributeHandler : ValidatingFilter
    {
        /// <summary>
        /// URIs of every element and attribute name seen so far in the document, with "" for no
        /// namespace; a location hint for a namespace already in this set is reported.
        /// </summary>
        private readonly HashSet<string> namespacesEncountered;
        /// <summary>
        /// Maps a target namespace ("" for no namespace) to the absolute location last recorded for
        /// it, so a hint repeating that location is not loaded again.
        /// </summary>
        private readonly Dictionary<string, Uri> schemaDocumentsRead;
        /// <summary>
        /// Whether location hints are acted on; it is re-read from the parse options in the
        /// constructor and whenever the pipeline configuration is replaced.
        /// </summary>
        private bool useXsiSchemaLocation = true;
        /// <summary>
        /// Errors from xsi:type and xsi:nil on the current element only; the same list instance is
        /// handed to the next ValidationStack.
        /// </summary>
        private readonly IList<ValidationFailure> xsiValidationErrors = new List<ValidationFailure>(4);

        public XSIAttributeHandler(ValidationStack @out) : base(@out)
        {
            namespacesEncountered = new HashSet<string>(10);
            schemaDocumentsRead = new Dictionary<string, Uri>(10);
            useXsiSchemaLocation = getPipelineConfiguration().getParseOptions().isUseXsiSchemaLocation();
        }
        public override void setPipelineConfiguration(PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            useXsiSchemaLocation = pipe.getParseOptions().isUseXsiSchemaLocation();
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            bool isNilled = false;
            xsiValidationErrors.Clear();
            SchemaType typeFromXsiType = null;

            // This first pass only checks for the presence of an xsi attribute, so in the usual
            // case the original attribute map is forwarded unchanged and no copy is built.
            bool found = false;
            foreach (  AttributeInfo att in attributes) 
            {
                if (att.getNodeName().getURI().Equals(NamespaceConstant.SCHEMA_INSTANCE))
                {
                    found = true;
                    break;
                }
            }

            AttributeMap atts;
            if (found)
            {
                IList<AttributeInfo> attlist = new List<AttributeInfo>(attributes.size());
                foreach (  AttributeInfo att in attributes)
                {
                    NodeName attName = att.getNodeName();
                    SimpleType attType = att.getType();
                    if (attName.getURI().Equals(NamespaceConstant.SCHEMA_INSTANCE))
                    {
                        string val = att.getValue();
                        // The name pool fingerprint is compared against the standard xsi names,
                        // whatever prefix the document used.
                        int f = attName.obtainFingerprint(getNamePool());
                        if (f == StandardNames.XSI_NO_NAMESPACE_SCHEMA_LOCATION)
                        {
                            attType = BuiltInAtomicType.ANY_URI;
                            if (useXsiSchemaLocation)
                            {
                                processXsiNoNamespaceSchemaLocation(val, location);
                            }
                        }
                        else if (f == StandardNames.XSI_SCHEMA_LOCATION)
                        {
                            attType = BuiltInListType.ANY_URIS;
                            if (useXsiSchemaLocation)
                            {
                                processXsiSchemaLocation(val, location);
                            }
                        }
                        else if (f == StandardNames.XSI_TYPE)
                        {
                            attType = BuiltInAtomicType.QNAME;
                            typeFromXsiType = processXsiType(val, namespaces);
                        }
                        else if (f == StandardNames.XSI_NIL)
                        {
                            attType = BuiltInAtomicType.BOOLEAN;
                            isNilled = processXsiNil(val);
                        }
                        // Each xsi attribute is rebuilt with the type chosen above; an xsi
                        // attribute with any other local name keeps its original type.
                        attlist.Add(new AttributeInfo(att.getNodeName(), attType, att.getValue(), att.getLocation(), att.getProperties()));
                    } 
                    else
                    {
                        attlist.Add(att);
                    }
                }
                atts = SequenceTool.attributeMapFromList(attlist);
            }
            else
            {
                atts = attributes;
            }

            // The nilled flag and the error list are passed on only when the next receiver is a
            // ValidationStack; otherwise they are not passed on.
            if (nextReceiver is ValidationStack)
            {
                ((ValidationStack)nextReceiver).setValidationContext(getValidationContext());
                ((ValidationStack)nextReceiver).setIsNilled(isNilled);
                ((ValidationStack)nextReceiver).setXsiValidationErrors(xsiValidationErrors);
            }

            // Namespaces are recorded after the hints have been processed, so a hint is checked
            // only against namespaces used by earlier elements, not by the element that carries
            // it.
            namespacesEncountered.Add(elemName.getURI());
            foreach ( AttributeInfo att in attributes) 
            {
                string uri = att.getNodeName().getURI();
                namespacesEncountered.Add(uri);
            }

            // Set on every element, so a null (no xsi:type, or an invalid one) replaces the type
            // left by the previous element.
            getValidationContext().setXSIType(typeFromXsiType);

            nextReceiver.startElement(elemName, type, atts, namespaces, location, properties);
        }

        private void processXsiSchemaLocation(string value, Location locationId)
        {

            // Tokens alternate namespace and location, and a null expectedNamespace means the next
            // token is a namespace; "urn:a a.xsd urn:b b.xsd" gives the pairs (urn:a, a.xsd) and
            // (urn:b, b.xsd).
            StringTokenizer st = new StringTokenizer(value, " \t\n\r", false);
            string expectedNamespace = null;
            while (st.hasMoreTokens())
            {
                string token = st.nextToken();
                if (expectedNamespace == null)
                {
                    expectedNamespace = token;
                }
                else
                {
                    bool alreadyRead;
                    Uri locationUri = null;
                    try
                    {
                        locationUri = ResolveURI.makeAbsolute(token, locationId.getSystemId());
                        // True only when the same absolute URI is already recorded for this
                        // namespace; the map is overwritten anyway, so the sequence A, B, A for
                        // one namespace loads all three times.
                        alreadyRead = locationUri.Equals(MapUtils.Get( schemaDocumentsRead, expectedNamespace));
                        MapUtils.Put(schemaDocumentsRead, expectedNamespace, locationUri);
                    }
                    catch (UriFormatException)
                    {
                        // A location that cannot be made into a URI is only a hint: it is reported
                        // as a warning and not loaded.
                        getPipelineConfiguration().getErrorReporter().report(
                            new XmlProcessingIncident("xsi:schemaLocation contains an invalid URI " + Err.wrap(token)).asWarning());
                        // An unusable location counts as already read, so it is skipped and
                        // locationUri stays null.
                        alreadyRead = true;
                    }
                    if (!alreadyRead)
                    {
                        // The "namespace already used" check applies only when the configured XSD
                        // version is not 1.1, and the schema is still loaded after the failure is
                        // reported.
                        if (namespacesEncountered.Contains(expectedNamespace) && getConfiguration().getXsdVersion() != Configuration.XSD11)
                        {
                            ValidationFailure fail = new ValidationFailure("xsi:schemaLocation namespace " + Err.wrap(expectedNamespace) + " has already appeared earlier in the instance document");
                            // see spec bug 6411
                            fail.setConstraintReference(1, "schema-loc", "4");
                            reportValidationError(fail, false, locationId);
                        }
                        loadSchema(locationUri, expectedNamespace);
                    }
                    expectedNamespace = null;
                }
            }

            // An odd token count leaves a dangling namespace; for example, "urn:a a.xsd urn:b" is
            // reported here.
            if (expectedNamespace != null)
            {
                ValidationFailure fail = new ValidationFailure("xsi:schemaLocation must contain an even number of URIs");
                reportValidationError(fail, false, locationId);
            }
            // This second pass seals each namespace that has a location after it, including pairs
            // skipped above; it runs after all the loads from the first pass, and a dangling final
            // namespace is not sealed.
            st = new StringTokenizer(value, " \t\n\r", false);
            expectedNamespace = null;
            while (st.hasMoreTokens())
            {
                string token = st.nextToken();
                if (expectedNamespace == null)
                {
                    expectedNamespace = token;
                }
                else
                {
                    getConfiguration().sealNamespace(expectedNamespace);
                    expectedNamespace = null;
                }
            }
        }

        private void processXsiNoNamespaceSchemaLocation(string value, Location locationId)
        {
            bool alreadyRead;
            Uri locationUri = null;
            try
            {
                locationUri = ResolveURI.makeAbsolute(value, locationId.getSystemId());
                // No-namespace schemas share the "" key in the map.
                alreadyRead = (locationUri.Equals(MapUtils.Get( schemaDocumentsRead, "")));
                MapUtils.Put(schemaDocumentsRead, "", locationUri);
            }
            catch ( UriFormatException)
            {
                getPipelineConfiguration().getErrorReporter().report(
                    new XmlProcessingIncident("xsi:noNamespaceSchemaLocation contains an invalid URI " + Err.wrap(value)).asWarning());
                alreadyRead = true;
            }
            if (!alreadyRead)
            {
                // Unlike xsi:schemaLocation, this ordering check does not depend on the XSD
                // version.
                if (namespacesEncountered.Contains(""))
                {
                    ValidationFailure fail = new ValidationFailure("xsi:noNamespaceSchemaLocation cannot appear after the first no-namespace element or attribute");
                    // see spec bug 6411
                    fail.setConstraintReference(1, "schema-loc", "4");
                    reportValidationError(fail, false, locationId);
                }
                loadSchema(locationUri, "");
            }
        }

        private bool processXsiNil(string value)
        {
            // Whitespace is tidied first, so " true " converts the same as "true".
            ConversionResult result = StringConverter.StringToBoolean.INSTANCE.convertString(StringView.of(value).tidy());
            if (result is ValidationFailure)
            {
                ValidationFailure err = new ValidationFailure("The value of xsi:nil must be a boolean");
                xsiValidationErrors.Add(err);
            }
            // The conversion yields the shared TRUE instance, so a reference comparison is enough;
            // an invalid value returns false with an error recorded.
            return (object)result == (object)BooleanValue.TRUE;
        }

        private SchemaType processXsiType(string value, NamespaceResolver nsResolver)
        {
            Configuration config = getConfiguration();
            try
            {
                // The prefix is resolved against the namespaces in scope on the element being
                // started.
                StructuredQName qName = StructuredQName.fromLexicalQName(value, true, false, nsResolver);
                
                SchemaType type = config.getSchemaType(qName);
                if (type == null)
                {
                    ValidationFailure err = new ValidationFailure("Unknown type " + Err.wrap(value) + " specified in xsi:type attribute");
                    err.setConstraintReference(1, "cvc-elt", "4.2");
                    xsiValidationErrors.Add(err);
                }
                else if (type is ComplexType && ((ComplexType)type).isAbstract())
                {
                    ValidationFailure err = new ValidationFailure("Type " + Err.wrap(value) + " specified in xsi:type attribute is abstract");
                    err.setConstraintReference(1, "cvc-type", "2");
                    xsiValidationErrors.Add(err);
                }
                else
                {
                    // Only a known, non-abstract type is returned; every failure path adds an
                    // error to xsiValidationErrors and falls through to return null.
                    return type;
                }
            }
            catch (XPathException err)
            {
                ValidationFailure e2 = new ValidationFailure("Invalid QName " + Err.wrap(value) + " specified in xsi:type attribute: " + err.Message);
                // See Bugzilla 3189, 7550
                e2.setConstraintReference(1, "cvc-elt", "4.1");
                xsiValidationErrors.Add(e2);
            }

            return null;
        }

        /// <summary>
        /// The base class finishes the document before any collected invalidity is reported.
        /// </summary>
        public override void endDocument()
        {
            base.endDocument();
            reportIfInvalid();
        }

        private void loadSchema(Uri value, string targetNS)
        {
            // Loading goes ahead only when the configuration gives this namespace status 1 or 2;
            // for any other status the hint is ignored and nothing is reported.
            int loadStrategy = ((EnterpriseConfiguration)getConfiguration()).getNamespaceStatus(targetNS);
            if (loadStrategy != 1 && loadStrategy != 2)
            {
                return;
            }
            PipelineConfiguration pipe;
            try
            {
                // A copy of the pipeline is used, so redirecting errors to the invalidity
                // handler's reporter does not change the main pipeline.
                pipe = new PipelineConfiguration(getPipelineConfiguration());
                InvalidityHandler inv = getValidationContext().getInvalidityHandler();
                if (inv is InvalidityHandlerWrappingErrorReporter)
                {
                    ErrorReporter reporter = ((InvalidityHandlerWrappingErrorReporter)inv).getErrorReporter();
                    pipe.setErrorReporter(reporter);
                }
                ((EnterpriseConfiguration)pipe.getConfiguration()).readSchema(pipe, null, value.ToString(), targetNS);

            }
            catch (SchemaException e)
            {
                // On a schema failure, the configuration's combined schema is validated again with
                // a fresh compiler, and then the failure is issued only as a warning. If that
                // check fails too, the original exception e is the one rethrown.
                try
                {
                    pipe = new PipelineConfiguration(getPipelineConfiguration());
                    EnterpriseConfiguration config = (EnterpriseConfiguration)pipe.getConfiguration();
                    SchemaCompiler compiler = config.newSchemaCompiler();
                    compiler.setPreparedSchema(config.getSuperSchema());
                    config.getSuperSchema().validate(compiler);
                    ErrorReporter reporter = pipe.getErrorReporter();
                    reporter.report(new XmlProcessingException(e).asWarning());
                    reporter.report(new XmlProcessingIncident("Validation will continue without the schema at " + value).asWarning());
                }
                catch (SchemaException)
                {
                    throw XPathException.makeXPathException(e);
                }
            }
        }
    }
}
