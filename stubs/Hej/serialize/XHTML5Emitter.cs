// Plain stand-in for the core engine's XHTML5Emitter: only the members that src/ calls.
namespace Saxon.Hej.serialize
{
    /// <summary>Writes events as XHTML5: XML syntax, with empty elements written as &lt;x /&gt;.</summary>
    public class XHTML5Emitter : XMLEmitter
    {
        public XHTML5Emitter() { }

        protected override string emptyElementTagCloser(string name) { return " />"; }
    }
}
