// Plain stand-in for the core engine's HTML40Emitter: only the members that src/ calls.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes events as HTML 4.01.</summary>
    public class HTML40Emitter : HTMLEmitter
    {
        public HTML40Emitter() { }
    }
}
