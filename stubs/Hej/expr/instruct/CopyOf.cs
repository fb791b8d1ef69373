// Plain stand-in for the core engine's CopyOf class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:copy-of: the select expression and the copy options.</summary>
    public class CopyOf : Instruction
    {
        private readonly Operand selectOp;
        private readonly bool copyNamespaces;
        private readonly int validation;
        private readonly SchemaType schemaType;
        private readonly bool rejectDuplicateAttributes;
        private bool copyAccumulators;
        private bool copyForUpdate;

        public CopyOf(Expression select, bool copyNamespaces, int validation, SchemaType schemaType, bool rejectDuplicateAttributes)
        {
            selectOp = new Operand(this, select, OperandRole.SINGLE_ATOMIC);
            this.copyNamespaces = copyNamespaces;
            this.validation = validation;
            this.schemaType = schemaType;
            this.rejectDuplicateAttributes = rejectDuplicateAttributes;
        }

        public bool isCopyNamespaces()
        {
            return copyNamespaces;
        }

        public int getValidationAction()
        {
            return validation;
        }

        public SchemaType getSchemaType()
        {
            return schemaType;
        }

        /// <summary>
        /// No member of this stub sets copyAccumulators, so this always returns false. The engine
        /// has a setter that can make it true.
        /// </summary>
        public bool isCopyAccumulators()
        {
            return copyAccumulators;
        }

        public void setCopyForUpdate(bool forUpdate)
        {
            copyForUpdate = forUpdate;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(selectOp);
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        /// <summary>Validates a copied attribute against a simple type: needs the schema engine.</summary>
        public static SchemaType validateAttribute(NodeInfo source, SimpleType schemaType, int validation, XPathContext context)
        {
            // Always throws in this stub. In the engine it checks the attribute's value against
            // the simple type and returns the type for the copy.
            throw new NotSupportedException("CopyOf.validateAttribute: needs the full engine, which this stand-in does not contain");
        }

        public override string getExpressionName()
        {
            return "copyOf";
        }
    }
}
