// Plain stand-in for the core engine's IntToIntArrayMap: an IntToIntMap meant for small maps; here the same as IntToIntHashMap.
namespace Saxon.Hej.z
{
    /// <summary>Maps int to int; absent keys give the default value, int.MaxValue.</summary>
    public class IntToIntArrayMap : IntToIntHashMap
    {
        public IntToIntArrayMap(int capacity) : base(capacity)
        {
        }
    }
}
