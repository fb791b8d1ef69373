// Plain stand-in for the core engine's Instruction class: only the members that src/ uses.
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for an XSLT instruction: an expression evaluated in push mode, whose
    /// processLeavingTail does its work.</summary>
    public abstract class Instruction : Expression, TailCallReturner
    {
        public virtual int getInstructionNameCode()
        {
            return -1;
        }

        public override bool isInstruction()
        {
            return true;
        }

        public override int getImplementationMethod()
        {
            return PROCESS_METHOD;
        }

        public override ItemType getItemType()
        {
            return AnyItemType.getInstance();
        }

        protected internal override int computeCardinality()
        {
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        /// <summary>True if evaluating the instruction may create new nodes.</summary>
        public virtual bool mayCreateNewNodes()
        {
            return false;
        }

        protected internal override int computeSpecialProperties()
        {
            return mayCreateNewNodes() ? 0 : StaticProperty.NO_NODES_NEWLY_CREATED;
        }

        public virtual TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            throw needsEngine("Instruction.processLeavingTail for " + getExpressionName());
        }

        public override void process(Outputter output, XPathContext context)
        {
            TailCall tc = processLeavingTail(output, context);
            while (tc != null)
            {
                tc = tc.processLeavingTail();
            }
        }

        /// <summary>Evaluates the non-tunnel xsl:with-param values into a new parameter set.</summary>
        public static ParameterSet assembleParams(XPathContext context, WithParam[] actualParams)
        {
            if (actualParams == null || actualParams.Length == 0)
            {
                return null;
            }
            ParameterSet set = new ParameterSet(actualParams.Length);
            foreach (WithParam p in actualParams)
            {
                set.put(p.getVariableQName(), ExpressionTool.eagerEvaluate(p.getSelectExpression(), context), false);
            }
            return set;
        }

        /// <summary>The tunnel parameters of the context, with the values of the tunnel
        /// xsl:with-param elements added (replacing any of the same name).</summary>
        public static ParameterSet assembleTunnelParams(XPathContext context, WithParam[] actualParams)
        {
            ParameterSet existing = context.getTunnelParameters();
            if (actualParams == null || actualParams.Length == 0)
            {
                return existing;
            }
            ParameterSet set = new ParameterSet(existing, actualParams.Length);
            foreach (WithParam p in actualParams)
            {
                set.put(p.getVariableQName(), ExpressionTool.eagerEvaluate(p.getSelectExpression(), context), false);
            }
            return set;
        }
    }
}
