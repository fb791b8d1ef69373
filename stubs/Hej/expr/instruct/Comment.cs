// Plain stand-in for the core engine's Comment class: only the members that src/ uses.
using System;
using Saxon.Hej.str;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for xsl:comment.</summary>
    public class Comment : Instruction
    {
        /// <summary>Makes comment content legal as XSLT requires: a space is inserted between two
        /// adjacent hyphens, and after a final hyphen.</summary>
        public static UnicodeString checkContentXSLT(UnicodeString comment)
        {
            string s = comment.ToString();
            int hh;
            while ((hh = s.IndexOf("--", StringComparison.Ordinal)) >= 0)
            {
                s = s.Substring(0, hh + 1) + " " + s.Substring(hh + 1);
            }
            if (s.EndsWith("-", StringComparison.Ordinal))
            {
                s = s + " ";
            }
            return StringView.of(s);
        }

        public override bool mayCreateNewNodes()
        {
            return true;
        }

        public override string getExpressionName()
        {
            return "comment";
        }
    }
}
