// Plain stand-in for the core engine's QueryLibrary (a compiled XQuery library module): only the members that src/ uses.
namespace Saxon.Hej.query
{
    /// <summary>A compiled library module that can be linked into the modules that import it.</summary>
    public abstract class QueryLibrary : QueryModule
    {
        protected QueryLibrary(StaticQueryContext sqc) : base(sqc)
        {
        }

        /// <summary>Make the functions and variables of this library available to an importing module.</summary>
        public abstract void link(QueryModule importer);
    }
}
