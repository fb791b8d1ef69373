/*
 * Streaming form of xsl:apply-imports: it reuses ApplyTemplatesAction and changes only how the
 * template rule for a node is chosen.
 */
using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.trans.rules;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.feed;

namespace Saxon.Eej.ee.stream.watch
{



    /**
     * Instruction evaluation logic for xsl:apply-imports, when executed in a streaming
     * context
     */
    public class ApplyImportsAction : ApplyTemplatesAction
    {

        public ApplyImportsAction(Expression expression, ItemFeed result, XPathContext context)
            : base(expression, result, context)
        {
        }

        /*@NotNull*/
        protected internal override Rule getRule(FleetingNode node)
        {
            // Limits the search to precedences from the current rule's minimum import precedence
            // up to one below its own. For example, precedence 5 with minimum 2 searches 2 to 4.
            Rule currentRule = getLocalContext().getCurrentTemplateRule();
            int min = currentRule.getMinImportPrecedence();
            int max = currentRule.getPrecedence() - 1;
            return ((Mode)getMode().getActor()).getRule(node, min, max, getContext());
        }


    }



}
