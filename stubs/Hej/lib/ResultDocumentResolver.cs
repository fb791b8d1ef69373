// Plain stand-in for the core engine's ResultDocumentResolver interface: only the members that src/ calls.
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.serialize;

namespace Saxon.Hej.lib
{
    /// <summary>Supplies the receiver for each secondary result document (xsl:result-document) of a transformation.</summary>
    public interface ResultDocumentResolver
    {
    }
}
