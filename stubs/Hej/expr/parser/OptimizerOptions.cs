// Plain stand-in for the core engine's OptimizerOptions class: only the members that src/ uses.

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for a set of optimizations, held as bit flags.</summary>
    public class OptimizerOptions
    {
        public const int EXTRACT_GLOBALS = 2;
        public const int INLINE_FUNCTIONS = 8;
        public const int INDEX_VARIABLES = 16;
        public const int CREATE_KEYS = 32;
        public const int COMMON_SUBEXPRESSIONS = 128;
        public const int MISCELLANEOUS = 256;
        public const int SWITCH = 512;
        public const int JIT = 1024;
        public const int REGEX_CACHE = 4096;

        /// <summary>Every optimization switched on.</summary>
        public static readonly OptimizerOptions FULL_EE_OPTIMIZATION = new OptimizerOptions(-1);

        private readonly int options;

        public OptimizerOptions(int options)
        {
            this.options = options;
        }

        public int getOptions()
        {
            return options;
        }

        public bool isSet(int option)
        {
            return (options & option) != 0;
        }

        public OptimizerOptions intersect(OptimizerOptions other)
        {
            return new OptimizerOptions(options & other.options);
        }
    }
}
