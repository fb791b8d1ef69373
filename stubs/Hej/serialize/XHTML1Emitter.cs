// Plain stand-in for the core engine's XHTML1Emitter: only the members that src/ calls.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes events as XHTML 1: XML syntax, with empty elements written as &lt;x /&gt;.</summary>
    public class XHTML1Emitter : XMLEmitter
    {
        public XHTML1Emitter() { }

        protected override string emptyElementTagCloser(string name) { return " />"; }
    }
}
