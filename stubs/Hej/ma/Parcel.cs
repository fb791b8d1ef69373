// Plain stand-in for the core engine's Parcel: only the members that src/ uses.
using Saxon.Hej.ma.map;
using Saxon.Hej.value;

namespace Saxon.Hej.ma
{
    /// <summary>A parcel: a sequence wrapped as a single item (a map with the one entry "value").</summary>
    public static class Parcel
    {
        /// <summary>The type of a parcel: record(value as item()*).</summary>
        public static readonly RecordTest TYPE = new RecordTest(
            new[] { "value" }, new[] { SequenceType.ANY_SEQUENCE }, new string[0], false);
    }
}
