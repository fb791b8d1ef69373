/*
 * Returns a map from each namespace prefix in scope for a node to its namespace URI as a string,
 * or an empty sequence when the node reports no namespace map.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{

    /**
     * Implement the function saxon:in-scope-namespaces(NODE), a Saxon extension function.
     */

    public class InScopeNamespacesFn : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Only the first item of the argument is used, and it must be a node.
            NodeInfo node = (NodeInfo)arguments[0].head();
            NamespaceMap nm = node.getAllNamespaces();
            if (nm == null)
            {
                return EmptySequence.getInstance();
            }
            else
            {
                DictionaryMap map = new DictionaryMap();
                foreach (var nsPair in nm)
                {
                    map.initialPut(nsPair.getPrefix(),
                            new StringValue(nsPair.getURI()));
                }
                return map;
            }
        }


    }
}
