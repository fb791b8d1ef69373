// Plain stand-in for the core engine's TinyAttributeImpl: only the members that src/ calls.
using System;

namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// An attribute node of the compact array-based tree. That tree is not part of this stand-in,
    /// so no instance of this class is ever made.
    /// </summary>
    public abstract class TinyAttributeImpl
    {
        /// <summary>True if the attribute was added from a schema default rather than present in the source.</summary>
        public virtual bool isDefaultedAttribute()
        {
            throw new NotSupportedException("TinyAttributeImpl.isDefaultedAttribute: the compact tree needs the full engine, which this stand-in does not contain");
        }
    }
}
