// Plain stand-in for the core engine's registry of built-in functions: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Hej.functions.registry
{
    /// <summary>
    /// A set of built-in functions in one namespace. Each function is registered with its name, arity,
    /// implementing class, result type and properties, and with the types of its arguments; a lookup by
    /// name and arity finds the entry and makes an instance of the implementing class.
    /// </summary>
    public abstract class BuiltInFunctionSet : FunctionLibrary
    {
        // Cardinalities of results and arguments.
        public const int ONE = StaticProperty.EXACTLY_ONE;
        public const int OPT = StaticProperty.ALLOWS_ZERO_OR_ONE;
        public const int STAR = StaticProperty.ALLOWS_ZERO_OR_MORE;

        // Function properties (distinct bit flags, kept in Entry.properties).
        public const int LATE = 1 << 9;
        public const int SIDE = 1 << 20;
        public const int CTRL = 1 << 21;

        // Argument usages (distinct bit flags above the cardinality bits, combined with a cardinality in arg()).
        public const int ABS = 1 << 24;
        public const int INS = 1 << 25;
        public const int TRA = 1 << 26;

        /// <summary>The result of an argument that is an empty sequence, for arg(..., EMPTY).</summary>
        public static readonly Sequence EMPTY = EmptySequence.getInstance();

        private readonly Dictionary<string, Entry> functionTable = new Dictionary<string, Entry>();

        /// <summary>The registry entry of one function: its signature and properties.</summary>
        public class Entry
        {
            public StructuredQName name;
            public System.Type implementationClass;
            public int arity;
            public ItemType itemType;
            public int cardinality;
            public int properties;
            public ItemType[] argumentTypes;
            public int[] argumentOptions;
            public Sequence[] resultIfEmpty;
            public OptionsParameter optionDetails;

            /// <summary>Record the type, cardinality/usage and empty-argument result of argument number a.</summary>
            public Entry arg(int a, ItemType type, int options, Sequence resultIfEmpty)
            {
                argumentTypes[a] = type;
                argumentOptions[a] = options;
                this.resultIfEmpty[a] = resultIfEmpty;
                return this;
            }

            public Entry setOptionDetails(OptionsParameter options)
            {
                optionDetails = options;
                return this;
            }
        }

        private static string key(string localName, int arity)
        {
            return localName + "#" + arity;
        }

        /// <summary>Register a function; the returned entry takes the argument details.</summary>
        public Entry register(string name, int arity, System.Type implementationClass, ItemType itemType, int cardinality, int properties)
        {
            Entry e = new Entry();
            e.name = new StructuredQName(getConventionalPrefix(), getNamespace(), name);
            e.implementationClass = implementationClass;
            e.arity = arity;
            e.itemType = itemType;
            e.cardinality = cardinality;
            e.properties = properties;
            e.argumentTypes = new ItemType[arity];
            e.argumentOptions = new int[arity];
            e.resultIfEmpty = new Sequence[arity];
            functionTable[key(name, arity)] = e;
            return e;
        }

        /// <summary>
        /// Register forms of a function with fewer arguments (arities min to max) that share the entry
        /// "name#arity" given: each takes the leading arguments of the full form.
        /// </summary>
        public void registerReducedArityVariants(string functionKey, int min, int max)
        {
            Entry master = functionTable[functionKey];
            for (int arity = min; arity <= max; arity++)
            {
                Entry e = new Entry();
                e.name = master.name;
                e.implementationClass = master.implementationClass;
                e.arity = arity;
                e.itemType = master.itemType;
                e.cardinality = master.cardinality;
                e.properties = master.properties;
                e.argumentTypes = new ItemType[arity];
                e.argumentOptions = new int[arity];
                e.resultIfEmpty = new Sequence[arity];
                Array.Copy(master.argumentTypes, e.argumentTypes, arity);
                Array.Copy(master.argumentOptions, e.argumentOptions, arity);
                Array.Copy(master.resultIfEmpty, e.resultIfEmpty, arity);
                e.optionDetails = master.optionDetails;
                functionTable[key(master.name.getLocalPart(), arity)] = e;
            }
        }

        /// <summary>Copy all entries of another function set into this one.</summary>
        public void importFunctionSet(BuiltInFunctionSet importee)
        {
            foreach (KeyValuePair<string, Entry> e in importee.functionTable)
            {
                functionTable[e.Key] = e.Value;
            }
        }

        /// <summary>Find the entry for a local name and arity, or null.</summary>
        private Entry getFunctionDetails(string name, int arity)
        {
            functionTable.TryGetValue(key(name, arity), out Entry e);
            return e;
        }

        /// <summary>Make an instance of the function with this local name and arity, or null if none is registered.</summary>
        public SystemFunction makeFunction(string name, int arity)
        {
            Entry entry = getFunctionDetails(name, arity);
            if (entry == null)
            {
                return null;
            }
            SystemFunction f = (SystemFunction)Activator.CreateInstance(entry.implementationClass, true);
            f.setDetails(entry);
            f.setArity(arity);
            return f;
        }

        /// <summary>The namespace of the functions in this set (the standard function namespace by default).</summary>
        public virtual string getNamespace()
        {
            return NamespaceConstant.FN;
        }

        public virtual string getConventionalPrefix()
        {
            return "fn";
        }

        private Entry find(SymbolicName.F functionName)
        {
            StructuredQName q = functionName.getComponentName();
            if (q.getURI() != getNamespace())
            {
                return null;
            }
            return getFunctionDetails(q.getLocalPart(), functionName.getArity());
        }

        public virtual bool isAvailable(SymbolicName.F functionName, int languageLevel)
        {
            return find(functionName) != null;
        }

        public virtual Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
        {
            Entry entry = find(functionName);
            if (entry == null)
            {
                return null;
            }
            SystemFunction f = makeFunction(entry.name.getLocalPart(), functionName.getArity());
            f.setRetainedStaticContext(env.makeRetainedStaticContext());
            return f.makeFunctionCall(staticArgs);
        }

        public virtual Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
        {
            Entry entry = find(functionName);
            if (entry == null)
            {
                return null;
            }
            SystemFunction f = makeFunction(entry.name.getLocalPart(), functionName.getArity());
            f.setRetainedStaticContext(staticContext.makeRetainedStaticContext());
            return f;
        }

        public virtual FunctionLibrary copy()
        {
            return this;
        }
    }
}
