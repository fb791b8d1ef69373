using Saxon.Ejava;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream
{
    /// <summary>
    /// A user function whose body can also be run in inverted, streamed form.
    /// </summary>
    public class StreamableUserFunction : UserFunction
    {
        /// <summary>
        /// Built lazily by makeInversion and kept after that.
        /// </summary>
        private ComponentInversion inversion = null;

        /**
         * Make an inverted copy of the body of the function. To use this, the function must have an annotation of
         * %streamable?. It can be invoked using fn:invoke.
         */

        public void makeInversion()
        {
            // The inversion is built at most once, and repeated calls reuse it.
            if (this.inversion == null)
            {
                ComponentInversion inv = new ComponentInversion(getBody());
                inv.setStackFrame(getStackFrameMap());
                inv.invert(true);
                this.inversion = inv;
            }
        }

        /**
         * Get the streamable version of the function body
         *
         * @return the invert instruction
         */

        public ComponentInversion getInversion()
        {
            return inversion;
        }

        /**
         * Prepare the function body for streaming
         */
        public override void prepareForStreaming()
        {
            if (getDeclaredStreamability().isStreaming())
            {
                Expression body = getBody();
                // Streamability is computed and cached on the body before inversion. The reasons
                // list is discarded here.
                Streamability.getStreamability(body, Saxon.Eej.ee.trans.ContextItemStaticInfoEE.ABSENT, new List<string>());
                makeInversion();
            }
        }
    }
}
