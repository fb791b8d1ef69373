/*
 * Returns the schema type of a node, or the item type of an atomic value, as a component function
 * item. An empty argument, a node without a type, and any other kind of item all give the empty
 * sequence.
 */
using Saxon.Eej.ee.schema;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn
{
    /// <summary>
    /// This method gets the type definition corresponding to the argument value or node
    /// </summary>

    public class SchemaTypeFn : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            
            Item arg = arguments[0].head();
            if (arg == null) {
                return EmptySequence.getInstance();
            } else if (arg is NodeInfo) {
                SchemaType st = ((NodeInfo)arg).getSchemaType();
                if (st == null) {
                    return EmptySequence.getInstance();
                } else {
                    return st.getComponentAsFunction();
                }
            } else if (arg is AtomicValue) {
                // No node is involved here; the type comes from the atomic value's own item type.
                return ((AtomicValue)arg).getItemType().getComponentAsFunction();
            } else {
                return EmptySequence.getInstance();
            }
        }
    }
}
