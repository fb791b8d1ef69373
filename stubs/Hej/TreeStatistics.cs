// Plain stand-in for the core engine's tree statistics holder: only the members that src/ calls.

namespace Saxon.Hej
{
    /// <summary>
    /// Running averages of tree sizes, kept per kind of tree, used to size new trees.
    /// </summary>
    public class TreeStatistics
    {
        /// <summary>Average node, attribute, namespace and character counts of the trees built so far.</summary>
        public class Statistics
        {
        }

        public readonly Statistics TEMPORARY_TREE_STATISTICS = new Statistics();
        public readonly Statistics RESULT_TREE_STATISTICS = new Statistics();
        public readonly Statistics FN_PARSE_STATISTICS = new Statistics();
    }
}
