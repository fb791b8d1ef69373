// Plain stand-in for the core engine's NoElementsSpaceStrippingRule: a SpaceStrippingRule.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>No element has whitespace-only text nodes stripped (the default).</summary>
    public sealed class NoElementsSpaceStrippingRule : SpaceStrippingRule
    {
        private static readonly NoElementsSpaceStrippingRule THE_INSTANCE = new NoElementsSpaceStrippingRule();

        private NoElementsSpaceStrippingRule()
        {
        }

        public static NoElementsSpaceStrippingRule getInstance()
        {
            return THE_INSTANCE;
        }

        public int isSpacePreserving(NodeName name, SchemaType type)
        {
            return Stripper.ALWAYS_PRESERVE;
        }

        /// <summary>
        /// Throws in this stub, where the core engine's rule writes a short marker element to the
        /// presenter.
        /// </summary>
        public void export(ExpressionPresenter presenter)
        {
            throw new NotSupportedException("Exporting a space-stripping rule to a compiled package: needs the full engine, which this stand-in does not contain");
        }
    }
}
