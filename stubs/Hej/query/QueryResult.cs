// Plain stand-in for the core engine's QueryResult helpers: only the members that src/ uses.
using System;
using Saxon.Hej.om;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.query
{
    /// <summary>Helpers to serialize the result of a query.</summary>
    public static class QueryResult
    {
        /// <summary>Wrap a sequence as a document that holds a representation of each item.</summary>
        public static NodeInfo wrap(SequenceIterator iterator, Configuration config)
        {
            throw new NotSupportedException("wrapping a query result: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Serialize a node to a destination with the given output properties.</summary>
        public static void serialize(NodeInfo node, Result destination, Properties outputProperties)
        {
            throw new NotSupportedException("serialization of a query result: needs the full engine, which this stand-in does not contain");
        }
    }
}
