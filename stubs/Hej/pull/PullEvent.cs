// Plain stand-in for the core engine's pull events (what PullProvider.next() reports).
namespace Saxon.Hej.pull
{
    /// <summary>The kinds of event a pull provider delivers.</summary>
    public enum PullEvent
    {
        START_DOCUMENT,
        END_DOCUMENT,
        START_ELEMENT,
        END_ELEMENT,
        TEXT,
        COMMENT,
        PROCESSING_INSTRUCTION,
        END_OF_INPUT
    }
}
