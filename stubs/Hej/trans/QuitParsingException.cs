// Plain stand-in for the core engine's QuitParsingException: only the members that src/ calls.

namespace Saxon.Hej.trans
{
    /// <summary>Thrown to stop parsing early once the wanted information has been found.</summary>
    public class QuitParsingException : XPathException
    {
        private readonly bool notify;

        public QuitParsingException(bool notifiedByConsumer) : base("No more input required")
        {
            notify = notifiedByConsumer;
        }

    }
}
