// Plain stand-in for the core engine's ExpressionVisitor class: only the members that src/ uses.
using Saxon.Hej.s9api;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for the state carried while type-checking and optimizing an expression tree:
    /// configuration, static context and a few switches.</summary>
    public class ExpressionVisitor
    {
        private readonly Configuration config;
        private StaticContext staticContext;
        private bool optimizeForStreaming;
        private bool inliningFunctions;
        private bool suppressWarnings;
        private string targetEdition;

        public ExpressionVisitor(Configuration config)
        {
            this.config = config;
            targetEdition = config.getEditionCode();
        }

        public static ExpressionVisitor make(StaticContext env)
        {
            ExpressionVisitor visitor = new ExpressionVisitor(env.getConfiguration());
            visitor.setStaticContext(env);
            return visitor;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public StaticContext getStaticContext()
        {
            return staticContext;
        }

        public void setStaticContext(StaticContext env)
        {
            staticContext = env;
        }

        public string getTargetEdition()
        {
            return targetEdition;
        }

        public bool isOptimizeForStreaming()
        {
            return optimizeForStreaming;
        }

        public void setOptimizeForStreaming(bool option)
        {
            optimizeForStreaming = option;
        }

        public bool isInliningFunctions()
        {
            return inliningFunctions;
        }

        public void setInliningFunctions(bool option)
        {
            inliningFunctions = option;
        }

        public bool isSuppressWarnings()
        {
            return suppressWarnings;
        }

        public void setSuppressWarnings(bool option)
        {
            suppressWarnings = option;
        }

        /// <summary>Reports a compile-time warning (unless warnings are suppressed) to the configuration's logger.</summary>
        public void issueWarning(string message, Location locator)
        {
            if (!suppressWarnings)
            {
                string where = locator == null || locator.getLineNumber() < 0 ? "" : " (line " + locator.getLineNumber() + ")";
                config.getLogger().warning("Warning" + where + ": " + message);
            }
        }
    }
}
