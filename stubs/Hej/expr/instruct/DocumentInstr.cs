// Plain stand-in for the core engine's DocumentInstr class: only the members that src/ uses.
using System.Collections.Generic;
using Saxon.Hej.lib;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:document and document-node constructors: the content and validation options.</summary>
    public class DocumentInstr : Instruction
    {
        private readonly Operand contentOp;
        private bool preservingTypes = true;
        private ParseOptions validationOptions;

        public bool isPreservingTypes()
        {
            return preservingTypes;
        }

        public ParseOptions getValidationOptions()
        {
            return validationOptions;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(contentOp);
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public override string getExpressionName()
        {
            return "doc";
        }
    }
}
