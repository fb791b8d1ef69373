// Plain stand-in for the core engine's CustomSet class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for a set whose members are compared with a given equality matcher.</summary>
    public class CustomSet<T>
    {
        private readonly HashSet<T> members;

        public CustomSet(IEqualityComparer<T> matcher)
        {
            members = new HashSet<T>(matcher);
        }

        /// <summary>Adds the value; false if an equal value was already there.</summary>
        public bool add(T value)
        {
            return members.Add(value);
        }
    }
}
