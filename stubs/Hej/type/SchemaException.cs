// Plain stand-in for the core engine's SchemaException: only the members that src/ uses.
using System;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Hej.type
{
    /// <summary>An error found in a schema (a static error of schema processing).</summary>
    public class SchemaException : XPathException
    {
        public SchemaException(string message) : base(message)
        {
        }

        public SchemaException(Exception cause) : base(cause)
        {
        }

        public SchemaException(string message, Location locator) : base(message)
        {
            setLocator(locator);
        }

        /// <summary>The underlying cause, if any.</summary>
        public Exception getException()
        {
            return InnerException;
        }
    }
}
