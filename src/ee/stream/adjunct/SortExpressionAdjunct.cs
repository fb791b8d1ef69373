namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a sort expression: all the items of the streamed input must be read before the first sorted item is known, so the result is grounded. The items arrive through the default (buffering) feed, and are sorted at the end.
    /// </summary>
    public class SortExpressionAdjunct : ParentConstructorAdjunct
    {
    }
}
