// Plain stand-in for the core engine's XPathEvaluator: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.sxpath
{
    /// <summary>Compiles free-standing XPath expressions against a static context. Compiling XPath is engine work.</summary>
    public class XPathEvaluator
    {
        private readonly Configuration config;
        private XPathStaticContext staticContext;

        public XPathEvaluator(Configuration config)
        {
            this.config = config;
            staticContext = new IndependentContext(config);
        }

        public XPathStaticContext getStaticContext()
        {
            return staticContext;
        }

        public void setStaticContext(XPathStaticContext context)
        {
            staticContext = context;
        }

        /// <summary>Compile an expression.</summary>
        public XPathExpression createExpression(string expression)
        {
            throw new NotSupportedException("XPath compilation: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>A hook applied to each compiled expression after optimization; by default it changes nothing.</summary>
        protected internal virtual Expression postProcess(Expression exp, ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {
            return exp;
        }
    }
}
