// Plain stand-in for the core engine's GlobalContextRequirement class: only the members that src/ uses.
using System;
using Saxon.Hej.trace;
using Saxon.Hej.type;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for what a stylesheet or query requires of the global context item.</summary>
    public class GlobalContextRequirement
    {
        private ItemType requiredItemType = AnyItemType.getInstance();

        public ItemType getRequiredItemType()
        {
            return requiredItemType;
        }

        public void export(ExpressionPresenter @out)
        {
            throw new NotSupportedException("GlobalContextRequirement.export: needs the full engine, which this stand-in does not contain");
        }
    }
}
