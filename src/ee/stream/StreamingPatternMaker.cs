/*
 * Wraps Streamability.toStreamingPattern so that a failed conversion also records a reason.
 */
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej;
using System.Collections.Generic;


namespace Saxon.Eej.ee.stream
{

    /**
     * This class can construct a streaming pattern
     * from an expression if possible
     */

    public class StreamingPatternMaker
    {

        public static Pattern makeStreamingPattern(Expression expression, Configuration config, IList<string> reasonForFailure)
        {
            Pattern pat = Streamability.toStreamingPattern(expression, config);
            if (pat == null)
            {
                // The message is added only when the list is empty, so a reason recorded earlier
                // is kept and not followed by this generic one; a null list records nothing.
                if (reasonForFailure != null && reasonForFailure.Count == 0)
                {
                    reasonForFailure.Add(
                        "Cannot convert the " + expression.getExpressionName() + " expression to a streamed selection");
                }
                return null;
            }
            else
            {
                return pat;
            }
        }
    }
}
