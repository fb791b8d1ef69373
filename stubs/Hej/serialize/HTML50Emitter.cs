// Plain stand-in for the core engine's HTML50Emitter: only the members that src/ calls.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes events as HTML5.</summary>
    public class HTML50Emitter : HTMLEmitter
    {
        public HTML50Emitter() { }
    }
}
