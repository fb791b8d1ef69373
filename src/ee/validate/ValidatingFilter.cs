using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Base of the filters in a validation pipeline. It holds the validation context shared by the
    /// whole pipeline and the identity-constraint checker, and reports validation failures to the
    /// context's invalidity handler. The count of failures is kept by the validation context, so
    /// that reportIfInvalid at the end of the document can tell whether any stage found the
    /// document invalid.
    /// </summary>
    public abstract class ValidatingFilter : ProxyReceiver
    {
        private ValidationContext validationContext;
        private ConstraintChecker constraintChecker;

        /// <summary>Set once an error has been reported against the element being validated.</summary>
        protected internal bool locallyInvalid;

        protected ValidatingFilter(Receiver next) : base(next)
        {
        }

        public virtual void setValidationContext(ValidationContext context)
        {
            validationContext = context;
        }

        public ValidationContext getValidationContext()
        {
            return validationContext;
        }

        public void setConstraintChecker(ConstraintChecker checker)
        {
            constraintChecker = checker;
        }

        /// <summary>
        /// The identity-constraint checker: the one set on this filter, else the one of the
        /// validation context.
        /// </summary>
        public ConstraintChecker getConstraintChecker()
        {
            if (constraintChecker == null && validationContext != null)
            {
                return validationContext.getConstraintChecker();
            }
            return constraintChecker;
        }

        /// <summary>The stage of the pipeline that tracks inheritable attributes, from the validation context.</summary>
        public AttributeInheritor getAttributeInheritor()
        {
            return validationContext == null ? null : validationContext.getAttributeInheritor();
        }

        /// <summary>
        /// Report a validation failure at the given location. The failure goes to the invalidity
        /// handler of the validation context (with the context's error code, if any); if there is
        /// no handler it is thrown at once. Once the context's error limit is reached, validation
        /// is abandoned with a ValidationException.
        /// </summary>
        /// <param name="failure">the failure</param>
        /// <param name="isLocal">true if the failure concerns the element being validated itself (a
        /// validator that then stops checking the element's content records that on its own)</param>
        /// <param name="location">where the failure was found (may be null)</param>
        public void reportValidationError(ValidationFailure failure, bool isLocal, Location location)
        {
            if (failure == null)
            {
                return;
            }
            if (location != null && failure.getLocator() == null)
            {
                failure.setLocator(location.saveLocation());
            }
            // The path of the element being validated, from the path maintainer of the pipeline.
            if (failure.getPath() == null &&
                getPipelineConfiguration()?.getComponent("net.sf.saxon.event.PathMaintainer") is PathMaintainer paths)
            {
                failure.setPath(paths.getAbsolutePath());
            }
            ValidationContext vc = validationContext;
            if (vc != null && vc.getErrorCode() != null && failure.getErrorCode() == null)
            {
                failure.setErrorCode(vc.getErrorCode());
            }
            InvalidityHandler handler = vc == null ? null : vc.getInvalidityHandler();
            if (handler == null)
            {
                throw failure.makeException();
            }
            int count = vc == null ? 1 : vc.countFailure();
            handler.reportInvalidity(failure);
            int limit = vc == null ? 0 : vc.getErrorLimit();
            if (limit > 0 && count >= limit)
            {
                ValidationFailure stop = new ValidationFailure(
                    "Validation abandoned after " + count + " error" + (count == 1 ? "" : "s"));
                if (vc.getErrorCode() != null)
                {
                    stop.setErrorCode(vc.getErrorCode());
                }
                ValidationException ex = stop.makeException();
                throw ex;
            }
        }

        /// <summary>Report a failure that is not tied to the current element.</summary>
        public void reportValidationError(ValidationFailure failure, Location location)
        {
            reportValidationError(failure, false, location);
        }

        /// <summary>
        /// If any failure has been reported in this validation episode, throw a
        /// ValidationException saying that the document is invalid (marked as already reported,
        /// since the failures themselves went to the invalidity handler).
        /// </summary>
        protected internal void reportIfInvalid()
        {
            ValidationContext vc = validationContext;
            if (vc == null)
            {
                return;
            }
            int count = vc.takeFailureCount();
            if (count > 0)
            {
                ValidationFailure failure = new ValidationFailure(
                    "One or more validation errors were reported (" + count + " in all)");
                if (vc.getErrorCode() != null)
                {
                    failure.setErrorCode(vc.getErrorCode());
                }
                ValidationException ex = failure.makeException();
                throw ex;
            }
        }
    }
}
