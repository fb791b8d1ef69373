// Plain stand-in for the core engine's FixedElement class: only the members that src/ uses.
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for a literal result element or xsl:element instruction whose name is known statically.</summary>
    public class FixedElement : ElementCreator
    {
        private readonly NodeName elementName;

        public NodeName getFixedElementName()
        {
            return elementName;
        }

        public override NodeName getElementName(XPathContext context, NodeInfo copiedNode)
        {
            return elementName;
        }

        public override string getExpressionName()
        {
            return "elem";
        }
    }
}
