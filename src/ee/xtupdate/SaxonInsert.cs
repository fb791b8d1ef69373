using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.ee.update;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// saxon:insert, within saxon:update: the nodes built by the content of this element are
    /// inserted relative to the node chosen by the select attribute. The position attribute
    /// says where: "first" or "last" (as first or last children), "into" (as children, at the
    /// end), "before" or "after" (as siblings); the default is "last". Inserted nodes are copied
    /// without type annotations.
    /// </summary>
    public class SaxonInsert : SaxonUpdateElement
    {
        private int position = Token.LAST_INTO;

        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        /// <summary>
        /// The position code (the tokens used by XQuery Update's insert expression) for one of the
        /// names first, last, into, before, after. An unknown name is an error.
        /// </summary>
        public static int interpretPosition(string position)
        {
            switch (position == null ? null : Whitespace.trim(position))
            {
                case "first":
                    return Token.FIRST_INTO;
                case "last":
                    return Token.LAST_INTO;
                case "into":
                    return Token.INTO;
                case "before":
                    return Token.BEFORE;
                case "after":
                    return Token.AFTER;
                default:
                    throw new XPathException("Invalid insert position '" + position +
                        "': must be one of first, last, into, before, after", "XTSE0020");
            }
        }

        /// <summary>The name of a position code; the inverse of interpretPosition.</summary>
        public static string encodePosition(int position)
        {
            switch (position)
            {
                case Token.FIRST_INTO:
                    return "first";
                case Token.LAST_INTO:
                    return "last";
                case Token.INTO:
                    return "into";
                case Token.BEFORE:
                    return "before";
                case Token.AFTER:
                    return "after";
                default:
                    throw new XPathException("Unknown insert position code " + position);
            }
        }

        protected override void prepareOtherAttribute(AttributeInfo att, NodeName attName)
        {
            if (attName.getDisplayName() == "position")
            {
                try
                {
                    position = interpretPosition(att.getValue());
                }
                catch (XPathException e)
                {
                    compileError(e);
                }
            }
            else
            {
                base.prepareOtherAttribute(att, attName);
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            validateWithinUpdate("saxon:insert", false);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new InsertExpression(compileContent(exec, decl), select, position, Validation.STRIP, true, true);
        }
    }
}
