// Plain stand-in for the core engine's SourceDocument class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.expr.accum;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:source-document: the href expression, the body and the parse options,
    /// with the accumulators that apply to the document.</summary>
    public class SourceDocument : Instruction
    {
        protected Operand hrefOp;
        protected Operand bodyOp;
        protected ParseOptions parseOptions;
        protected ISet<Accumulator> accumulators;

        public SourceDocument(Expression hrefExp, Expression body, ParseOptions options)
        {
            hrefOp = new Operand(this, hrefExp, OperandRole.SINGLE_ATOMIC);
            bodyOp = new Operand(this, body, OperandRole.FOCUS_CONTROLLED_ACTION);
            parseOptions = options;
        }

        public Expression getHref()
        {
            return hrefOp.getChildExpression();
        }

        public Expression getBody()
        {
            return bodyOp.getChildExpression();
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(hrefOp, bodyOp);
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public virtual string getExportTag()
        {
            return "sourceDoc";
        }

        /// <summary>Reads the document and evaluates the body with it as context: needs the full engine.</summary>
        public virtual void push(Outputter output, XPathContext context)
        {
            throw needsEngine("SourceDocument.push");
        }

        public override TailCall processLeavingTail(Outputter output, XPathContext context)
        {
            push(output, context);
            return null;
        }

        public override string getExpressionName()
        {
            return "sourceDocument";
        }
    }
}
