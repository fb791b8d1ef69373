using System;
using System.IO;
using Saxon.Api.Support;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejavax.xml.transform.stream;


namespace Saxon.Api
{
/**
 * An <code>XsltTransformer</code> represents a compiled and loaded stylesheet ready for execution.
 * The <code>XsltTransformer</code> holds details of the dynamic evaluation context for the stylesheet.</p>
 * An <code>XsltTransformer</code> must not be used concurrently in multiple threads.
 * It is safe, however, to reuse the object within a single thread to run the same
 * stylesheet several times. Running the stylesheet does not change the context
 * that has been established.
 */ 
    [Serializable]
    public class XsltTransformer : IDestination
    {
        private IDestination xmlDestination;
        private System.IO.TextWriter traceFunctionDestination;
        private ResultDocumentHandler resultDocumentHandler; 
        private QName initialTemplateName;
        private Hej.s9api.XsltTransformer s9Transformer;
        private readonly Saxon.Callbacks.StandardMessageHandler _standardMessageHandler;

    /**
     * Protected constructor
     *
     * @param transformer underlying transformer
     */

    internal XsltTransformer(Saxon.Hej.s9api.XsltTransformer transformer)
    {
        s9Transformer = transformer;
        // Every transformer starts with a standard message handler built from the controller's
        // configuration. xsl:message output goes there until MessageListener replaces it.
        _standardMessageHandler = new Saxon.Callbacks.StandardMessageHandler(transformer.controller.getConfiguration());

        s9Transformer.controller.setMessageHandler((Message message) =>
        {
            _standardMessageHandler.accept(message);
        });
    }

    ///<summary>
    ///Set the initial context node for a transformation
    ///</summary>
    ///<param name="node">the initial context node</param>
    
    public XdmNode InitialContextNode {
        get {
            return s9Transformer.getInitialContextNode();
        }
        set {
            s9Transformer.setInitialContextNode(value);
        }
    }

    public void SetInputStream(Stream input, System.Uri baseUri)
    {
        // baseUri must not be null. It is escaped before use as the source's system ID, so
        // relative references in the input resolve against it.
        StreamSource ss = new StreamSource(input, Uri.EscapeUriString(baseUri.ToString()));
        s9Transformer.setSource(ss);
    }

    /**
        * Get the initial mode for the transformation.
        *
        * @return The initial mode that has been set.
        */

    public QName InitialMode
    {
        get {return s9Transformer.getInitialMode();}
        set{ s9Transformer.setInitialMode(value); }
    }
    /**
    * Get the initial named template for the transformation.
    *
    * @return The initial named template that has been set.
    */
    
    public QName InitialTemplate
    {
        // This returns the value last set through this property, not a value read back from the
        // underlying transformer.
        get{ return initialTemplateName; }
        set {
            initialTemplateName = value;
            s9Transformer.setInitialTemplate(initialTemplateName);
        }
    }

    public Uri BaseOutputUri {
        get {
            // The stored string is parsed into a new Uri on every read. A missing value reads back
            // as null, and a relative one as a relative Uri.
            string baseOutput = s9Transformer.getBaseOutputURI();
            return baseOutput == null ? null : new Uri(baseOutput, UriKind.RelativeOrAbsolute);
        }
        set {
            s9Transformer.setBaseOutputURI(value.ToString());
        }
    }

    /** Set the schema validation mode for the principal result sequence.
     * The schema validation mode for secondary results is determined by
     * the {@link ResultDocumentHandler}, or by the mode attribute of the
     * xsl:result-document instruction.
     *
     * @param mode the new validation mode. This must be one of {@link SchemaValidationMode#STRICT},
     *             {@link SchemaValidationMode#LAX}, {@link SchemaValidationMode#STRIP}, {@link SchemaValidationMode#PRESERVE}
     *             or {@link SchemaValidationMode#NONE}.
     *             Other values (including {@link SchemaValidationMode#DEFAULT}) are treated as equivalent to
     *             {@link SchemaValidationMode#NONE}.
     */
     public SchemaValidationMode SchemaValidationMode {
         get {
             // Both directions map SchemaValidationMode.None to STRIP, so None round-trips. Any
             // unlisted underlying value reads back as Unspecified.
             switch(s9Transformer.getUnderlyingController().getSchemaValidationMode()){
                 case Hej.lib.Validation.STRICT: return SchemaValidationMode.Strict;
                 case Hej.lib.Validation.LAX: return SchemaValidationMode.Lax;
                 case Hej.lib.Validation.STRIP: return SchemaValidationMode.None;
                 case Hej.lib.Validation.PRESERVE: return SchemaValidationMode.Preserve;
                 case Hej.lib.Validation.DEFAULT: default:
                    return SchemaValidationMode.Unspecified;
             }
         }
         set {
             switch(value){
                 case SchemaValidationMode.Strict: s9Transformer.setSchemaValidationMode(Hej.s9api.ValidationMode.STRICT);break;
                 case SchemaValidationMode.Lax: s9Transformer.setSchemaValidationMode(Hej.s9api.ValidationMode.LAX);break;
                 case SchemaValidationMode.None: s9Transformer.setSchemaValidationMode(Hej.s9api.ValidationMode.STRIP);break;
                 case SchemaValidationMode.Preserve: s9Transformer.setSchemaValidationMode(Hej.s9api.ValidationMode.PRESERVE);break;
                 // Unspecified and any unlisted enum value both select DEFAULT.
                 case SchemaValidationMode.Unspecified: default:
                    s9Transformer.setSchemaValidationMode(Hej.s9api.ValidationMode.DEFAULT); break;
             }
         }
     }

