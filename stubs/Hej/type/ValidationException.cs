// Plain stand-in for the core engine's ValidationException: only the members that src/ uses.
using Saxon.Hej.trans;

namespace Saxon.Hej.type
{
    /// <summary>The exception thrown when a document or value is found invalid; it carries the ValidationFailure.</summary>
    public class ValidationException : XPathException
    {
        private readonly ValidationFailure failure;

        public ValidationException(ValidationFailure failure) : base(failure.getMessage())
        {
            this.failure = failure;
            setErrorCodeQName(failure.getErrorCodeQName());
            setLocation(failure);
        }

        /// <summary>Wraps another error as a validation error, keeping its message, code and location.</summary>
        public ValidationException(XPathException cause) : base(cause.getMessage(), cause)
        {
            failure = new ValidationFailure(cause.getMessage());
            failure.setErrorCodeQName(cause.getErrorCodeQName());
            failure.setSourceLocator(cause.getLocator());
            setErrorCodeQName(cause.getErrorCodeQName());
            setLocation(cause.getLocator());
        }

        public ValidationFailure getValidationFailure()
        {
            return failure;
        }
    }
}
