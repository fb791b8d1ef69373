using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;

namespace Saxon.Eej.ee.stream.adjunct
{
    /// <summary>
    /// Streaming adjunct for xsl:next-match: the context node (the node matched by the current
    /// template rule, which is the anchor here) is handed to a template-applying feed that chooses the
    /// best rule ranked below the current one, and applies it as the node streams past.
    /// </summary>
    public class NextMatchAdjunct : StreamingAdjunct
    {
        public override WatchMaker getWatchMaker(bool forGrouping)
        {
            return (watchManager, @out, context) =>
            {
                NextMatchAction action = new NextMatchAction(getExpression(), @out, context);
                action.setMode(context.getCurrentMode());
                action.setWatchManager(watchManager);
                return new Trigger(AnchorPattern.getInstance(), action, context);
            };
        }

        private sealed class NextMatchAction : ApplyTemplatesAction
        {
            public NextMatchAction(Expression expression, ItemFeed result, XPathContext context)
                : base(expression, result, context)
            {
            }

            /// <summary>
            /// The matching rule that ranks next below the current template rule: lower precedence or
            /// priority, or equal rank and earlier in declaration order.
            /// </summary>
            protected internal override Rule getRule(FleetingNode node)
            {
                Rule current = getLocalContext().getCurrentTemplateRule();
                SimpleMode mode = getMode().getActor() as SimpleMode;
                if (mode == null || current == null)
                {
                    throw new XPathException("xsl:next-match cannot be streamed here: no current template rule in a template mode");
                }
                Rule best = null;
                mode.processRules(r =>
                {
                    if (r == current)
                    {
                        return;
                    }
                    int c = r.compareRank(current);
                    bool below = c < 0 || (c == 0 && r.getSequence() < current.getSequence());
                    if (!below)
                    {
                        return;
                    }
                    if (best != null)
                    {
                        int b = r.compareRank(best);
                        if (b < 0 || (b == 0 && r.getSequence() < best.getSequence()))
                        {
                            return;
                        }
                    }
                    if (r.matches(node, getLocalContext()))
                    {
                        best = r;
                    }
                });
                return best;
            }
        }
    }
}
