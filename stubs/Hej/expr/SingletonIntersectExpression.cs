// Plain stand-in for the core engine's SingletonIntersectExpression class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for an intersect whose first operand is a single node.</summary>
    public class SingletonIntersectExpression : VennExpression
    {
        public SingletonIntersectExpression(Expression p1, int op, Expression p2) : base(p1, op, p2)
        {
        }

        /// <summary>True if the iterator delivers the given node (compared by identity).</summary>
        public static bool containsNode(SequenceIterator iter, NodeInfo node)
        {
            Item n;
            while ((n = iter.next()) != null)
            {
                if (n.Equals(node))
                {
                    iter.close();
                    return true;
                }
            }
            return false;
        }
    }
}
