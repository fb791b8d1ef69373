// Plain stand-in for the core engine's function that wraps a sequence as a parcel: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The function that wraps a sequence as a parcel.</summary>
    public class ParcelFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("parcel(): needs the full engine, which this stand-in does not contain");
        }
    }
}
