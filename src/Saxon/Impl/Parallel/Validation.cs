using System;
using System.Collections.Generic;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.tree.tiny;
using Saxon.Api;
using Saxon.Eej.ee.s9api;
using Saxon.Eej.ee.validate;
using Processor = Saxon.Hej.s9api.Processor;

namespace Saxon.Impl.Parallel
{
    /// <summary>
    /// Validation of several source documents at once. Each document is validated by its own
    /// validator, in strict or lax mode as the processor's schema validation mode says. When the
    /// invalidity handler is a validation report generator, every document gets its own report
    /// generator, the documents are validated in parallel and each report document is added to
    /// the report list; any other handler is shared, so the documents are then validated one after
    /// another.
    /// </summary>
    internal static class Validation
    {
        /// <summary>
        /// Validate every source. All documents are validated even if some fail; afterwards the
        /// first failure is thrown (the engine's ValidationException itself when a document was
        /// invalid).
        /// </summary>
        internal static void ValidateMultiple(Processor processor, IEnumerable<Source> sources,
                                            InvalidityHandler invalidityHandler,
                                            SchemaValidatorImpl.ReportList reportDocs)
        {
            var sourceList = new List<Source>(sources);
            bool lax = "lax".Equals(processor.getConfigurationProperty<string>(Feature<string>.SCHEMA_VALIDATION_MODE));
            bool separateReports = invalidityHandler is InvalidityReportGeneratorEE;
            var failures = new Exception[sourceList.Count];

            Action<int> validateOne = i =>
            {
                try
                {
                    var validator = new SchemaValidatorImpl(processor);
                    validator.setLax(lax);
                    if (separateReports)
                    {
                        Configuration config = processor.getUnderlyingConfiguration();
                        var builder = new TinyBuilder(config.makePipelineConfiguration());
                        var reporter = new InvalidityReportGeneratorEE(config, builder);
                        validator.setInvalidityHandler(reporter);
                        try
                        {
                            validator.validate(sourceList[i]);
                        }
                        finally
                        {
                            // validate has ended the reporting, which completed the report tree.
                            NodeInfo root = builder.getCurrentRoot();
                            if (root != null)
                            {
                                reportDocs.add(new XdmNode(root));
                            }
                        }
                    }
                    else
                    {
                        if (invalidityHandler != null)
                        {
                            validator.setInvalidityHandler(invalidityHandler);
                        }
                        validator.validate(sourceList[i]);
                    }
                }
                catch (Exception e)
                {
                    failures[i] = e;
                }
            };

            if (separateReports)
            {
                global::System.Threading.Tasks.Parallel.For(0, sourceList.Count, validateOne);
            }
            else
            {
                for (int i = 0; i < sourceList.Count; i++)
                {
                    validateOne(i);
                }
            }

            foreach (Exception e in failures)
            {
                if (e == null)
                {
                    continue;
                }
                if (e is SaxonApiException && e.InnerException is Saxon.Hej.type.ValidationException ve)
                {
                    throw ve;
                }
                throw e;
            }
        }
    }
}
