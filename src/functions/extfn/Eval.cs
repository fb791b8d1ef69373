/*
 * Evaluates an expression prepared earlier as a PreparedExpression. It opens a clean context with
 * that expression's stack frame, binds the remaining arguments to its declared variables, and
 * returns the result as a lazy sequence.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
	/// <summary>
	/// Implement Saxon extension function saxon:eval()
	/// </summary>

	public class Eval : Evaluate
	{
		public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // all other arguments are variable bindings
            XPathContextMajor c2 = context.newCleanContext();
            PreparedExpression pe = ((ObjectValue<PreparedExpression>)arguments[0].head()).getObject();
            c2.setOrigin(pe);

            // The frame must be opened from the expression's own frame map before any local slot
            // is set below.
            c2.openStackFrame(pe.stackFrameMap);
            for (int p = 1; p < arguments.Length; p++)
            {
                // Argument p binds to variable p-1, because argument 0 is the expression itself;
                // each value is fully evaluated before it is bound.
                int slot = pe.variables[p - 1].getLocalSlotNumber();
                c2.setLocalVariable(slot, SequenceTool.toGroundedValue(arguments[p].iterate()));
            }

            // This gives the evaluated expression the caller's context item and position.
            c2.setCurrentIterator(context.getCurrentIterator());  // the same as the outer context

            return SequenceTool.toLazySequence(pe.expression.iterate(c2));
        }
    }
}
