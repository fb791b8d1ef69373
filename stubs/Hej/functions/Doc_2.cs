// Plain stand-in for the core engine's two-argument doc function (doc with an options map): only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>doc() with an options map. The option names it accepts belong to the engine, so none are declared here.</summary>
    public class Doc_2 : SystemFunction
    {
        public static OptionsParameter makeOptionsParameter()
        {
            return new OptionsParameter();
        }

        /// <summary>Turn processed options into parse options.</summary>
        public static ParseOptions setParseOptions(RetainedStaticContext rsc, IDictionary<string, Sequence> checkedOptions, XPathContext context)
        {
            throw new NotSupportedException("parse options of doc(): needs the full engine, which this stand-in does not contain");
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            throw new NotSupportedException("doc(): needs the full engine, which this stand-in does not contain");
        }
    }
}
