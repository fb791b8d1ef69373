// Plain stand-in for the core engine's PackageLoaderHE: only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Action = System.Action;
using Saxon.Hej.style;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Loads a compiled (exported) stylesheet package. Each element of the export is turned into
    /// an expression by the loader registered for its name in eMap; the editions in src/ add
    /// their own loaders. Rebuilding the engine's own expressions needs the full engine.
    /// </summary>
    public class PackageLoaderHE
    {
        /// <summary>Builds the expression for one element of a compiled package.</summary>
        public delegate Expression ExpressionLoader(PackageLoaderHE loader, NodeInfo element);

        /// <summary>The expression loaders, by element name.</summary>
        public static readonly Dictionary<string, ExpressionLoader> eMap = new Dictionary<string, ExpressionLoader>();

        private readonly Configuration config;
        private readonly Stack<StylesheetPackage> packStack = new Stack<StylesheetPackage>();
        private readonly List<Action> completionActions = new List<Action>();

        public PackageLoaderHE(Configuration config)
        {
            this.config = config;
        }

        public Configuration getConfiguration()
        {
            return config;
        }

        public Stack<StylesheetPackage> getPackStack()
        {
            return packStack;
        }

        public StylesheetPackage getTopLevelPackage()
        {
            // The stack enumerates from the top, so the package pushed first comes last.
            return packStack.LastOrDefault();
        }

        /// <summary>Registers an action to run once the whole package has been loaded.</summary>
        public void addCompletionAction(Action action)
        {
            completionActions.Add(action);
        }

        /// <summary>Checks that the package may use a feature that needs the enterprise licence.</summary>
        public void needsEELicense(string featureName)
        {
            config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, featureName, -1);
        }

        /// <summary>Makes the expression for an element by the loader registered for its name.</summary>
        private Expression loadExpression(NodeInfo element)
        {
            if (element == null)
            {
                return null;
            }
            string name = element.getLocalPart();
            if (!eMap.TryGetValue(name, out ExpressionLoader loader))
            {
                throw new NotSupportedException("Loading the compiled instruction " + name + ": needs the full engine, which this stand-in does not contain");
            }
            return loader(this, element);
        }

        public Expression getFirstChildExpression(NodeInfo parent)
        {
            return loadExpression(childElement(parent, 0));
        }

        public Expression getSecondChildExpression(NodeInfo parent)
        {
            return loadExpression(childElement(parent, 1));
        }

        /// <summary>The expression of the child element whose role attribute has the given value, or null.</summary>
        public Expression getExpressionWithRole(NodeInfo parent, string role)
        {
            foreach (NodeInfo child in childElements(parent))
            {
                if (role == child.getAttributeValue("", "role"))
                {
                    return loadExpression(child);
                }
            }
            return null;
        }

        private static NodeInfo childElement(NodeInfo parent, int n)
        {
            int i = 0;
            foreach (NodeInfo child in childElements(parent))
            {
                if (i++ == n)
                {
                    return child;
                }
            }
            return null;
        }

        private static IEnumerable<NodeInfo> childElements(NodeInfo parent)
        {
            AxisIterator iter = parent.iterateAxis(AxisInfo.CHILD, NodeKindTest.ELEMENT);
            NodeInfo child;
            while ((child = iter.next()) != null)
            {
                yield return child;
            }
        }

        /// <summary>The integer value of an attribute, or 0 if it is absent.</summary>
        public int getIntegerAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue("", name);
            return value == null ? 0 : int.Parse(value.Trim());
        }

        /// <summary>The value of an attribute holding an EQName (Q{uri}local), or null if it is absent.</summary>
        public StructuredQName getQNameAttribute(NodeInfo element, string name)
        {
            string value = element.getAttributeValue("", name);
            return value == null ? null : StructuredQName.fromEQName(value);
        }

        public AtomicComparer makeAtomicComparer(string name, NodeInfo element)
        {
            throw new NotSupportedException("Loading a compiled comparer: needs the full engine, which this stand-in does not contain");
        }

        protected internal virtual UserFunction makeFunction(string flags)
        {
            return new UserFunction();
        }

        public static int getOperator(string opAtt)
        {
            throw new NotSupportedException("Decoding a compiled operator: needs the full engine, which this stand-in does not contain");
        }

        public static void processAccumulatorList(PackageLoaderHE loader, SourceDocument inst, string accumulatorNames)
        {
            throw new NotSupportedException("Loading accumulator references: needs the full engine, which this stand-in does not contain");
        }
    }
}
