// Plain stand-in for the core engine's CodeInjector interface: only the members that src/ uses.

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for something that injects code (such as trace calls) into an expression tree.</summary>
    public interface CodeInjector
    {
        /// <summary>Injects code into the body of a component (a query, a template rule ...).</summary>
        void process(object component);
    }
}
