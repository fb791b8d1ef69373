// Plain stand-in for the core engine's ParseOptions: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.expr.accum;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.lib
{
    /// <summary>Options for parsing and validating a source document.</summary>
    public class ParseOptions
    {
        private int schemaValidation = Validation.DEFAULT;
        private int dtdValidation = Validation.DEFAULT;
        private SchemaType topLevelType;
        private StructuredQName topLevelElement;
        private SpaceStrippingRule spaceStrippingRule;
        private ValidationParams validationParams;
        private InvalidityHandler invalidityHandler;
        private ErrorReporter errorReporter;
        private bool expandAttributeDefaults = true;
        private bool checkEntityReferences;
        private bool useXsiSchemaLocation = true;
        private bool continueAfterValidationErrors;
        private bool pleaseCloseAfterUse;
        private int validationErrorLimit = int.MaxValue;
        private ICollection<Accumulator> applicableAccumulators;

        public ParseOptions()
        {
        }

        /// <summary>Closes the stream or reader of a stream source, if it has one.</summary>
        public static void close(Saxon.Ejavax.xml.transform.Source source)
        {
            if (source is Saxon.Ejavax.xml.transform.stream.StreamSource ss)
            {
                ss.getInputStream()?.Dispose();
                ss.getReader()?.Dispose();
            }
        }

        /// <summary>Copies all the options of another ParseOptions.</summary>
        public ParseOptions(ParseOptions p)
        {
            schemaValidation = p.schemaValidation;
            dtdValidation = p.dtdValidation;
            topLevelType = p.topLevelType;
            topLevelElement = p.topLevelElement;
            spaceStrippingRule = p.spaceStrippingRule;
            validationParams = p.validationParams;
            invalidityHandler = p.invalidityHandler;
            errorReporter = p.errorReporter;
            expandAttributeDefaults = p.expandAttributeDefaults;
            checkEntityReferences = p.checkEntityReferences;
            useXsiSchemaLocation = p.useXsiSchemaLocation;
            continueAfterValidationErrors = p.continueAfterValidationErrors;
            pleaseCloseAfterUse = p.pleaseCloseAfterUse;
            validationErrorLimit = p.validationErrorLimit;
            applicableAccumulators = p.applicableAccumulators;
        }

        public void setSchemaValidationMode(int option) { schemaValidation = option; }
        public int getSchemaValidationMode() { return schemaValidation; }
        public void setDTDValidationMode(int option) { dtdValidation = option; }
        public int getDTDValidationMode() { return dtdValidation; }
        public void setTopLevelType(SchemaType type) { topLevelType = type; }
        public SchemaType getTopLevelType() { return topLevelType; }
        public void setTopLevelElement(StructuredQName name) { topLevelElement = name; }
        public StructuredQName getTopLevelElement() { return topLevelElement; }
        public void setSpaceStrippingRule(SpaceStrippingRule rule) { spaceStrippingRule = rule; }
        public SpaceStrippingRule getSpaceStrippingRule() { return spaceStrippingRule; }
        public void setValidationParams(ValidationParams @params) { validationParams = @params; }
        public ValidationParams getValidationParams() { return validationParams; }
        public void setInvalidityHandler(InvalidityHandler handler) { invalidityHandler = handler; }
        public InvalidityHandler getInvalidityHandler() { return invalidityHandler; }
        public void setErrorReporter(ErrorReporter reporter) { errorReporter = reporter; }
        public ErrorReporter getErrorReporter() { return errorReporter; }
        public void setExpandAttributeDefaults(bool expand) { expandAttributeDefaults = expand; }
        public bool isExpandAttributeDefaults() { return expandAttributeDefaults; }
        public void setCheckEntityReferences(bool check) { checkEntityReferences = check; }
        public bool isCheckEntityReferences() { return checkEntityReferences; }
        public void setUseXsiSchemaLocation(bool use) { useXsiSchemaLocation = use; }
        public bool isUseXsiSchemaLocation() { return useXsiSchemaLocation; }
        public void setContinueAfterValidationErrors(bool keepGoing) { continueAfterValidationErrors = keepGoing; }
        public bool isContinueAfterValidationErrors() { return continueAfterValidationErrors; }
        public bool isPleaseCloseAfterUse() { return pleaseCloseAfterUse; }
        public int getValidationErrorLimit() { return validationErrorLimit; }
        public void setApplicableAccumulators(ICollection<Accumulator> accumulators) { applicableAccumulators = accumulators; }
    }
}
