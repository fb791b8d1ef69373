// Plain stand-in for the core engine's IgnorableSpaceStrippingRule: a SpaceStrippingRule.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>Whitespace-only text is stripped where the schema type makes it ignorable (element-only content).</summary>
    public sealed class IgnorableSpaceStrippingRule : SpaceStrippingRule
    {
        private static readonly IgnorableSpaceStrippingRule THE_INSTANCE = new IgnorableSpaceStrippingRule();

        private IgnorableSpaceStrippingRule()
        {
        }

        public static IgnorableSpaceStrippingRule getInstance()
        {
            return THE_INSTANCE;
        }

        public int isSpacePreserving(NodeName name, SchemaType type)
        {
            return type is ComplexType ct && !ct.isSimpleContent() && !ct.isMixedContent() ? Stripper.ALWAYS_STRIP : Stripper.ALWAYS_PRESERVE;
        }

        public void export(ExpressionPresenter presenter)
        {
            throw new NotSupportedException("Exporting a space-stripping rule to a compiled package: needs the full engine, which this stand-in does not contain");
        }
    }
}
