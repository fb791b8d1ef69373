// Plain stand-in for the core engine's Genre: only the values that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>The broad kind of an item (atomic value, node, function, map, array, external object); ANY, FUNCTION, MAP and ARRAY are the genres of the stand-in item types.</summary>
    public enum Genre
    {
        ANY, ATOMIC, NODE, FUNCTION, MAP, ARRAY, EXTERNAL
    }
}
