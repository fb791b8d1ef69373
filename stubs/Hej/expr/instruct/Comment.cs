// Plain stand-in for the core engine's Comment class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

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
