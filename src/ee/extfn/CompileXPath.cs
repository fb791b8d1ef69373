/*
 * Compiles an XPath expression or pattern string at run time for the saxon:compile-xpath function
 * and returns a map holding the exported expression tree and its static type code. call reads a
 * map of static options and a map of local variables with their slot numbers, and declares
 * namespaces, variables and functions in an IndependentContext. It builds a function library from
 * the calling package plus signature-only stub functions, and then parses the text through make or
 * Pattern.make and type-checks the result. setSlots then gives stack slots to local bindings the
 * compile left without one, and isGlobalReference turns references to the listed globals into
 * GlobalVariableReferences. LocalFunctionLibrary holds the stub functions, keyed by name and
 * arity.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Api;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.style;
using Saxon.Hej.sxpath;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Impl.DataModel;
using Saxon.Impl.Helpers;
using EnterpriseConfiguration = Saxon.Eej.config.EnterpriseConfiguration;

namespace Saxon.Eej.ee.extfn
{

    /// <summary>This class implements the saxon:compile-xpath function</summary>
    public class CompileXPath : SystemFunction
    {
        /// <summary>
        /// Default namespace used when exporting the compiled tree, and the namespace of the arg
        /// child elements read from global function declarations.
        /// </summary>
        private const string exportURI = NamespaceConstant.SAXON_XSLT_EXPORT;

        /// <summary>
        /// Implement the saxon:compile-xpath function
        /// </summary>
        public override MapItem call(XPathContext context, Sequence[] arguments)
        {
            Controller controller = context.getController();
            Configuration config = controller.getConfiguration();
            // Only the first item of each argument is used: argument 0 is the expression text,
            // argument 1 the static options map and argument 2 the map of local variables.
            AtomicValue exprValue = (AtomicValue)arguments[0].head();
            MapItem statics = (MapItem)arguments[1].head();
            // The local variable map may be null, and it is checked before it is read below.
            MapItem dynamics = (MapItem)arguments[2].head();

            // Selects pattern or expression compilation; if the entry is absent or holds anything
            // other than "pattern", the text is compiled as an expression.
            StringValue kind = (StringValue)statics.get(StringValue.bmp("type"));

            string exprText = exprValue.getStringValue();
            IndependentContext ic = new IndependentContext(config);
            // Compile warnings go to the calling controller with the source text prefixed, so a
            // warning W on "a/b" is reported as "In dynamic expression {a/b}: W".
            ic.setWarningHandler((msg, locator) => {
                string message = "In dynamic expression {" + exprText + "}: " + msg;
                context.getController().warning(message, null, null);
            });


            BooleanValue bcValue = (BooleanValue)statics.get(StringValue.bmp("backwardCompatibility"));
            // A missing entry counts as false.
            ic.setBackwardsCompatibilityMode(bcValue != null && bcValue.getBooleanValue());

            BooleanValue caughtValue = (BooleanValue)statics.get(StringValue.bmp("inCatch"));
            // Passed to make, which sets the parser's catch depth to 1 when it is true.
            bool inCatch = caughtValue != null && caughtValue.getBooleanValue();

            StringValue targetType = (StringValue)statics.get(StringValue.bmp("context-type"));
            // Stays as any item type and is the context item type used for type checking after
            // parsing.
            ItemType ct = AnyItemType.getInstance();

            // Declare the namespaces

            MapItem namespaces = (MapItem)statics.get(StringValue.bmp("namespaces"));
            if (namespaces != null)
            {

                // Each key is a prefix and its value is the URI; the value "~" asks for the
                // conventional URI of that prefix.
                AtomicIterator keys = namespaces.keys();
                AtomicValue key;
                while ((key = (AtomicValue)keys.next()) != null)
                {
                    string prefix = key.getStringValue();
                    string uri = namespaces.get(key).getUnicodeStringValue().ToString();
                    if (uri.Equals("~"))
                    {
                        uri = NamespaceConstant.getUriForConventionalPrefix(prefix);
                    }
                    // If no conventional URI exists, only the prefixes map and array get fixed
                    // URIs, and any other prefix raises an error.
                    if (uri == null)
                    {
                        switch (prefix)
                        {
                            case "map":
                                uri = NamespaceConstant.MAP;
                                break;
                            case "array":
                                uri = NamespaceConstant.ARRAY;
                                break;
                            default:
                                throw new XPathException("Unknown URI for defaulted prefix " + prefix);
                        }
                    }

                    ic.declareNamespace(prefix, uri);
                }
            }

            // Declare the variables

            MapItem globalVariablesMap = (MapItem)statics.get(StringValue.bmp("globals"));
            // Keeps the key strings exactly as supplied; isGlobalReference later compares variable
            // references against them.
            List<string> globalVariables = new List<string>();
            if (globalVariablesMap != null)
            {
                AtomicIterator keys = globalVariablesMap.keys();
                AtomicValue key;
                while ((key = (AtomicValue)keys.next()) != null)
                {
                    globalVariables.Add(key.getStringValue());
                    // Each value is a node whose sType attribute holds the type string given to
                    // makeType.
                    string typeName = ((NodeInfo)globalVariablesMap.get(key)).getAttributeValue("", "sType");
                    ic.declareVariable(StructuredQName.fromClarkName(key.getStringValue())).setRequiredType(makeType(typeName));
                }
            }

            // Each standard error variable is declared, so the expression can refer to it without
            // supplying it.
            foreach (StructuredQName sq in StandardNames.errorVariables)
            {
                ic.declareVariable(sq);
            }

            // Records the highest slot number used by the supplied locals, so that slots given out
            // later start above it.
            int localStackFrameSize = 0;

            if (dynamics != null)
            {

                AtomicIterator keys = dynamics.keys();
                AtomicValue key;
                while ((key = (AtomicValue)keys.next()) != null)
                {
                    // Each entry is a sequence whose item 1 is the slot number and item 2 the type
                    // string; for example (x, 3, "map(*)") gives slot 3 with a single-map type and
                    // raises localStackFrameSize to at least 3.
                    SequenceExtent entry = (SequenceExtent)dynamics.get(key);
                    int slot = (int)((Int64Value)entry.itemAt(1)).longValue();
                    string typeName = entry.itemAt(2).getStringValue();
                    if (slot > localStackFrameSize)
                    {
                        localStackFrameSize = slot;
                    }
                    XPathVariable var = ic.declareVariable(StructuredQName.fromClarkName(key.getStringValue()));
                    var.setSlotNumber(slot);
                    var.setRequiredType(makeType(typeName));
                }
            }

            // Declare the functions

            FunctionLibraryList lib = new FunctionLibraryList();
            LocalFunctionLibrary localfns = new LocalFunctionLibrary(context.getConfiguration());
            // Copies the calling package's function libraries in order, so an earlier library
            // keeps priority over a later one.
            foreach (FunctionLibrary f in ((StylesheetPackage) getRetainedStaticContext().getPackageData()).getFunctionLibrary().getLibraryList())
            {
                // The fn built-in set is replaced at the same position by the XPath 3.1, XSLT 3.0
                // and enterprise vendor function sets.
                if (f is BuiltInFunctionSet && ((BuiltInFunctionSet)f).getNamespace().Equals(NamespaceConstant.FN))
                {
                    lib.addFunctionLibrary(XPath31FunctionSet.getInstance());
                    lib.addFunctionLibrary(XSLT30FunctionSet.getInstance());
                    lib.addFunctionLibrary(new VendorFunctionSetEE((EnterpriseConfiguration)config));
                }
                else if (f is StylesheetFunctionLibrary || f is ExecutableFunctionLibrary)
                {
                    // Stylesheet and executable function libraries are wrapped before being added;
                    // other libraries are added unchanged.
                    lib.addFunctionLibrary(new PublicStylesheetFunctionLibrary(f));
                }
                else
                {
                    lib.addFunctionLibrary(f);
                }
            }
            MapItem globalFunctionsMap = (MapItem)statics.get(StringValue.bmp("globalFunctions"));
            // This parser and the fresh context env are used only to parse the as attributes of
            // global functions.
            XPathParser parser = config.newExpressionParser("XP", false, 31);

            StaticContext env = new IndependentContext(config);
            if (globalFunctionsMap != null)
            {

                // Matches child elements named arg in the export namespace; each match becomes one
                // parameter.
                NameTest nt = new NameTest(Saxon.Hej.type.Type.ELEMENT, exportURI, "arg", config.getNamePool());

                StylesheetPackage pack = new StylesheetPackage(config);
                AtomicIterator keys = globalFunctionsMap.keys();
                AtomicValue key;
                while ((key = (AtomicValue)keys.next()) != null)
                {
                    string name = key.getStringValue();
                    NodeInfo fun = (NodeInfo)globalFunctionsMap.get(key);
                    // The map value is a node whose parent carries the as attribute and the arg
                    // children.
                    fun = fun.getParent();
                    SequenceType st = SequenceType.ANY_SEQUENCE;
                    string type = fun.getAttributeValue("", "as");
                    if (type != null)
                    {
                        st = (SequenceType)parser.parseSequenceType(type, env);
                    }
                    // The key has the form name#arity; for example "Q{u}f#2" splits into "Q{u}f"
                    // and "2", which gives arity 2.
                    string[] parts = Regex.Split(name, "#");

                    int aritu;
                    try
                    {
                        aritu = Saxon.Impl.Helpers.Utils.ParseInt(parts[1]);
                    }
                    catch (NumberFormatException)
                    {
                        // A non-numeric arity after the # becomes an XPathException.
                        throw new XPathException("Function arity must be an integer");
                    }

                    SymbolicName.F fnSym = new SymbolicName.F(StructuredQName.fromClarkName(parts[0]), aritu);
                    UserFunction clientFn = new UserFunction();
                    clientFn.setFunctionName(fnSym.getComponentName());
                    // The component belongs to a fresh package that serves as both its package and
                    // its owner, with public visibility.
                    Component uc = Component.makeComponent(clientFn,
                        Visibility.PUBLIC, //Visibility vis,
                        VisibilityProvenance.DEFAULTED,     //VisibilityProvenance provenance,
                        pack,  //Package pack,
                        pack);                      //Component owner);
                    clientFn.setDeclaringComponent(uc);
                    clientFn.setResultType(st);
                    // Only the signature comes from the declaration; the body is a string literal
                    // built from the key, for example "BODY(Q{u}f#2)".
                    clientFn.setBody(new StringLiteral("BODY(" + name + ")"));
                    // The array is sized from the arity in the key, while a counts the arg
                    // children actually found.
                    UserFunctionParameter[] params1 = new UserFunctionParameter[aritu];
                    int a = 0;
                    NodeInfo arg;
                    AxisIterator iter = fun.iterateAxis(AxisInfo.CHILD, nt);
                    while ((arg = (NodeInfo)iter.next()) != null)
                    {
                        UserFunctionParameter var = new UserFunctionParameter();
                        string argName = arg.getAttributeValue("", "name");
                        st = SequenceType.ANY_SEQUENCE;
                        type = fun.getAttributeValue("", "as");
                        if (type != null)
                        {
                            st = (SequenceType)parser.parseSequenceType(type, env);
                        }

                        var.setRequiredType(st);
                        var.setVariableQName(StructuredQName.fromEQName(argName));

                        params1[a++] = var;
                    }

                    clientFn.setParameterDefinitions(params1);
                    // The stack frame has one slot for each parameter found.
                    clientFn.setStackFrameMap(new SlotManager(a));
                    localfns.addFunction(clientFn);
                }
            }
            // The stub functions come last in the list, after every library copied from the
            // package.
            lib.addFunctionLibrary(localfns);
            ic.setFunctionLibrary(lib);

            Expression expr;
            try
            {
                if (kind != null && "pattern".Equals(kind.getStringValue()))
                {
                    // Patterns are built by Pattern.make; expressions go through make, starting at
                    // offset 0 with no code injector.
                    expr = Pattern.make(exprText, ic, null);
                }
                else
                {
                    expr = make(exprText, ic, 0, 0, null, inCatch);
                }
            }
            catch (XPathException e)
            {
                // Any static error is rethrown with code XTDE3160 and a message that includes both
                // the original message and the expression text.
                XPathException d = new XPathException("Static error in XPath expression supplied to saxon:compile-XPath: " + e.Message + ". Expression: {" + exprText + "}");
                d.setErrorCode("XTDE3160");
                throw d;
            }


            ExpressionVisitor visitor = new ExpressionVisitor(config);
            visitor.setStaticContext(ic);

            expr = expr.typeCheck(visitor, new ContextItemStaticInfo(ct, false));
            // Note, there is a static context available here
            // Create implicit variable declarations that replicate the global definitions
            Dictionary<StructuredQName, LocalVariableBinding> internalSlotMap = new Dictionary<StructuredQName, LocalVariableBinding>();
            // New slots start one above the highest supplied slot; for example, if the highest
            // dynamic slot is 3, the first unallocated binding gets slot 4.
            expr = setSlots(expr, globalVariables, internalSlotMap, localStackFrameSize + 1);


            Builder xb = controller.makeBuilder();
            xb.setTiming(false);
            ExpressionPresenter ep = new ExpressionPresenter(config, xb);
            ep.setDefaultNamespace(exportURI);
            expr.export(ep);
            // The export writes into the builder's tree, and the first child of that tree's root
            // is the node returned under "expr".
            NodeInfo ephemeralTree = (NodeInfo)xb.getCurrentRoot().iterateAxis(AxisInfo.CHILD).next();
            // The static type is returned as its alpha code under the key "type".
            StringValue staticType = new StringValue(expr.getStaticType().toAlphaCode());

            ImmMap resultMap = new ImmMap();
            resultMap.initialPut(StringValue.bmp("expr"), ephemeralTree);
            resultMap.initialPut(StringValue.bmp("type"), staticType);

            return resultMap;
        }

        /// <summary>
        /// Make a very limited stab at parsing a string representation of a sequence type
        /// </summary>
        /// <param name="type">a string representation of the type</param>
        /// <returns>the corresponding SequenceType</returns>

        SequenceType makeType(string type)
        {
            // Only a string starting with "map(" gives a specific type, exactly one map of any
            // type; anything else, such as "xs:string", gives any sequence.
            SequenceType result = SequenceType.ANY_SEQUENCE;
            if (type.StartsWith("map("))
            {
                result = new SequenceType(MapType.ANY_MAP_TYPE, StaticProperty.EXACTLY_ONE);
            }
            return result;
        }


        /// <summary>Make a sub-expression, in the current container, by parsing a
        /// source text. The sub-expression must be delimited by strings supplied in the
        /// arguments start and terminator (if terminator>=0). The method must
        /// update the value of start to indicate where the subsidiary expresion ended</summary>
        /// <exception cref="Saxon.Hej.trans.XPathException">if parsing fails</exception>

        public static Expression make(string expression, StaticContext env, int start, int terminator,
                                      CodeInjector codeInjector, bool inCatch)
        {
            int langVersion = env.getXPathVersion();
            // The parser uses the XPath version reported by the supplied static context.
            XPathParser parser = env.getConfiguration().newExpressionParser("XP", false, langVersion);
            if (inCatch)
            {
                parser.setCatchDepth(1);
            }
            if (codeInjector != null)
            {
                parser.setCodeInjector(codeInjector);
            }
            if (terminator == -1)
            {
                // A terminator of -1 means the parser reads to the end of the text.
                terminator = Token.EOF;
            }
            Expression exp = parser.parse(expression, start, terminator, env);
            // The retained static context is attached to the whole tree before it is simplified
            // and returned.
            ExpressionTool.setDeepRetainedStaticContext(exp, env.makeRetainedStaticContext());
            return exp.simplify();
        }

        Expression setSlots(Expression expr, List<string> globals, Dictionary<StructuredQName, LocalVariableBinding> internalSlotMap, int nextSlot)
        {
            // If the root itself refers to a listed global, the replacement is returned in its
            // place and its subtree is not walked.
            Expression vr = isGlobalReference(expr, globals);
            if (vr != null)
            {
                return vr;
            }
            if (expr is Assignation)
            {
                Assignation assignation = (Assignation)expr;
                // An assignation whose slot number is -999 gets the next slot, and its binding is
                // recorded by variable name.
                if (assignation.getLocalSlotNumber() == -999)
                {
                    StructuredQName var = assignation.getVariableQName();
                    LocalVariableBinding binding = new LocalVariableBinding(var, assignation.getStaticType());
                    binding.setSlotNumber(nextSlot);
                    assignation.setSlotNumber(nextSlot);
                    MapUtils.Put(internalSlotMap, var, binding);
                    nextSlot++;
                }
            }

            if (expr is LocalVariableReference)
            {
                LocalVariableReference vref = (LocalVariableReference)expr;
                // A reference whose binding has slot -999 is rebound to the binding recorded under
                // the same name; because a parent is handled before its operands, an assignation
                // is recorded before the references in its body are reached.
                if (vref.getBinding().getLocalSlotNumber() == -999)
                {
                    StructuredQName name = vref.getVariableName();
                    vref.fixup(MapUtils.Get(internalSlotMap, name));
                }
            }

            // Child operands that refer to a listed global are replaced in place; all other
            // children are walked recursively.
            foreach (Operand o in expr.operands())
            {
                Expression child = o.getChildExpression();
                vr = isGlobalReference(child, globals);
                if (vr != null)
                {
                    o.setChildExpression(vr);
                }
                else
                {
                    setSlots(child, globals, internalSlotMap, nextSlot);
                }
            }

            return expr;
        }

        Expression isGlobalReference(Expression expr, List<string> globals)
        {
            if (expr is VariableReference)
            {
                string name = ((VariableReference)expr).getEQName();
                // An unprefixed name is turned into EQName form before the lookup, so x becomes
                // "Q{}x".
                if (!name.StartsWith("Q{"))
                {
                    name = "Q{}" + name;
                }
                if (globals.Contains(name))
                {
                    // The new global reference keeps the variable name and the retained static
                    // context of the reference it replaces; when the name is not listed, the
                    // method returns null.
                    GlobalVariableReference vref = new GlobalVariableReference(((VariableReference)expr).getVariableName());
                    vref.setRetainedStaticContext(expr.getRetainedStaticContext());
                    
                        return vref;

                }
            }
            return null;
        }

        /// <summary>
        /// Function library holding the signature-only stub functions built in call, looked up by
        /// exact name and arity.
        /// </summary>
        private class LocalFunctionLibrary : ExecutableFunctionLibrary
        {
            private readonly Dictionary<SymbolicName.F, UserFunction> lib = new Dictionary<SymbolicName.F, UserFunction>();

            public LocalFunctionLibrary(Configuration config) : base(config) { }

            public override bool isAvailable(SymbolicName.F functionName, int languageLevel)
            {
                // Availability depends only on the name and arity pair; the language level is
                // ignored.
                return lib.ContainsKey(functionName);
            }

            public override Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext)
            {
                return MapUtils.Get(lib, functionName);
            }

            public override Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons)
            {
                UserFunction fn = MapUtils.Get(lib, functionName);
                // Returning null for an unknown name lets the lookup fall through to the other
                // libraries in the list.
                if (fn == null) return null;
                // Replaces the function's parameter definitions with one any-sequence parameter
                // for each supplied argument, then returns a call that carries those arguments and
                // the function's name.
                UserFunctionParameter[] declaredParams = new UserFunctionParameter[staticArgs.Length];
                int i = 0;
                foreach (Expression param in staticArgs)
                {
                    UserFunctionParameter p = new UserFunctionParameter();
                    p.setRequiredType(SequenceType.ANY_SEQUENCE);
                    declaredParams[i++] = p;
                }
                fn.setParameterDefinitions(declaredParams);
                UserFunctionCall call = new UserFunctionCall();
                call.setArguments(staticArgs);
                call.setFunctionName(functionName.getComponentName());
                return call;
            }

            public override FunctionLibrary copy()
            {
                return null;
            }

            public override void addFunction(UserFunction fn)
            {
                // The key is built from the function's own name and arity, so it matches what
                // isAvailable and bind look up.
                MapUtils.Put(lib, new SymbolicName.F(fn.getFunctionName(), fn.getArity()), fn);
            }
        }
    }
}
