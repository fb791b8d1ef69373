// Plain stand-in for the core engine's XsltController: only the members that src/ calls.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.om;

namespace Saxon.Hej.trans
{
    /// <summary>The controller for one run of a stylesheet; running templates needs the full engine.</summary>
    public class XsltController : Controller
    {
        private Action<Saxon.Api.Message> messageHandler;

        public XsltController(Configuration config, PreparedStylesheet pss) : base(config, pss)
        {
        }

        public void setMessageHandler(Action<Saxon.Api.Message> handler)
        {
            messageHandler = handler;
        }

        public Action<Saxon.Api.Message> getMessageHandler()
        {
            return messageHandler;
        }

        private readonly System.Collections.Generic.Dictionary<StructuredQName, int> messageCounters =
            new System.Collections.Generic.Dictionary<StructuredQName, int>();
        private bool applyFunctionConversionRules;
        private Saxon.Hej.expr.accum.AccumulatorManager accumulatorManager;

        /// <summary>Counts of xsl:message outputs, by error code.</summary>
        public System.Collections.Generic.IDictionary<StructuredQName, int> getMessageCounters()
        {
            return messageCounters;
        }

        public void setApplyFunctionConversionRulesToExternalVariables(bool apply)
        {
            applyFunctionConversionRules = apply;
        }

        public Saxon.Hej.expr.accum.AccumulatorManager getAccumulatorManager()
        {
            if (accumulatorManager == null)
            {
                accumulatorManager = new Saxon.Hej.expr.accum.AccumulatorManager();
            }
            return accumulatorManager;
        }

        /// <summary>Allows a result-document URI to be written again; this stand-in records none.</summary>
        public void removeUnavailableOutputDestination(DocumentKey uri)
        {
        }

        private int schemaValidationMode = Saxon.Hej.lib.Validation.DEFAULT;
        private Saxon.Hej.lib.ResultDocumentResolver resultDocumentResolver;

        public void setSchemaValidationMode(int validationMode)
        {
            schemaValidationMode = validationMode;
        }

        public int getSchemaValidationMode()
        {
            return schemaValidationMode;
        }

        public void setResultDocumentResolver(Saxon.Hej.lib.ResultDocumentResolver resolver)
        {
            resultDocumentResolver = resolver;
        }

        /// <summary>
        /// This stub always throws NotSupportedException, whatever the source and output; in the
        /// engine, this method applies the stylesheet's template rules to the source sequence and
        /// sends the result to the output receiver.
        /// </summary>
        public void applyTemplates(Sequence source, Receiver output)
        {
            throw new NotSupportedException("Applying templates: needs the full engine, which this stand-in does not contain");
        }
    }
}
