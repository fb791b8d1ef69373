// Plain stand-in for the core engine's AllElementsSpaceStrippingRule: a SpaceStrippingRule.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>Every element has whitespace-only text nodes stripped.</summary>
    public sealed class AllElementsSpaceStrippingRule : SpaceStrippingRule
    {
        private static readonly AllElementsSpaceStrippingRule THE_INSTANCE = new AllElementsSpaceStrippingRule();

        private AllElementsSpaceStrippingRule()
        {
        }

        public static AllElementsSpaceStrippingRule getInstance()
        {
            return THE_INSTANCE;
        }

        public int isSpacePreserving(NodeName name, SchemaType type)
        {
            return Stripper.ALWAYS_STRIP;
        }

        public void export(ExpressionPresenter presenter)
        {
            // This stub throws here. The full engine instead writes the rule to the presenter.
            throw new NotSupportedException("Exporting a space-stripping rule to a compiled package: needs the full engine, which this stand-in does not contain");
        }
    }
}
