// Plain stand-in for the core engine's Pattern (XSLT match pattern): only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trace;

namespace Saxon.Hej.pattern
{
    /// <summary>
    /// A pattern: an expression-like construct that tells whether an item matches. Subclasses keep their
    /// parts (node test, base pattern, predicate ...) and match by them.
    /// </summary>
    public abstract class Pattern : Expression
    {
        private bool recoverable = true;

        /// <summary>Compile a pattern from its text.</summary>
        public static Pattern make(string pattern, StaticContext env, PackageData packageData)
        {
            throw new NotSupportedException("pattern parsing: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Whether any part of the pattern refers to a variable.</summary>
        public static bool patternContainsVariable(Pattern pattern)
        {
            return pattern != null && containsVariableReference(pattern);
        }

        private static bool containsVariableReference(Expression exp)
        {
            if (exp is VariableReference)
            {
                return true;
            }
            foreach (Operand o in exp.operands())
            {
                if (containsVariableReference(o.getChildExpression()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the item matches the pattern.</summary>
        public abstract bool matches(Item item, XPathContext context);

        /// <summary>Whether the node matches, taking the anchor node as the node that an anchor pattern (.) matches.</summary>
        public virtual bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context)
        {
            return matches(node, context);
        }

        /// <summary>Whether this pattern matches the items of the current group.</summary>
        public virtual bool matchesCurrentGroup()
        {
            return false;
        }

        /// <summary>Whether the pattern can be matched without looking at the node's content.</summary>
        public virtual bool isMotionless()
        {
            return true;
        }

        public void setRecoverable(bool recoverable)
        {
            this.recoverable = recoverable;
        }

        public virtual double getDefaultPriority()
        {
            return 0.5;
        }

        public override void export(ExpressionPresenter presenter)
        {
            throw new NotSupportedException("export of pattern " + GetType().Name + ": needs the full engine, which this stand-in does not contain");
        }
    }
}
