using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.ma.map;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.expr;
using Saxon.Hej.ma.arrays;
using Saxon.Ejava.util;
using Saxon.Hej.s9api;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;

namespace Saxon.Eej.ee.extfn.js;

/**
 * An implementation of the extension functions in the interactive XSLT namespace.
 * These are all XSLT 3.0 functions
 * that can only be executed in the context of a transformation that is creating JavaScript output by
 * being linked to the Saxon-JS product (on the web server or in the browser).
 */
public class IXSLFunctionSet : BuiltInFunctionSet {
    /// <summary>
    /// Property flags passed as the last argument of register(). The numeric values are used as
    /// they stand.
    /// </summary>
    private const int INTERACTIVE = 8704;
    private const int CONTEXT_DOCUMENT_NODESET = 31236;

    /// <summary>
    /// Built eagerly and the constructor is private, so every caller registers against, and looks
    /// up from, one shared function table.
    /// </summary>
    private static readonly IXSLFunctionSet THE_INSTANCE = new IXSLFunctionSet();

    public static IXSLFunctionSet getInstance() {
        return THE_INSTANCE;
    }

    private IXSLFunctionSet() {
        init();
    }

    /// <summary>
    /// Each register() call fixes the name, arity, implementing class, result type and result
    /// cardinality, and each arg() declares one parameter. The style instructions look these
    /// entries up by name and arity and cast the result to Stub. Renaming an entry, changing its
    /// arity, or giving it a class other than Stub breaks their compile step. The two
    /// schedule-action entries differ only in the optional fourth map argument.
    /// </summary>
    private void init() {
        register("page", 0, typeof(Stub), NodeKindTest.DOCUMENT, ONE, INTERACTIVE);
        // Bound to Source rather than Stub, so it also works outside the browser runtime. It is
        // OPT because no global context item may have been supplied.
        register("source", 0, typeof(Source), NodeKindTest.DOCUMENT, OPT, LATE);
        register("window", 0, typeof(Stub), AnyItemType.getInstance(), ONE, LATE);
        register("query-params", 0, typeof(Stub), MapType.ANY_MAP_TYPE, ONE, INTERACTIVE);
        register("event", 0, typeof(Stub), AnyItemType.getInstance(), OPT, INTERACTIVE);
        register("location", 0, typeof(Stub), BuiltInAtomicType.STRING, ONE, INTERACTIVE);
        register("style", 1, typeof(Stub), MapType.ANY_MAP_TYPE, ONE, INTERACTIVE)
            .arg(0, AnyItemType.getInstance(), OPT, null);
        register("get", 2, typeof(Stub), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null);
        // call and eval use classes that return an empty sequence instead of Stub, so calling them
        // here yields nothing rather than raising an error.
        register("call", 3, typeof(Call), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, AnyFunctionType.getInstance(), ONE, null);
        register("contains", 2, typeof(Stub), BuiltInAtomicType.BOOLEAN, ONE, INTERACTIVE)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null);
        register("eval", 1, typeof(Eval), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, BuiltInAtomicType.STRING, ONE, null);
        register("apply", 2, typeof(Stub), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, AnyItemType.getInstance(), ONE, null)
            .arg(1, AnyFunctionType.getInstance(), ONE, null);
        register("schedule-action", 3, typeof(Stub), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, AnyItemType.getInstance(), STAR, null);
        register("schedule-action", 4, typeof(Stub), AnyItemType.getInstance(), STAR, INTERACTIVE)
            .arg(0, BuiltInAtomicType.INTEGER, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, AnyItemType.getInstance(), STAR, null)
            .arg(3, MapType.ANY_MAP_TYPE, OPT, null);
        // These entries are the compile targets of the set/remove instructions. Argument 0 is the
        // name, the middle argument is the value where there is one, and the last is the target
        // object.
        register("set-attribute", 3, typeof(Stub), AnyItemType.getInstance(), OPT, CONTEXT_DOCUMENT_NODESET)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, ONE, null)
            .arg(2, AnyItemType.getInstance(), ONE, null);
        register("remove-attribute", 2, typeof(Stub), AnyItemType.getInstance(), OPT, CONTEXT_DOCUMENT_NODESET)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyItemType.getInstance(), ONE, null);
        register("set-property", 3, typeof(Stub), AnyItemType.getInstance(), OPT, CONTEXT_DOCUMENT_NODESET)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyItemType.getInstance(), OPT, null)
            .arg(2, AnyItemType.getInstance(), ONE, null);
        register("remove-property", 2, typeof(Stub), AnyItemType.getInstance(), OPT, CONTEXT_DOCUMENT_NODESET)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, AnyItemType.getInstance(), ONE, null);
        register("set-style", 3, typeof(Stub), AnyItemType.getInstance(), OPT, CONTEXT_DOCUMENT_NODESET)
            .arg(0, BuiltInAtomicType.STRING, ONE, null)
            .arg(1, BuiltInAtomicType.STRING, OPT, null)
            .arg(2, AnyItemType.getInstance(), ONE, null);

    }

    public override string getNamespace() {
        return "http://weldelia.com/ns/interactiveXSLT";
    }

    public override string getConventionalPrefix() {
        // Namespace is not normally bound in source, but when it is, it uses this prefix
        return "ixsl";
    }

    /**
     * A system function in the interactive XSLT namespace
     * that is bound to a Saxon extension element defined in the same namespace
     */
    public class Stub : SystemFunction {
        /*@NotNull*/
        public override Sequence call(XPathContext context, Sequence[] args) {
            // Every evaluation outside the browser runtime fails here with the function's local
            // name, e.g. "ixsl:set-style is available only in SaxonJS".
            throw new XPathException("ixsl:" + getDetails().name.getLocalPart() + " is available only in SaxonJS");
        }
    }

    /**
     * Custom implementation of ixsl:source(), returning the global context item.
     */
    public class Source : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {

            // Returns the controller's global context item, or an empty sequence when it is
            // absent, which the OPT cardinality permits.
            Item item = context.getController().getGlobalContextItem();
            if (item == null) {
                return EmptySequence.getInstance();
            }
            return item;
        }
    }

    /**
     * Implementation of ixsl:schedule-action. The documents whose URIs are listed in the
     * second argument are loaded, after which the action supplied as the third argument is evaluated.
     * If no document URIs are supplied, the result is an empty sequence.
     */
    public class ScheduleActionFn : SystemFunction {
        internal Location location;

        /// <summary>
        /// The third argument is wrapped in a literal holding the expression itself, so it is not
        /// evaluated as an ordinary argument; call() unwraps and evaluates it. The first argument's
        /// location is kept for errors raised while documents load.
        /// </summary>
        public override Expression makeFunctionCall(params Expression[] arguments) {
            Expression[] args = Arrays.copyOf(arguments, arguments.Length);
            args[2] = Literal.makeLiteral(new ObjectValue<Expression>(arguments[2]));
            ExpressionTool.copyLocationInfo(arguments[2], args[2]);
            location = arguments[0].getLocation(); // for error use, at run-time
            return base.makeFunctionCall(args);
        }

        /*@NotNull*/
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            IntegerValue waitDuration = (IntegerValue)arguments[0].head();
            StringValue sMethod = (StringValue)arguments[1].head();
            Expression action = ((ObjectValue<Expression>)arguments[2].head()).getObject();

            // An empty second argument gives null here; the action is then not run and the result
            // is empty.
            if (sMethod != null) {
                // The value is split on whitespace, and each token is a URI resolved against the
                // static base URI.
                AtomicIterator templates = new Whitespace.Tokenizer(sMethod.getUnicodeStringValue());
                string baseURI = getRetainedStaticContext().getStaticBaseUriString();
                PackageData pd = getRetainedStaticContext().getPackageData();
                ParseOptions options = context.getConfiguration().getParseOptions();
                var fn = ItemMapper.of((Item token) => DocumentFn.makeDoc(token.getStringValue(),
                        baseURI,
                        pd,
                        options,
                        context,
                        location,
                        false));

                // Grounding forces every listed document to be loaded, possibly on several
                // threads, before the action runs. The loaded values themselves are discarded.
                SequenceTool.toGroundedValue(context.getConfiguration().getMultithreadedItemMappingIterator(templates, fn));

                // Execute the action itself
                return new LazySequence(action.iterate(context));
            }
            return EmptySequence.getInstance();
        }
    }

    /// <summary>
    /// Returns an empty sequence for any arguments.
    /// </summary>
    public class Call : SystemFunction {
        /*@NotNull*/
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            return EmptySequence.getInstance();
        }
    }

    // Eval of a string of JavaScript code is not supported in Saxon PE or EE
    public class Eval : SystemFunction {
        /*@NotNull*/
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            return EmptySequence.getInstance();
        }
    }
}
