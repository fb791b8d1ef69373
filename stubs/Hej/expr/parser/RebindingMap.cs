// Plain stand-in for the core engine's RebindingMap class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the map from old bindings to new ones used when an expression is copied.</summary>
    public class RebindingMap
    {
        private readonly Dictionary<Binding, Binding> map = new Dictionary<Binding, Binding>();

        public void put(Binding oldBinding, Binding newBinding)
        {
            map[oldBinding] = newBinding;
        }

        public Binding get(Binding oldBinding)
        {
            Binding b;
            return oldBinding != null && map.TryGetValue(oldBinding, out b) ? b : null;
        }
    }
}
