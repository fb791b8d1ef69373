namespace Saxon.Eej.ee.stream.watch
{
    /// <summary>
    /// Handed to a watch (and its feeds) when it is opened. A feed that needs no more input calls
    /// terminate(); the watch manager then drops the watch, and may stop reading the input when no
    /// watch is left.
    /// </summary>
    public class Terminator
    {
        private bool terminated;

        public void terminate()
        {
            terminated = true;
        }

        public bool isTerminated()
        {
            return terminated;
        }
    }
}
