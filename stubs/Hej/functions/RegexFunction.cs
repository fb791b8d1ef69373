// Plain stand-in for the core engine's base of functions that use a regular expression: only the members that src/ uses.
using System;
using Saxon.Hej.regex;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>Base of functions that take a regular expression and flags as arguments.</summary>
    public abstract class RegexFunction : SystemFunction
    {
        /// <summary>Whether the regular expression may match a zero-length string.</summary>
        protected internal virtual bool allowRegexMatchingEmptyString()
        {
            return true;
        }

        /// <summary>Compile the regular expression given by the arguments (pattern, then flags).</summary>
        protected RegularExpression getRegularExpression(Sequence[] args)
        {
            throw new NotSupportedException("regular expression compilation: needs the full engine, which this stand-in does not contain");
        }
    }
}
