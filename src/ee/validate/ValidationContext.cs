using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The state shared by the validators of one validation episode: the conversion rules, the
    /// invalidity handler and error limit, the controller, the identity-constraint checker, the
    /// attribute inheritor, the xsi:type in force, the error code to use and the count of failures
    /// reported so far.
    /// </summary>
    public class ValidationContext : ConversionRules
    {
        private Controller controller;
        private InvalidityHandler invalidityHandler;
        private int errorLimit;
        private string errorCode;
        private Location initiatingLocation;
        private ValidationParams validationParams;
        private ConstraintChecker constraintChecker;
        private AttributeInheritor attributeInheritor;
        private AssertionTreeBuilder assertionTreeBuilder;
        private SchemaType xsiType;
        private int failureCount;

        /// <summary>A context whose conversion rules are a copy of the given ones.</summary>
        public ValidationContext(ConversionRules rules)
        {
            rules.copyTo(this);
        }

        public override ConversionRules copy()
        {
            ValidationContext c = new ValidationContext(this);
            c.controller = controller;
            c.invalidityHandler = invalidityHandler;
            c.errorLimit = errorLimit;
            c.errorCode = errorCode;
            c.initiatingLocation = initiatingLocation;
            c.validationParams = validationParams;
            c.constraintChecker = constraintChecker;
            c.attributeInheritor = attributeInheritor;
            c.assertionTreeBuilder = assertionTreeBuilder;
            c.xsiType = xsiType;
            return c;
        }

        public void setController(Controller controller) => this.controller = controller;
        public Controller getController() => controller;
        public void setInvalidityHandler(InvalidityHandler handler) => invalidityHandler = handler;
        public InvalidityHandler getInvalidityHandler() => invalidityHandler;
        public void setErrorLimit(int limit) => errorLimit = limit;
        public int getErrorLimit() => errorLimit;
        public void setErrorCode(string code) => errorCode = code;
        public string getErrorCode() => errorCode;
        public void setInitiatingLocation(Location location) => initiatingLocation = location;
        public void setValidationParams(ValidationParams @params) => validationParams = @params;
        public ValidationParams getValidationParams() => validationParams;
        public bool hasValidationParams() => validationParams != null;
        public void setConstraintChecker(ConstraintChecker checker) => constraintChecker = checker;
        public ConstraintChecker getConstraintChecker() => constraintChecker;
        public void setAttributeInheritor(AttributeInheritor inheritor) => attributeInheritor = inheritor;
        public AttributeInheritor getAttributeInheritor() => attributeInheritor;
        public void setAssertionTreeBuilder(AssertionTreeBuilder builder) => assertionTreeBuilder = builder;
        public void setXSIType(SchemaType type) => xsiType = type;
        public SchemaType getXSIType() => xsiType;

        /// <summary>Counts one more reported failure and returns the count so far.</summary>
        public int countFailure()
        {
            lock (this)
            {
                return ++failureCount;
            }
        }

        /// <summary>The count of failures reported so far, which starts again at zero.</summary>
        public int takeFailureCount()
        {
            lock (this)
            {
                int count = failureCount;
                failureCount = 0;
                return count;
            }
        }

        /// <summary>Starts reporting invalidities for a document.</summary>
        public void startValidation(string systemId)
        {
            invalidityHandler?.startReporting(systemId);
        }
    }
}
