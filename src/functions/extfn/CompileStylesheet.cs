/*
 * Compiles a stylesheet supplied as a node tree at run time into a PreparedStylesheet and returns
 * it wrapped as an ObjectValue item.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
	/// <summary>
	/// Implementation of the compile-stylesheet() extension function.
	/// </summary>

	public class CompileStylesheet : SystemFunction
	{
        public override ObjectValue<PreparedStylesheet> call(XPathContext context, Sequence[] arguments)
        {
            // The first argument must be a node; any other item makes this cast fail.
            NodeInfo stylesheetRoot = (NodeInfo)arguments[0].head();

            var config = context.getConfiguration();
            // The compiler settings start from the configuration's defaults and then take the
            // calling context's error reporter and resource resolver, so compile errors are
            // reported and resources resolved as they are for the caller.
            var compilerInfo = new CompilerInfo(config.getDefaultXsltCompilerInfo());
            compilerInfo.setErrorReporter(context.getErrorReporter());
            compilerInfo.setResourceResolver(context.getResourceResolver());
            var stylesheet = Compilation.compileSingletonPackage(config, compilerInfo, stylesheetRoot.asActiveSource());
            return new ObjectValue<PreparedStylesheet>(stylesheet);
         }
    }
}
