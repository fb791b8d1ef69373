// Plain stand-in for the core engine's Sequence interface: only the members that src/ calls.
namespace Saxon.Hej.om
{
    /// <summary>A value of the data model: a sequence of items, possibly evaluated lazily.</summary>
    public interface Sequence
    {
        Item head();

        SequenceIterator iterate();

        GroundedValue materialize() => SequenceTool.toGroundedValue(iterate());

        Sequence makeRepeatable() => materialize();
    }
}
