// Plain stand-in for the core engine's fn:collection function: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>fn:collection.</summary>
    public class CollectionFn : SystemFunction
    {
        /// <summary>A URI that names the empty collection.</summary>
        public const string EMPTY_COLLECTION_URI = "urn:x-empty-collection";

        /// <summary>The empty collection.</summary>
        public static ResourceCollection EMPTY_COLLECTION
        {
            get { throw new NotSupportedException("empty resource collection: needs the full engine, which this stand-in does not contain"); }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("fn:collection(): needs the full engine, which this stand-in does not contain");
        }
    }
}
