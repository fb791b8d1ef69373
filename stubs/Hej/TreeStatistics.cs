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
            public double averageNodes = 1000.0;
            public double averageAttributes = 100.0;
            public double averageNamespaces = 20.0;
            public double averageCharacters = 4000.0;
            private int treesBuilt;

            /// <summary>Folds the sizes of a newly built tree into the running averages.</summary>
            public void updateStatistics(int numberOfNodes, int numberOfAttributes, int numberOfNamespaces, int chars)
            {
                lock (this)
                {
                    int n = treesBuilt++;
                    averageNodes = (averageNodes * n + numberOfNodes) / treesBuilt;
                    averageAttributes = (averageAttributes * n + numberOfAttributes) / treesBuilt;
                    averageNamespaces = (averageNamespaces * n + numberOfNamespaces) / treesBuilt;
                    averageCharacters = (averageCharacters * n + chars) / treesBuilt;
                }
            }
        }

        public readonly Statistics TEMPORARY_TREE_STATISTICS = new Statistics();
        public readonly Statistics RESULT_TREE_STATISTICS = new Statistics();
        public readonly Statistics SOURCE_DOCUMENT_STATISTICS = new Statistics();
        public readonly Statistics FN_PARSE_STATISTICS = new Statistics();
    }
}
