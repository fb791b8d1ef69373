// Plain stand-in for the core engine's StaticContext interface: only the members that src/ uses.
using System;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the static context of an expression.</summary>
    public interface StaticContext
    {
        Configuration getConfiguration();
        PackageData getPackageData();
        RetainedStaticContext makeRetainedStaticContext();
        Location getContainingLocation();
        NamespaceResolver getNamespaceResolver();
        string getDefaultElementNamespace();
        string getDefaultFunctionNamespace();
        string getDefaultCollationName();
        int getXPathVersion();
        bool isInBackwardsCompatibleMode();
        KeyManager getKeyManager();
        FunctionLibrary getFunctionLibrary();
        UnprefixedElementMatchingPolicy getUnprefixedElementMatchingPolicy();
        Expression bindVariable(StructuredQName qName);

        /// <summary>A dynamic context for evaluating constant subexpressions at compile time: needs the full engine.</summary>
        XPathContext makeEarlyEvaluationContext()
        {
            throw new NotSupportedException("StaticContext.makeEarlyEvaluationContext: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Reports a compile-time warning to the configuration's logger.</summary>
        void issueWarning(string message, Location locator)
        {
            string where = locator == null || locator.getLineNumber() < 0 ? "" : " (line " + locator.getLineNumber() + ")";
            getConfiguration().getLogger().warning("Warning" + where + ": " + message);
        }
    }
}
