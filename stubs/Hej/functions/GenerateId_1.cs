// Plain stand-in for the core engine's one-argument fn:generate-id function: only the members that src/ uses.
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions
{
    /// <summary>The one-argument fn:generate-id function.</summary>
    public class GenerateId_1 : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)arguments[0].head();
            if (node == null)
            {
                return StringValue.EMPTY_STRING;
            }
            Saxon.Ejava.lang.StringBuilder buffer = new Saxon.Ejava.lang.StringBuilder();
            node.generateId(buffer);
            return new StringValue(buffer.ToString());
        }
    }
}
