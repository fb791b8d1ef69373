// Plain stand-in for the core engine's HTMLEmitter: only the members that src/ calls.
using System;
using System.Collections.Generic;

namespace Saxon.Hej.serialize
{
    /// <summary>
    /// Writes events as HTML: no XML declaration, and void elements such as br and img are
    /// written as a start tag only.
    /// </summary>
    public abstract class HTMLEmitter : XMLEmitter
    {
        private static readonly HashSet<string> voidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr",
            "basefont", "frame", "isindex"
        };

        protected HTMLEmitter() { }

        protected override void writeDeclaration() { declarationWritten = true; }

        protected override string emptyElementTagCloser(string name)
        {
            return voidElements.Contains(name) ? ">" : "></" + name + ">";
        }
    }
}
