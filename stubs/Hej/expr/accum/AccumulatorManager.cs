// Plain stand-in for the core engine's AccumulatorManager class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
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

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for the holder of accumulator values, per document and accumulator.</summary>
    public class AccumulatorManager
    {
        private readonly Dictionary<TreeInfo, Dictionary<Accumulator, IAccumulatorData>> data =
            new Dictionary<TreeInfo, Dictionary<Accumulator, IAccumulatorData>>();

        public void addAccumulatorData(TreeInfo doc, Accumulator acc, IAccumulatorData accData)
        {
            Dictionary<Accumulator, IAccumulatorData> map;
            if (!data.TryGetValue(doc, out map))
            {
                map = new Dictionary<Accumulator, IAccumulatorData>();
                data[doc] = map;
            }
            map[acc] = accData;
        }
    }
}
