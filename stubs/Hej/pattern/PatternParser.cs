// Plain stand-in for the core engine's PatternParser: only the members that src/ uses.
using Saxon.Hej.expr.parser;

namespace Saxon.Hej.pattern
{
    /// <summary>The parser for XSLT patterns; the parsing itself belongs to the full engine.</summary>
    public class PatternParser : XPathParser
    {
    }
}
