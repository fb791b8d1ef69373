// Plain stand-in for the core engine's Mode: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans.rules;

namespace Saxon.Hej.trans
{
    /// <summary>An XSLT mode: a named set of template rules used by apply-templates.</summary>
    public abstract class Mode : Actor
    {
        /// <summary>The name used for the unnamed (default) mode.</summary>
        public static readonly StructuredQName UNNAMED_MODE_NAME = new StructuredQName("xsl", NamespaceConstant.XSLT, "unnamed");

        protected internal StructuredQName modeName;
        private bool streamable;
        private Component declaringComponent;

        protected Mode(StructuredQName modeName)
        {
            this.modeName = modeName;
        }

        public override SymbolicName getSymbolicName()
        {
            return new SymbolicName(StandardNames.XSL_MODE, modeName);
        }

        private ISet<Accumulator> accumulators;

        /// <summary>The accumulators the mode declares it uses (xsl:mode/@use-accumulators), or null if none are declared.</summary>
        public ISet<Accumulator> getAccumulators()
        {
            return accumulators;
        }

        public StructuredQName getStructuredQName()
        {
            return modeName;
        }

        public StructuredQName getModeName()
        {
            return modeName;
        }

        public bool isDeclaredStreamable()
        {
            return streamable;
        }

        public void setStreamable(bool streamable)
        {
            this.streamable = streamable;
        }

        public Component getDeclaringComponent()
        {
            return declaringComponent;
        }

        /// <summary>The rule to apply to an item, or null if none matches (the built-in rules then apply).</summary>
        public abstract Rule getRule(Item item, XPathContext context);

        /// <summary>The best rule for an item among rules with import precedence from min to max (for xsl:apply-imports), or null.</summary>
        public abstract Rule getRule(Item item, int min, int max, XPathContext context);

        public abstract BuiltInRuleSet getBuiltInRuleSet();
    }
}
