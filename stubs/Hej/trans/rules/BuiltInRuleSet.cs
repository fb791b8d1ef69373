// Plain stand-in for the core engine's BuiltInRuleSet interface: only the members that src/ calls.
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.s9api;

namespace Saxon.Hej.trans.rules
{
    /// <summary>The built-in template rules a mode applies when no rule of its own matches.</summary>
    public interface BuiltInRuleSet
    {
        void process(Item item, ParameterSet parameters, ParameterSet tunnelParams, Outputter output,
                     XPathContext context, Location locationId);
    }
}
