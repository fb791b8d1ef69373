// Plain stand-in for the core engine's RebindingMap class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the map from old bindings to new ones used when an expression is copied.</summary>
    public class RebindingMap
    {
        private readonly Dictionary<Binding, Binding> map = new Dictionary<Binding, Binding>();

        public Binding get(Binding oldBinding)
        {
            Binding b;
            return oldBinding != null && map.TryGetValue(oldBinding, out b) ? b : null;
        }
    }
}
