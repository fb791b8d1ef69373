// Plain stand-in for the core engine's Expression class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.type;
using Saxon.Hej.value;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>
    /// Stand-in for a node of the compiled expression tree. It keeps its location, parent, retained
    /// static context, extra properties and cached static properties; compiling and evaluating are
    /// left to the full engine (the members that would need it throw NotSupportedException).
    /// </summary>
    public abstract class Expression : Traceable
    {
        public const int EVALUATE_METHOD = 1;
        public const int ITERATE_METHOD = 2;
        public const int PROCESS_METHOD = 4;
        public const int UPDATE_METHOD = 64;

        /// <summary>The largest number of items a sequence may hold.</summary>
        public static readonly IntegerValue MAX_SEQUENCE_LENGTH = new Int64Value(int.MaxValue);

        protected int staticProperties = -1;
        private Location location = Loc.NONE;
        private Expression parentExpression;
        private RetainedStaticContext retainedStaticContext;
        private int evaluationMethod;
        private Dictionary<string, object> extraProperties;
        private int cachedHashCode = -1;

        protected static NotSupportedException needsEngine(string what)
        {
            return new NotSupportedException(what + ": needs the full engine, which this stand-in does not contain");
        }

        public virtual string getExpressionName()
        {
            return GetType().Name;
        }

        public virtual IEnumerable<Operand> operands()
        {
            return new List<Operand>();
        }

        protected IEnumerable<Operand> operandList(params Operand[] a)
        {
            List<Operand> list = new List<Operand>();
            foreach (Operand o in a)
            {
                if (o != null)
                {
                    list.Add(o);
                }
            }
            return list;
        }

        public Expression getParentExpression()
        {
            return parentExpression;
        }

        public void setParentExpression(Expression parent)
        {
            parentExpression = parent;
        }

        public virtual Location getLocation()
        {
            return location;
        }

        public virtual void setLocation(Location location)
        {
            this.location = location;
        }

        public virtual RetainedStaticContext getRetainedStaticContext()
        {
            if (retainedStaticContext == null && parentExpression != null)
            {
                retainedStaticContext = parentExpression.getRetainedStaticContext();
            }
            return retainedStaticContext;
        }

        /// <summary>The retained static context set on this expression itself (not inherited).</summary>
        public RetainedStaticContext getLocalRetainedStaticContext()
        {
            return retainedStaticContext;
        }

        public virtual void setRetainedStaticContext(RetainedStaticContext rsc)
        {
            retainedStaticContext = rsc;
        }

        public virtual Configuration getConfiguration()
        {
            RetainedStaticContext rsc = getRetainedStaticContext();
            return rsc == null ? null : rsc.getConfiguration();
        }

        public virtual PackageData getPackageData()
        {
            RetainedStaticContext rsc = getRetainedStaticContext();
            return rsc == null ? null : rsc.getPackageData();
        }

        public string getStaticBaseURIString()
        {
            RetainedStaticContext rsc = getRetainedStaticContext();
            return rsc == null ? null : rsc.getStaticBaseUriString();
        }

        public void setExtraProperty(string name, object value)
        {
            if (extraProperties == null)
            {
                extraProperties = new Dictionary<string, object>();
            }
            if (value == null)
            {
                extraProperties.Remove(name);
            }
            else
            {
                extraProperties[name] = value;
            }
        }

        public object getExtraProperty(string name)
        {
            object value = null;
            if (extraProperties != null)
            {
                extraProperties.TryGetValue(name, out value);
            }
            return value;
        }

        public void setEvaluationMethod(int method)
        {
            evaluationMethod = method;
        }

        public virtual int getImplementationMethod()
        {
            // Saxon declares this method abstract, so each subclass must supply it; here a
            // subclass compiles without it and the call throws at run time.
            throw needsEngine("Expression.getImplementationMethod");
        }

        // ---- static properties (computed once by the subclass, then kept) ----

        protected internal virtual int computeCardinality()
        {
            // Saxon declares computeCardinality abstract; here a missing override surfaces only
            // when getCardinality, getSpecialProperties or getDependencies first fills the
            // static-property cache, and that call throws.
            throw needsEngine("Expression.computeCardinality for " + getExpressionName());
        }

        protected internal virtual int computeSpecialProperties()
        {
            return 0;
        }

        public virtual int computeDependencies()
        {
            int d = getIntrinsicDependencies();
            foreach (Operand o in operands())
            {
                Expression child = o.getChildExpression();
                if (child != null)
                {
                    d |= child.getDependencies();
                }
            }
            return d;
        }

        public virtual int getIntrinsicDependencies()
        {
            return 0;
        }

        private void computeStaticProperties()
        {
            staticProperties = computeDependencies() | computeCardinality() | computeSpecialProperties();
        }

        public virtual int getCardinality()
        {
            if (staticProperties == -1)
            {
                computeStaticProperties();
            }
            return staticProperties & StaticProperty.CARDINALITY_MASK;
        }

        public virtual int getSpecialProperties()
        {
            if (staticProperties == -1)
            {
                computeStaticProperties();
            }
            return staticProperties & StaticProperty.SPECIAL_PROPERTY_MASK;
        }

        public virtual int getDependencies()
        {
            if (staticProperties == -1)
            {
                computeStaticProperties();
            }
            return staticProperties & StaticProperty.DEPENDENCY_MASK;
        }

        public bool hasSpecialProperty(int property)
        {
            return (getSpecialProperties() & property) != 0;
        }

        public void setStaticProperty(int prop)
        {
            if (staticProperties == -1)
            {
                computeStaticProperties();
            }
            staticProperties |= prop;
        }

        public void resetLocalStaticProperties()
        {
            staticProperties = -1;
            cachedHashCode = -1;
        }

        public virtual ItemType getItemType()
        {
            throw needsEngine("Expression.getItemType for " + getExpressionName());
        }

        public virtual UType getStaticUType(UType contextItemType)
        {
            return getItemType().getUType();
        }

        public SequenceType getStaticType()
        {
            return SequenceType.makeSequenceType(getItemType(), getCardinality());
        }

        public virtual double getCost()
        {
            double cost = 1;
            foreach (Operand o in operands())
            {
                cost += o.getChildExpression().getCost();
            }
            return cost;
        }

        // ---- tree structure ----

        public void adoptChildExpression(Expression child)
        {
            if (child != null)
            {
                child.setParentExpression(this);
                if (child.retainedStaticContext == null)
                {
                    child.retainedStaticContext = retainedStaticContext;
                }
            }
            resetLocalStaticProperties();
        }

        public void restoreParentPointers()
        {
            foreach (Operand o in operands())
            {
                Expression child = o.getChildExpression();
                if (child != null)
                {
                    child.setParentExpression(this);
                    child.restoreParentPointers();
                }
            }
        }

        public virtual bool isCallOn(System.Type function)
        {
            return false;
        }

        public virtual bool isInstruction()
        {
            return false;
        }

        public virtual bool isUpdatingExpression()
        {
            foreach (Operand o in operands())
            {
                if (o.getChildExpression().isUpdatingExpression())
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool isLiftable(bool forStreaming)
        {
            int p = getSpecialProperties();
            int d = getDependencies();
            return (p & StaticProperty.NO_NODES_NEWLY_CREATED) != 0 &&
                (d & StaticProperty.DEPENDS_ON_ASSIGNABLE_GLOBALS) == 0 &&
                !isUpdatingExpression();
        }

        public virtual bool allowExtractingCommonSubexpressions()
        {
            return true;
        }

        public virtual string getStreamerName()
        {
            return null;
        }

        public virtual Expression getInterpretedExpression()
        {
            return this;
        }

        /// <summary>Prepares the expression for streamed evaluation; nothing to do by default.</summary>
        public virtual void prepareForStreaming()
        {
        }

        public virtual void checkForUpdatingSubexpressions()
        {
            foreach (Operand o in operands())
            {
                o.getChildExpression().checkForUpdatingSubexpressions();
            }
        }

        public virtual void checkPermittedContents(SchemaType parentType, bool whole)
        {
        }

        public virtual bool isEqual(Expression other)
        {
            return this == other || Equals(other);
        }

        public override int GetHashCode()
        {
            if (cachedHashCode == -1)
            {
                cachedHashCode = computeHashCode();
            }
            return cachedHashCode;
        }

        protected internal virtual int computeHashCode()
        {
            return base.GetHashCode();
        }

        public virtual string toShortString()
        {
            return getExpressionName();
        }

        public override string ToString()
        {
            return toShortString();
        }

        // ---- compilation: needs the full engine ----

        public virtual Expression simplify()
        {
            // This stub throws, unlike Saxon, whose default simplifies the operands and returns
            // the expression itself; any subclass without its own simplify fails here, also when
            // reached through simplifyChildren.
            throw needsEngine("Expression.simplify");
        }

        public virtual Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            // Saxon's default type-checks the operands and returns the expression itself; this
            // stub throws instead.
            throw needsEngine("Expression.typeCheck");
        }

        /// <summary>Replaces each operand by its simplified form.</summary>
        protected void simplifyChildren()
        {
            foreach (Operand o in operands())
            {
                o.setChildExpression(o.getChildExpression().simplify());
            }
        }

        protected void typeCheckChildren(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            foreach (Operand o in operands())
            {
                o.typeCheck(visitor, contextInfo);
            }
        }

        public virtual Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            // Saxon's default optimizes the operands and returns the expression itself; this stub
            // throws instead.
            throw needsEngine("Expression.optimize");
        }

        public virtual Expression unordered(bool retainAllNodes, bool forStreaming)
        {
            return this;
        }

        public virtual Expression copy(RebindingMap rebindings)
        {
            throw needsEngine("Expression.copy for " + getExpressionName());
        }

        public virtual PathMap.PathMapNodeSet addToPathMap(PathMap pathMap, PathMap.PathMapNodeSet pathMapNodeSet)
        {
            throw needsEngine("Expression.addToPathMap");
        }

        public virtual void export(ExpressionPresenter presenter)
        {
            throw needsEngine("Expression.export for " + getExpressionName());
        }

        // ---- evaluation: needs the full engine ----

        public virtual Item evaluateItem(XPathContext context)
        {
            // Saxon's default takes the first item from iterate, so a subclass need override only
            // one of the two; in this stub both throw, so a subclass must override each one that
            // gets called.
            throw needsEngine("Expression.evaluateItem for " + getExpressionName());
        }

        public virtual SequenceIterator iterate(XPathContext context)
        {
            // Saxon's default wraps the result of evaluateItem in a singleton iterator; this stub
            // throws instead, so effectiveBooleanValue also throws for a subclass that overrides
            // only evaluateItem.
            throw needsEngine("Expression.iterate for " + getExpressionName());
        }

        /// <summary>The string value of the (single, or absent) result: "" for an empty result.</summary>
        public virtual UnicodeString evaluateAsString(XPathContext context)
        {
            Item item = evaluateItem(context);
            return item == null ? EmptyUnicodeString.getInstance() : item.getUnicodeStringValue();
        }

        public virtual bool effectiveBooleanValue(XPathContext context)
        {
            return ExpressionTool.effectiveBooleanValue(iterate(context));
        }

        public virtual void process(Outputter output, XPathContext context)
        {
            throw needsEngine("Expression.process for " + getExpressionName());
        }

        public virtual void evaluatePendingUpdates(XPathContext context, PendingUpdateList pul)
        {
            throw needsEngine("Expression.evaluatePendingUpdates for " + getExpressionName());
        }
    }
}
