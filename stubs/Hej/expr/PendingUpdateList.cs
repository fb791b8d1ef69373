// Plain stand-in for the core engine's PendingUpdateList interface: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the pending update list of XQuery Update.</summary>
    public interface PendingUpdateList
    {
        void apply(XPathContext context, int validationMode);
        ISet<MutableNodeInfo> getAffectedTrees();
    }
}
