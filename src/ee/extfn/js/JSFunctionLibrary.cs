/*
 * Resolves calls to functions in the global JavaScript namespace by rewriting each one as
 * ixsl:call(ixsl:window(), local-name, array of arguments). Calls in any other namespace are
 * reported as unavailable and left unbound by returning null. No function items are supplied, copy
 * returns the same instance, and setConfiguration does nothing, so the library keeps no state.
 */
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.extfn.js;

/**
 * The function library that supports references to extension functions in the global JavaScript
 * namespace. These function calls are mapped to call(...) calls on the corresponding property of the js
 * namespace.
 */
public class JSFunctionLibrary : FunctionLibrary {
    public bool isAvailable(SymbolicName.F functionName, int languageLevel) {
        return "http://weldelia.com/ns/globalJS".Equals(functionName.getComponentName().getURI());
    }

    /*@Nullable*/
    /*@CheckForNull*/
    public Expression bind(SymbolicName.F functionName, Expression[] staticArgs, StaticContext env, IList<string> reasons) {
        StructuredQName qName = functionName.getComponentName();

        if ("http://weldelia.com/ns/globalJS".Equals(qName.getURI())) {
            // create a JS binding
            try {
                Expression window = IXSLFunctionSet.getInstance().makeFunction("window", 0).makeFunctionCall();
                // The static arguments are packed into one square array. For example, a call to
                // local name alert with the single argument 'hi' becomes ixsl:call(ixsl:window(),
                // 'alert', ['hi']).
                var f = IXSLFunctionSet.getInstance().makeFunction("call", 3).makeFunctionCall(
                        window,
                        new StringLiteral(qName.getLocalPart()),
                        new SquareArrayConstructor(Arrays.asList(staticArgs)));
                f.setRetainedStaticContext(env.makeRetainedStaticContext());
                return f;
            } catch (XPathException err) {
                // Construction errors are not thrown: the message is added to reasons and null is
                // returned, so the caller can explain why binding failed.
                reasons.Add(err.Message);
                return null;
            }
        } else {
            return null;
        }
    }

    public FunctionLibrary copy() {
        // Returning the same instance works because the library holds no fields.
        return this;
    }

    public Function getFunctionItem(SymbolicName.F functionName, StaticContext staticContext) {
        return null;
    }

    public virtual void setConfiguration(Configuration config) {
    }
}
