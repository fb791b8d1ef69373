using Saxon.Hej.@event;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The stage of an XSD 1.1 validation pipeline at which trees for assertions are to be
    /// taken. The validators of this layer evaluate no assertions on complex types, so no tree is
    /// needed: the stage passes every event on to its destination unchanged (so the option saying
    /// whether assertions may see comments has nothing to act on).
    /// </summary>
    public class AssertionTreeBuilder : ProxyReceiver
    {
        public AssertionTreeBuilder(Receiver destination, bool showComments) : base(destination)
        {
        }
    }
}
