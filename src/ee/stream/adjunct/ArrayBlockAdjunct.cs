namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for an array constructor with streamed members: the members are gathered into a new array, which is grounded. The members arrive through the default (buffering) feed.
    /// </summary>
    public class ArrayBlockAdjunct : ParentConstructorAdjunct
    {
    }
}
