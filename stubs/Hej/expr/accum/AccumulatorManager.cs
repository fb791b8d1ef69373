// Plain stand-in for the core engine's AccumulatorManager class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.om;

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
