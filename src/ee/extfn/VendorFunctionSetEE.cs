/*
 * Builds the registry of saxon: extension functions available with the enterprise configuration.
 * It first imports the set from VendorFunctionSetPE, then registers schema, stream, validate,
 * compile-XPath, marshal-type, parse-sequence-type and type against their implementing classes.
 * Each register call gives the name, arity, class, result type, result cardinality and properties,
 * and the chained arg calls declare each parameter's type and cardinality.
 */
using Saxon.Eej.config;
using Saxon.Eej.functions.extfn;
using Saxon.Hej.expr;
using Saxon.Hej.functions.registry;
using Saxon.Hej.lib;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn
{
	 /// <summary>
    /// This class defines the set of Saxon-EE extension functions in the namespace http://saxon.sf.net/
    /// </summary>


    public class VendorFunctionSetEE : BuiltInFunctionSet
    {
        /// <summary>
        /// Set in the constructor before init runs, because init passes it to the imported PE
        /// function set.
        /// </summary>
        protected internal EnterpriseConfiguration config;

        /// <summary>
        /// Create a VendorFunctionSetEE
        /// </summary>
        /// <param name="config"> the configuration</param>

        public VendorFunctionSetEE(EnterpriseConfiguration config)
        {
            this.config = config;
            init();
        }

        private void init()
        {
            // Imported before the registrations below, so the EE set also offers the PE functions.
            importFunctionSet(new VendorFunctionSetPE(this.config));

            // Both schema arities map to SchemaFn, whose call dispatches on the number of
            // arguments.
            register(
              "schema", 0, typeof(SchemaFn), AnyFunctionType.getInstance(), OPT, 0);

            register(
              "schema", 2, typeof(SchemaFn), AnyFunctionType.getInstance(), OPT, 0)
              .arg(0, BuiltInAtomicType.STRING, ONE, null)
              .arg(1, BuiltInAtomicType.QNAME, ONE, null);

            register(
              "stream", 1, typeof(StreamFn), AnyItemType.getInstance(), STAR, 0)
              .arg(0, AnyItemType.getInstance(), STAR, EMPTY);

            // All three validate arities share ValidateFn, which reads the options map only when
            // at least two arguments are present and the parameter map only when there are three.
            register(
              "validate", 1, typeof(ValidateFn), AnyFunctionType.getInstance(), OPT, 0)
              .arg(0, AnyNodeTest.getInstance(), OPT, null);

            register(
              "validate", 2, typeof(ValidateFn), AnyFunctionType.getInstance(), OPT, 0)
              .arg(0, AnyNodeTest.getInstance(), OPT, EMPTY)
              .arg(1, AnyFunctionType.getInstance(), ONE, null);

            register(
              "validate", 3, typeof(ValidateFn), AnyFunctionType.getInstance(), OPT, 0)
              .arg(0, AnyNodeTest.getInstance(), OPT, EMPTY)
              .arg(1, AnyFunctionType.getInstance(), ONE, null)
              .arg(2, AnyFunctionType.getInstance(), ONE, null);

            // Three functions share the CompileXPath class and are registered with the LATE
            // property.
            register(
              "compile-XPath", 3, typeof(CompileXPath), AnyItemType.getInstance(), ONE, LATE)
              .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY)
              .arg(1, AnyItemType.getInstance(), OPT, null)
              .arg(2, AnyItemType.getInstance(), OPT, null);

            register(
              "marshal-type", 1, typeof(CompileXPath), AnyFunctionType.getInstance(), ONE, LATE)
              .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY);

            register(
              "parse-sequence-type", 3, typeof(CompileXPath), AnyFunctionType.getInstance(), ONE, LATE)
              .arg(0, BuiltInAtomicType.STRING, ONE, EMPTY)
              .arg(1, NodeKindTest.ELEMENT, ONE, EMPTY)
              .arg(2, BuiltInAtomicType.STRING, OPT, null);

            // Declares a component function as the result type, matching what SchemaTypeFn
            // returns.
            register(
              "type", 1, typeof(SchemaTypeFn), SpecificFunctionType.COMPONENT_FUNCTION_TYPE, OPT, 0)
              .arg(0, AnyItemType.getInstance(), OPT, null);
        }


        public override string getNamespace()
        {
            return NamespaceConstant.SAXON;
        }

        public override string getConventionalPrefix()
        {
            return "saxon";
        }

    }
}
