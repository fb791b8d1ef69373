// Plain stand-in for the core engine's PipelineConfiguration: only the members that src/ calls.
using System;
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;

namespace Saxon.Hej.@event
{
    /// <summary>
    /// Settings shared by all the receivers of one event pipeline.
    /// </summary>
    public class PipelineConfiguration
    {
        private Configuration config;
        private ErrorReporter errorReporter;
        private ParseOptions parseOptions;
        private Controller controller;
        private HostLanguage hostLanguage = HostLanguage.XSLT;
        private XPathContext context;
        private Func<NodeInfo, object> copyInformee;
        private bool recoverFromValidationErrors;
        private readonly Dictionary<string, object> components = new Dictionary<string, object>();

        public PipelineConfiguration(Configuration config)
        {
            this.config = config;
            parseOptions = new ParseOptions();
        }

        /// <summary>Copies all the settings of another pipeline configuration.</summary>
        public PipelineConfiguration(PipelineConfiguration p)
        {
            config = p.config;
            errorReporter = p.errorReporter;
            parseOptions = p.parseOptions;
            controller = p.controller;
            hostLanguage = p.hostLanguage;
            context = p.context;
            copyInformee = p.copyInformee;
            recoverFromValidationErrors = p.recoverFromValidationErrors;
            foreach (KeyValuePair<string, object> e in p.components)
            {
                components[e.Key] = e.Value;
            }
        }

        public Configuration getConfiguration() { return config; }

        public ErrorReporter getErrorReporter() { return errorReporter; }
        public void setErrorReporter(ErrorReporter errorReporter) { this.errorReporter = errorReporter; }

        public ParseOptions getParseOptions() { return parseOptions; }
        public void setParseOptions(ParseOptions options) { parseOptions = options; }

        public Controller getController() { return controller; }
        public void setController(Controller controller) { this.controller = controller; }

        public HostLanguage getHostLanguage() { return hostLanguage; }
        public void setHostLanguage(HostLanguage language) { hostLanguage = language; }
        public bool isXSLT() { return hostLanguage == HostLanguage.XSLT; }
        public void setXPathContext(XPathContext context) { this.context = context; }

        public Func<NodeInfo, object> getCopyInformee() { return copyInformee; }
        public void setCopyInformee(Func<NodeInfo, object> informee) { copyInformee = informee; }
        public void setUseXsiSchemaLocation(bool use) { parseOptions.setUseXsiSchemaLocation(use); }
        public void setRecoverFromValidationErrors(bool recover) { recoverFromValidationErrors = recover; }

        /// <summary>Registers a named component for other stages of the pipeline to find.</summary>
        public void setComponent(string name, object value) { components[name] = value; }

        /// <summary>The component registered under the name, or null.</summary>
        public object getComponent(string name) { return components.TryGetValue(name, out object value) ? value : null; }
    }
}
