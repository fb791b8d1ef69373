using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for a call on a user-defined function declared streamability="absorbing": the
    /// function reads the whole of the nodes in its first argument, so the result is grounded, and
    /// the first argument must be striding (or grounded); the other arguments must be grounded and
    /// motionless. The argument is read through the default (buffering) feed.
    /// </summary>
    public class AbsorbingFunctionCallAdjunct : DeclaredStreamabilityCallAdjunct
    {
        protected override string getFunctionKind()
        {
            return "an absorbing function";
        }

        protected override PostureAndSweep fromFirstArgument(PostureAndSweep arg0, IList<string> reasons)
        {
            return requireStridingOrGrounded(arg0, Posture.GROUNDED, reasons);
        }
    }
}
