// Plain stand-in for the core engine's IAccumulatorData interface: only the members that src/ uses.
using Saxon.Hej.om;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.expr.accum
{
    /// <summary>Stand-in for the values of one accumulator for the nodes of one document.</summary>
    public interface IAccumulatorData
    {
    }
}
