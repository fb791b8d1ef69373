// Plain stand-in for the core engine's ExpressionTool class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.style;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for static helpers that walk and edit expression trees. Walking the tree is
    /// done here; parsing and optimizing are left to the full engine.</summary>
    public static class ExpressionTool
    {
        private static NotSupportedException needsEngine(string what)
        {
            return new NotSupportedException(what + ": needs the full engine, which this stand-in does not contain");
        }

        public static void copyLocationInfo(Expression from, Expression to)
        {
            if (from != null && to != null)
            {
                to.setLocation(from.getLocation());
            }
        }

        /// <summary>Applies the action to the expression and then to each subexpression, depth first,
        /// until the action returns true; returns true if it did.</summary>
        public static bool processExpressionTree(Expression root, object result, ExpressionAction action)
        {
            if (action(root, result))
            {
                return true;
            }
            foreach (Operand o in root.operands())
            {
                if (processExpressionTree(o.getChildExpression(), result, action))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Gives each local variable bound in the tree a slot in the stack frame, starting at
        /// nextFree; returns the next free slot.</summary>
        public static int allocateSlots(Expression exp, int nextFree, SlotManager frame)
        {
            if (exp is Assignation)
            {
                Assignation a = (Assignation)exp;
                a.setSlotNumber(nextFree++);
                if (frame != null)
                {
                    frame.allocateSlotNumber(a.getVariableQName());
                }
            }
            foreach (Operand o in exp.operands())
            {
                nextFree = allocateSlots(o.getChildExpression(), nextFree, frame);
            }
            return nextFree;
        }

        public static bool dependsOnFocus(Expression exp)
        {
            return (exp.getDependencies() & StaticProperty.DEPENDS_ON_FOCUS) != 0;
        }

        /// <summary>True if the tree contains a reference to one of the bindings.</summary>
        public static bool dependsOnVariable(Expression exp, Binding[] bindingList)
        {
            return processExpressionTree(exp, null, (e, r) =>
            {
                if (e is VariableReference)
                {
                    Binding b = ((VariableReference)e).getBinding();
                    foreach (Binding candidate in bindingList)
                    {
                        if (candidate == b)
                        {
                            return true;
                        }
                    }
                }
                return false;
            });
        }

        /// <summary>True if a reference to the binding is evaluated repeatedly (inside a loop or
        /// higher-order operand) with respect to the place where the variable is bound.</summary>
        public static bool isLoopingReference(VariableReference reference, Binding binding)
        {
            Expression child = reference;
            Expression parent = child.getParentExpression();
            while (parent != null && parent != binding as Expression)
            {
                foreach (Operand o in parent.operands())
                {
                    if (o.getChildExpression() == child && o.isEvaluatedRepeatedly())
                    {
                        return true;
                    }
                }
                child = parent;
                parent = parent.getParentExpression();
            }
            return false;
        }

        /// <summary>The nearest ancestor that sets the focus for this expression, or null.</summary>
        public static Expression getFocusSettingContainer(Expression exp)
        {
            Expression child = exp;
            Expression parent = child.getParentExpression();
            while (parent != null)
            {
                foreach (Operand o in parent.operands())
                {
                    if (o.getChildExpression() == child && !o.hasSameFocus())
                    {
                        return parent;
                    }
                }
                child = parent;
                parent = parent.getParentExpression();
            }
            return null;
        }

        /// <summary>The operand of parent whose child is the given expression, or null.</summary>
        public static Operand findOperand(Expression parent, Expression child)
        {
            foreach (Operand o in parent.operands())
            {
                if (o.getChildExpression() == child)
                {
                    return o;
                }
            }
            return null;
        }

        public static int expressionSize(Expression exp)
        {
            int n = 1;
            foreach (Operand o in exp.operands())
            {
                n += expressionSize(o.getChildExpression());
            }
            return n;
        }

        public static void gatherCalledFunctions(Expression exp, IList<UserFunction> list)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                if (e is UserFunctionCall)
                {
                    UserFunction f = ((UserFunctionCall)e).getFunction();
                    if (f != null && !list.Contains(f))
                    {
                        list.Add(f);
                    }
                }
                return false;
            });
        }

        public static void rebindVariableReferences(Expression exp, Binding oldBinding, Binding newBinding)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                if (e is VariableReference && ((VariableReference)e).getBinding() == oldBinding)
                {
                    ((VariableReference)e).fixup(newBinding);
                }
                return false;
            });
        }

        public static void resetPropertiesWithinSubtree(Expression exp)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                e.resetLocalStaticProperties();
                return false;
            });
        }

        /// <summary>Gives every expression in the tree that has none the retained static context.</summary>
        public static void setDeepRetainedStaticContext(Expression exp, RetainedStaticContext rsc)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                if (e.getLocalRetainedStaticContext() == null)
                {
                    e.setRetainedStaticContext(rsc);
                }
                return false;
            });
        }

        /// <summary>Removes the streamability results (posture, sweep, inversion) kept on the tree.</summary>
        public static void clearStreamabilityData(Expression exp)
        {
            processExpressionTree(exp, null, (e, r) =>
            {
                e.setExtraProperty("P+S", null);
                e.setExtraProperty("inversion", null);
                return false;
            });
        }

        public static Expression makePathExpression(Expression start, Expression step)
        {
            SlashExpression path = new SlashExpression(start, step);
            copyLocationInfo(start, path);
            return path;
        }

        public static GroundedValue eagerEvaluate(Expression exp, XPathContext context)
        {
            return SequenceTool.toGroundedValue(exp.iterate(context));
        }

        /// <summary>The effective boolean value of a sequence, by the XPath rules.</summary>
        public static bool effectiveBooleanValue(SequenceIterator iterator)
        {
            Item first = iterator.next();
            if (first == null)
            {
                return false;
            }
            if (first is NodeInfo)
            {
                iterator.close();
                return true;
            }
            if (iterator.next() != null)
            {
                iterator.close();
                throw new XPathException("Effective boolean value is not defined for a sequence of two or more items starting with an atomic value", "FORG0006");
            }
            if (first is BooleanValue)
            {
                return ((BooleanValue)first).getBooleanValue();
            }
            if (first is StringValue)
            {
                return ((StringValue)first).getStringValue().Length != 0;
            }
            if (first is NumericValue)
            {
                double d = ((NumericValue)first).getDoubleValue();
                return !(d == 0 || double.IsNaN(d));
            }
            throw new XPathException("Effective boolean value is not defined for this item", "FORG0006");
        }

        /// <summary>The effective boolean value of one item, or of the empty sequence when it is null.</summary>
        public static bool effectiveBooleanValue(Item item)
        {
            return item != null && effectiveBooleanValue(item.iterate());
        }

        public static bool changesXsltContext(Expression exp)
        {
            throw needsEngine("ExpressionTool.changesXsltContext");
        }

        public static bool isNotAllowedInUpdatingContext(Expression exp)
        {
            throw needsEngine("ExpressionTool.isNotAllowedInUpdatingContext");
        }

        public static Expression make(string expression, StaticContext env, int start, int terminator, CodeInjector codeInjector)
        {
            throw needsEngine("ExpressionTool.make (parsing XPath)");
        }

        public static Expression optimizeComponentBody(Expression body, Compilation compilation, ExpressionVisitor visitor,
            ContextItemStaticInfo cisi, bool extractGlobals)
        {
            throw needsEngine("ExpressionTool.optimizeComponentBody");
        }

        public static Expression resolveCallsToCurrentFunction(Expression exp)
        {
            throw needsEngine("ExpressionTool.resolveCallsToCurrentFunction");
        }
    }
}
