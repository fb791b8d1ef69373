/*
 * Builds a map of the components of a URI: the string value of the first argument's first item is
 * handed to Parts.uriComponents, whose map is returned unchanged.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.functions.extfn
{
	/// <summary>
	/// Implementation of analyze-uri# extension function
	/// </summary>

	public class AnalyzeUri : SystemFunction
    {
        public override MapItem call(XPathContext context, Sequence[] arguments)
        {
            String uri = arguments[0].head().getStringValue();
            return Parts.uriComponents(uri);
        }
    }
}
