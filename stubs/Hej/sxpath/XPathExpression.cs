// Plain stand-in for the core engine's XPathExpression (a compiled free-standing XPath expression): only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Hej.sxpath
{
    /// <summary>A compiled free-standing XPath expression. Evaluating it is engine work.</summary>
    public class XPathExpression
    {
        private readonly Expression expression;

        /// <summary>The expression in its compiled form.</summary>
        public Expression getInternalExpression()
        {
            return expression;
        }

        public XPathDynamicContext createDynamicContext()
        {
            throw new NotSupportedException("XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public XPathDynamicContext createDynamicContext(Controller controller, Item contextItem)
        {
            throw new NotSupportedException("XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public SequenceIterator iterate(XPathDynamicContext context)
        {
            throw new NotSupportedException("XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public Item evaluateSingle(XPathDynamicContext context)
        {
            throw new NotSupportedException("XPath evaluation: needs the full engine, which this stand-in does not contain");
        }

        public bool effectiveBooleanValue(XPathDynamicContext context)
        {
            throw new NotSupportedException("XPath evaluation: needs the full engine, which this stand-in does not contain");
        }
    }
}
