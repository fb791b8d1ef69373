// Plain stand-in for the core engine's StaticQueryContextFactory: only the members that src/ calls.
using Saxon.Hej.query;

namespace Saxon.Hej.lib
{
    /// <summary>Makes the static context for compiling queries; the editions in src/config supply their own.</summary>
    public class StaticQueryContextFactory
    {
        public virtual StaticQueryContext newStaticQueryContext(Configuration config, bool copyFromDefault)
        {
            return new StaticQueryContext(config, copyFromDefault);
        }
    }
}
