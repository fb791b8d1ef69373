// Plain stand-in for the core engine's ValidationParams: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.lib
{
    /// <summary>The values of the schema parameters (xsl:param-like declarations in a schema) used for one validation.</summary>
    public class ValidationParams : Dictionary<StructuredQName, Sequence>
    {
        /// <summary>Binds the declared schema parameters to their values in a dynamic context (for evaluating assertions).</summary>
        public static void setValidationParams(IDictionary<StructuredQName, Saxon.Hej.sxpath.XPathVariable> declaredParams,
                                               ValidationParams actualParams, Saxon.Hej.sxpath.XPathDynamicContext context)
        {
            throw new System.NotSupportedException("Binding schema parameters for assertions: needs the full engine, which this stand-in does not contain");
        }
    }
}
