// Plain stand-in for the core engine's TinyNodeImpl: only the members that src/ calls.
using System;

namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// A node of the compact array-based tree. That tree is not part of this stand-in (TinyBuilder
    /// builds a linked tree), so no instance of this class is ever made.
    /// </summary>
    public abstract class TinyNodeImpl
    {
        /// <summary>The number of the node within its tree.</summary>
        public virtual int getNodeNumber()
        {
            throw new NotSupportedException("TinyNodeImpl.getNodeNumber: the compact tree needs the full engine, which this stand-in does not contain");
        }
    }
}
