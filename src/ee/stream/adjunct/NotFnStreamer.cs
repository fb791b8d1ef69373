namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for fn:not(): the negated effective boolean value of the streamed argument,
    /// computed as for fn:boolean().
    /// </summary>
    public class NotFnStreamer : BooleanFnStreamer
    {
        protected internal override bool isNegated()
        {
            return true;
        }
    }
}
