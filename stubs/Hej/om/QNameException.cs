// Plain stand-in for the core engine's QNameException: thrown when a string is not a valid lexical QName.
using System;

namespace Saxon.Hej.om
{
    public class QNameException : Exception
    {
        public QNameException(string message) : base(message)
        {
        }
    }
}
