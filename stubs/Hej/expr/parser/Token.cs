// Plain stand-in for the core engine's Token constants: only the members that src/ uses. The insert
// positions are the codes that src/ee/update/InsertAction.cs writes as literals (116 to 120).

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the token codes of the XPath tokenizer and their display forms.</summary>
    public static class Token
    {
        public const int EOF = 0;
        public const int UNION = 1;
        public const int SLASH = 2;
        public const int AT = 3;
        public const int LSQB = 4;
        public const int LPAR = 5;
        public const int EQUALS = 6;
        public const int COMMA = 7;
        public const int NE = 8;
        public const int LT = 9;
        public const int GT = 10;
        public const int LE = 11;
        public const int GE = 12;
        public const int PLUS = 13;
        public const int IS = 14;
        public const int DOLLAR = 15;
        public const int AND = 16;
        public const int OR = 17;
        public const int DSLASH = 18;
        public const int STAR = 19;
        public const int PREFIXED_STAR = 20;
        public const int QMARK = 21;
        public const int FEQ = 22;
        public const int FNE = 23;
        public const int FLT = 24;
        public const int FGT = 25;
        public const int FLE = 26;
        public const int FGE = 27;
        public const int IN = 28;
        public const int SOME = 29;
        public const int EVERY = 30;
        public const int RETURN = 31;
        public const int AS = 32;
        public const int WITH = 33;
        public const int COPY = 34;
        public const int MODIFY = 35;
        public const int INTO = 120;
        public const int FIRST_INTO = 116;
        public const int LAST_INTO = 117;
        public const int AFTER = 118;
        public const int BEFORE = 119;
        public const int INSERT_NODE = 41;
        public const int DELETE_NODE = 42;
        public const int REPLACE_NODE = 43;
        public const int REPLACE_VALUE = 44;
        public const int RENAME_NODE = 45;
        public const int ASSIGN = 46;
        public const int NAME = 47;
        public const int STRING_LITERAL = 48;
        public const int RSQB = 49;
        public const int RPAR = 50;
        public const int DOT = 51;
        public const int DOTDOT = 52;
        public const int NUMBER = 53;
        public const int RCURLY = 54;
        public const int FUNCTION = 55;
        public const int NODEKIND = 56;
        public const int AXIS = 57;
        public const int KEYWORD_CURLY = 58;

        /// <summary>The display form of each token, indexed by its code.</summary>
        public static readonly string[] tokens = {
            "<eof>",
            "|",
            "/",
            "@",
            "[",
            "(",
            "=",
            ",",
            "!=",
            "<",
            ">",
            "<=",
            ">=",
            "+",
            "is",
            "$",
            "and",
            "or",
            "//",
            "*",
            "prefix:*",
            "?",
            "eq",
            "ne",
            "lt",
            "gt",
            "le",
            "ge",
            "in",
            "some",
            "every",
            "return",
            "as",
            "with",
            "copy",
            "modify",
            "into",
            "as first into",
            "as last into",
            "after",
            "before",
            "insert node",
            "delete node",
            "replace node",
            "replace value of",
            "rename node",
            ":=",
            "<name>",
            "<string-literal>",
            "]",
            ")",
            ".",
            "..",
            "<numeric-literal>",
            "}",
            "<function>(",
            "<node-type>()",
            "<axis>::",
            "<keyword> {"
        };

        /// <summary>The operator that gives the same result with the operands swapped (a &lt; b is b &gt; a).</summary>
        public static int inverse(int op)
        {
            switch (op)
            {
                case LT:
                    return GT;
                case LE:
                    return GE;
                case GT:
                    return LT;
                case GE:
                    return LE;
                case FLT:
                    return FGT;
                case FLE:
                    return FGE;
                case FGT:
                    return FLT;
                case FGE:
                    return FLE;
                default:
                    return op;
            }
        }
    }
}
