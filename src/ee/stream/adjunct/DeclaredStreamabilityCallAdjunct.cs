using System.Collections.Generic;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Shared part of the streaming adjuncts for calls on user-defined functions with a declared
    /// streamability (absorbing, ascent, filter, shallow-descent): only the first argument may be
    /// streamed, every other argument must be grounded and motionless, and the posture and sweep of
    /// the call follow from those of the first argument in a way each kind decides.
    /// </summary>
    public abstract class DeclaredStreamabilityCallAdjunct : StreamingAdjunct
    {
        /// <summary>The kind of function with its article, as used in reasons, e.g. "an ascent function".</summary>
        protected abstract string getFunctionKind();

        /// <summary>The posture and sweep of the call, given those of its first argument.</summary>
        protected abstract PostureAndSweep fromFirstArgument(PostureAndSweep arg0, IList<string> reasons);

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            UserFunctionCall call = (UserFunctionCall)getExpression();
            PostureAndSweep arg0 = Streamability.getStreamability(call.getArg(0), contextInfo, reasons);
            for (int i = 1; i < call.getArity(); i++)
            {
                if (!PostureAndSweep.GROUNDED_AND_MOTIONLESS.Equals(Streamability.getStreamability(call.getArg(i), contextInfo, reasons)))
                {
                    if (reasons != null)
                    {
                        reasons.Add("The arguments after the first in a call on " + getFunctionKind() + " must be grounded and motionless");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                }
            }
            return fromFirstArgument(arg0, reasons);
        }

        /// <summary>
        /// The values of the arguments after the first, evaluated once (in a feed, when it opens),
        /// in an array whose first slot is left for the item of the streamed first argument.
        /// </summary>
        protected static Sequence[] evaluateOtherArguments(UserFunctionCall call, XPathContext context)
        {
            Sequence[] args = new Sequence[call.getArity()];
            for (int i = 1; i < args.Length; i++)
            {
                args[i] = SequenceExtent.from(call.getArg(i).iterate(context));
            }
            return args;
        }

        /// <summary>
        /// For a function whose first argument must be striding or grounded: a grounded argument
        /// gives a grounded call, a striding one gives <paramref name="stridingResult"/> with a
        /// consuming sweep, anything else makes the call free-ranging.
        /// </summary>
        protected PostureAndSweep requireStridingOrGrounded(PostureAndSweep arg0, Posture stridingResult, IList<string> reasons)
        {
            switch (arg0.getPosture())
            {
                case Posture.GROUNDED:
                    return arg0;
                case Posture.STRIDING:
                    return new PostureAndSweep(stridingResult, Sweep.CONSUMING);
                default:
                    if (reasons != null)
                    {
                        reasons.Add("The first argument of a call on " + getFunctionKind() + " must be striding or grounded");
                    }
                    return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
        }
    }
}
