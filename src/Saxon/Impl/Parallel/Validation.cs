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
    /// Validation of several source documents at once, with every setting of the validator that
    /// was asked to validate them. When the invalidity handler is a validation report generator,
    /// every document gets a copy of that validator with its own report generator (naming the same
    /// schema), the documents are validated in parallel and each report document is added to the
    /// report list; any other handler is shared, so the validator itself then validates the
    /// documents one after another.
    /// </summary>
    internal static class Validation
    {
        /// <summary>
        /// Validate every source. All documents are validated even if some fail; afterwards the
        /// first failure is thrown (the engine's ValidationException itself when a document was
        /// invalid).
        /// </summary>
        internal static void ValidateMultiple(SchemaValidatorImpl validator, Processor processor, IEnumerable<Source> sources,
                                            InvalidityHandler invalidityHandler,
                                            SchemaValidatorImpl.ReportList reportDocs)
        {
            var sourceList = new List<Source>(sources);
            var generator = invalidityHandler as InvalidityReportGeneratorEE;
            bool separateReports = generator != null;
            var failures = new Exception[sourceList.Count];

            Action<int> validateOne = i =>
            {
                try
                {
                    if (separateReports)
                    {
                        Configuration config = processor.getUnderlyingConfiguration();
                        var builder = new TinyBuilder(config.makePipelineConfiguration());
                        var reporter = new InvalidityReportGeneratorEE(config, builder);
                        reporter.setSchemaName(generator.getSchemaName());
                        SchemaValidatorImpl copy = CopyOf(validator, processor);
                        copy.setInvalidityHandler(reporter);
                        try
                        {
                            copy.validate(sourceList[i]);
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

        /// <summary>A new validator with the settings of the given one, except its invalidity handler.</summary>
        private static SchemaValidatorImpl CopyOf(SchemaValidatorImpl validator, Processor processor)
        {
            var copy = new SchemaValidatorImpl(processor);
            copy.setLax(validator.isLax());
            copy.setDocumentElementName(validator.getDocumentElementName());
            if (validator.getDocumentElementTypeName() != null)
            {
                copy.setDocumentElementTypeName(validator.getDocumentElementTypeName());
            }
            copy.setUseXsiSchemaLocation(validator.isUseXsiSchemaLocation());
            copy.setExpandAttributeDefaults(validator.isExpandAttributeDefaults());
            foreach (var param in validator.getValidationParameters())
            {
                copy.setParameter(new QName(param.Key), XdmValue.Wrap(param.Value));
            }
            return copy;
        }
    }
}
