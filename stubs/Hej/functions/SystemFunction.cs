// Plain stand-in for the core engine's base class of built-in (system) functions: only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.functions.registry;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.functions
{
    /// <summary>
    /// A built-in function: it knows its registry entry (name, signature, properties), its arity and the
    /// static context of the call, and computes its result in <see cref="call"/>.
    /// </summary>
    public abstract class SystemFunction : Function
    {
        private int arity;
        private BuiltInFunctionSet.Entry details;
        private RetainedStaticContext retainedStaticContext;

        /// <summary>Make a call on a function of the core function library (fn: namespace).</summary>
        public static Expression makeCall(string name, RetainedStaticContext rsc, params Expression[] arguments)
        {
            SystemFunction f = makeFunction(name, rsc, arguments.Length);
            Expression call = f.makeFunctionCall(arguments);
            call.setRetainedStaticContext(rsc);
            return call;
        }

        /// <summary>Make an instance of a function of the core function library (fn: namespace).</summary>
        public static SystemFunction makeFunction(string name, RetainedStaticContext rsc, int arity)
        {
            SystemFunction f = XPath31FunctionSet.getInstance().makeFunction(name, arity);
            if (f == null)
            {
                throw new NotSupportedException("fn:" + name + "#" + arity + ": the core function library needs the full engine, which this stand-in does not contain");
            }
            f.setRetainedStaticContext(rsc);
            return f;
        }

        /// <summary>Call a function item with the supplied arguments.</summary>
        public static Sequence dynamicCall(Function f, XPathContext context, Sequence[] args)
        {
            return f.call(context, args);
        }

        public virtual int getArity()
        {
            return arity;
        }

        public virtual void setArity(int arity)
        {
            this.arity = arity;
        }

        public virtual BuiltInFunctionSet.Entry getDetails()
        {
            return details;
        }

        public virtual void setDetails(BuiltInFunctionSet.Entry entry)
        {
            this.details = entry;
        }

        public virtual StructuredQName getFunctionName()
        {
            return details == null ? null : details.name;
        }

        public virtual RetainedStaticContext getRetainedStaticContext()
        {
            return retainedStaticContext;
        }

        public virtual void setRetainedStaticContext(RetainedStaticContext retainedStaticContext)
        {
            this.retainedStaticContext = retainedStaticContext;
        }

        public virtual string getStaticBaseUriString()
        {
            return retainedStaticContext == null ? null : retainedStaticContext.getStaticBaseUriString();
        }

        /// <summary>Make a static call on this function, with the given arguments.</summary>
        public virtual Expression makeFunctionCall(params Expression[] arguments)
        {
            Expression call = new SystemFunctionCall(this, arguments);
            call.setRetainedStaticContext(getRetainedStaticContext());
            return call;
        }

        /// <summary>Make an optimized call; null means that this function offers no special optimization.</summary>
        public virtual Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
        {
            return null;
        }

        /// <summary>Bounds of an integer result, or null when the function states none.</summary>
        public virtual IntegerValue[] getIntegerBounds()
        {
            return null;
        }

        /// <summary>Name of the streaming implementation, or null when the function declares none.</summary>
        public virtual string getStreamerName()
        {
            return null;
        }

        public abstract Sequence call(XPathContext context, Sequence[] arguments);

        /// <summary>The function type made from the registered argument and result types.</summary>
        public virtual FunctionItemType getFunctionItemType()
        {
            if (details == null)
            {
                return AnyFunctionType.getInstance();
            }
            SequenceType[] argTypes = new SequenceType[arity];
            for (int i = 0; i < arity; i++)
            {
                ItemType t = details.argumentTypes[i] ?? AnyItemType.getInstance();
                int card = details.argumentOptions[i] & StaticProperty.CARDINALITY_MASK;
                argTypes[i] = SequenceType.makeSequenceType(t, card);
            }
            return new SpecificFunctionType(argTypes, SequenceType.makeSequenceType(details.itemType, details.cardinality));
        }

        /// <summary>The annotations of the function (a built-in function has none).</summary>
        public virtual AnnotationList getAnnotations()
        {
            return AnnotationList.EMPTY;
        }

        public virtual string getDescription()
        {
            return ToString();
        }

        public virtual AtomicSequence atomize()
        {
            throw new XPathException("Cannot atomize a function item", "FOTY0013");
        }

        public virtual bool effectiveBooleanValue()
        {
            throw new XPathException("Effective boolean value is not defined for a function item", "FORG0006");
        }

        public virtual UnicodeString getUnicodeStringValue()
        {
            throw new XPathException("A function item has no string value", "FOTY0014");
        }

        public virtual string getStringValue()
        {
            throw new XPathException("A function item has no string value", "FOTY0014");
        }

        public override string ToString()
        {
            return (getFunctionName() == null ? GetType().Name : getFunctionName().getDisplayName()) + "#" + getArity();
        }
    }
}
