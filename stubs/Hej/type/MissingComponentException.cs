// Plain stand-in for the core engine's MissingComponentException: only the members that src/ uses.
using System;

namespace Saxon.Hej.type
{
    /// <summary>Thrown when a schema component that is referenced cannot be found.</summary>
    public abstract class MissingComponentException : Exception
    {
        protected MissingComponentException(string message) : base(message)
        {
        }

        public virtual string getMessage()
        {
            return Message;
        }
    }
}
