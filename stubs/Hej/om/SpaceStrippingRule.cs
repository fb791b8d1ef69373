// Plain stand-in for the core engine's SpaceStrippingRule interface: says which whitespace text nodes a parse should strip.
using Saxon.Hej.@event;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    public interface SpaceStrippingRule
    {
        /// <summary>Stripper.ALWAYS_PRESERVE, Stripper.ALWAYS_STRIP or Stripper.STRIP_DEFAULT for an element.</summary>
        int isSpacePreserving(NodeName name, SchemaType type);

        /// <summary>Writes the rule into an exported (compiled) package.</summary>
        void export(ExpressionPresenter presenter);

        /// <summary>A pipeline step that applies this rule to the events passed on to next.</summary>
        ProxyReceiver makeStripper(Receiver next) => new Stripper(this, next);
    }
}
