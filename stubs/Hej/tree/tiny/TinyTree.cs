// Plain stand-in for the core engine's TinyTree: only the members that src/ calls.
using System;
using Saxon.Hej.type;

namespace Saxon.Hej.tree.tiny
{
    /// <summary>
    /// The compact array-based tree. It is not part of this stand-in (TinyBuilder builds a linked
    /// tree), so no instance of this class is ever made.
    /// </summary>
    public abstract class TinyTree : NodeVectorTree
    {
        public virtual bool isTyped()
        {
            throw new NotSupportedException("TinyTree.isTyped: the compact tree needs the full engine, which this stand-in does not contain");
        }

        public virtual byte[] getNodeKindArray()
        {
            throw new NotSupportedException("TinyTree.getNodeKindArray: the compact tree needs the full engine, which this stand-in does not contain");
        }

        public virtual int[] getNameCodeArray()
        {
            throw new NotSupportedException("TinyTree.getNameCodeArray: the compact tree needs the full engine, which this stand-in does not contain");
        }

        public virtual bool isNilled(int nodeNr)
        {
            throw new NotSupportedException("TinyTree.isNilled: the compact tree needs the full engine, which this stand-in does not contain");
        }

        public virtual SchemaType getSchemaType(int nodeNr)
        {
            throw new NotSupportedException("TinyTree.getSchemaType: the compact tree needs the full engine, which this stand-in does not contain");
        }
    }
}
