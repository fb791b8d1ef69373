// Plain stand-in for the core engine's OperandArray class: only the members that src/ uses.
using System.Collections.Generic;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the fixed array of operands of a function call.</summary>
    public class OperandArray : IEnumerable<Operand>
    {
        private readonly Operand[] operandArray;

        public OperandArray(Expression parent, Expression[] args, OperandRole role)
        {
            operandArray = new Operand[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                operandArray[i] = new Operand(parent, args[i], role);
            }
        }

        public Operand getOperand(int n)
        {
            return operandArray[n];
        }

        public int getNumberOfOperands()
        {
            return operandArray.Length;
        }

        /// <summary>A copy of the array (the Operand objects themselves are shared).</summary>
        public Operand[] copy()
        {
            return (Operand[])operandArray.Clone();
        }

        public IEnumerator<Operand> GetEnumerator()
        {
            return ((IEnumerable<Operand>)operandArray).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return operandArray.GetEnumerator();
        }
    }
}