    /**
     * Set a ResultDocumentHandler. This gives the caller control over the destination to be used for secondary output files.
     *
     * @param handler the ResultDocumentHandler to be used
     */
    public ResultDocumentHandler ResultDocumentHandler
    {
        get { return resultDocumentHandler; }
        set { 
            resultDocumentHandler = value;
            // The wrapper is built with a pipeline configuration from the current controller. A
            // new handler replaces the previous resolver completely.
            s9Transformer.getUnderlyingController().setResultDocumentResolver
            (
                new ResultDocumentHandlerWrapper(value, s9Transformer.getUnderlyingController().makePipelineConfiguration()));
            
		}
    }
    /**
     * Set a MessageListener. This gives the caller control over the handling of xsl:message output.
     * The message is supplied as a Message object which is passed to the supplied MessageListener.
     *
     * <p>If no {@link MessageListener} has explicitly been set, the default action is to serialize the
     * message as requested by the stylesheet and write it to the error stream.</p>
     *
     * @param action the MessageListener to use
     */
    
    public Action<Message> MessageListener
    {
        get {
            // The getter does not return the delegate passed to the setter. It returns a forwarder
            // that calls whatever handler is installed when it is invoked, including the standard
            // one set by the constructor.
            return ((msg) => {
                s9Transformer.controller.getMessageHandler().Invoke(msg);
            });
        }

        // Replacing the listener drops the standard handler installed by the constructor.
        set { s9Transformer.controller.setMessageHandler(value.Invoke ); }
    }
    

    /**
     * Set the destination for output from the fn:trace() function.
     *
     * @param stream the TextWriter to use as the destination for trace() output. By default,
     *               trace output goes to the standard error output.
     */

    public System.IO.TextWriter TraceFunctionDestination
    {
        // The writer is kept for the getter and wrapped in a logger for the underlying
        // transformer.
        set { traceFunctionDestination = value; s9Transformer.setTraceFunctionDestination(new Saxon.Callbacks.StandardLogger(value)); }
        get { return traceFunctionDestination; }
    }
    
    /**
    * Set the value of a stylesheet parameter.
    *
    * @param name  The name of the parameter
    * @param value The value of the parameter
    */
        public void SetParameter(QName name, XdmValue value)
        {
            s9Transformer.setParameter(name, value);
        }



    /**
    * Get the underlying destination, which is the underlying transformer itself.
    */
    
    
    public Saxon.Hej.s9api.Destination UnderlyingDestination {
        get {return s9Transformer;}
    }

    /**
        * Set the destination for the principal result document.
        *
        * @param destination the Destination value
        * @see XmlDestination
        */

    public IDestination Destination{
        get{ return xmlDestination; }
        set {
            xmlDestination = value;
            // The destination is forwarded straight away. Run(IDestination) replaces it with its
            // own argument, so this setting matters only for runs that do not go through Run.
            s9Transformer.setDestination(value.UnderlyingDestination);
        }
    }  
    
    public void Close()
    {
        s9Transformer.close();
    }

    public void OnClose(System.Action action)
    {
        s9Transformer.onClose(new Hej.s9api.Action(action.Invoke));
    }

    ///<summary>
    /// Internal interface to get a receiver to receive the output of the query to the serializer.
    /// This has to be a standard s9api destination, which is then wrapped as needed
    ///</summary>
    internal Receiver GetDestinationReceiver(IDestination destination)
    {
        Hej.Controller con = s9Transformer.getUnderlyingController();
        PipelineConfiguration pipe = makePipelineConfiguration();
        // The receiver is configured with the executable's primary serialization properties, so
        // xsl:output settings apply to this destination.
        Receiver s = destination.UnderlyingDestination.getReceiver(pipe, con.getExecutable().getPrimarySerializationProperties());
        pipe.setController(con);
        return s;

    }

    /**
     * Internal method to make a pipeline configuration for this transformer
     * @return the new PipelineConfiguration
     */

    internal Saxon.Hej.@event.PipelineConfiguration makePipelineConfiguration() {
        return s9Transformer.getUnderlyingController().getConfiguration().makePipelineConfiguration();
    }

    /**
     * Run the stylesheet to produce output to a specified destination.
     *
     * @param destination the destination for the output of the transformation.
     *                    This must not be null.
     */
    public void Run(IDestination destination)
    {
        // This is checked explicitly so a null destination fails with a SaxonApiException before
        // the underlying transformer is touched.
        if (destination == null)
        {
            throw new SaxonApiException("Destination is null");
        }
        // The destination is set on every run, so each call writes to its own argument even when
        // the transformer is reused.
        s9Transformer.setDestination(destination.UnderlyingDestination);
        s9Transformer.transform();
    }

    /**
    * Get the {@link XsltController} that was constructed by the {@link XsltTransformer}. This provides
    * access to lower-level methods offering greater control over the transformation.
    * @return the {@link XsltController} that was constructed by this {@link XsltTransformer}.
    */

    public XsltController Implementation
    {
        get { return s9Transformer.getUnderlyingController(); }
    }
}
}
