// Plain stand-in for the core engine's Copy class: only the members that src/ uses.
using Saxon.Hej.@event;
using Saxon.Hej.om;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:copy.</summary>
    public class Copy : ElementCreator
    {
        /// <summary>Copies the given node (a shallow copy, then the content): needs the full engine.</summary>
        public TailCall processLeavingTail(Outputter output, XPathContext context, Item item)
        {
            throw needsEngine("Copy.processLeavingTail");
        }

        public override string getExpressionName()
        {
            return "copy";
        }
    }
}
