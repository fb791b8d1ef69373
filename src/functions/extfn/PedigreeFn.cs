using Saxon.Eej.functions.extfn;
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.ma.map;
using Saxon.Hej.trans;
using Saxon.Hej.om;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.value;
using Sequence = Saxon.Hej.om.Sequence;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Returns a map describing where a pedigree-carrying item came from, or an empty sequence for
    /// any other item.
    /// </summary>
    public class PedigreeFn : SystemFunction
    {
        /**
         * Call the method.
         *
         * @param context   the evaluation context
         * @param arguments the values of the arguments, supplied as Sequences
         * @return a map describing the pedigree of the supplied item, or an empty sequence
         */

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            Item item = arguments[0].head();
            if (item is PedigreeValue) {
                DictionaryMap pedigreeMap = new DictionaryMap();
                Pedigree ped = ((PedigreeValue)item).getPedigree();
                if (ped.getContainer()!=null) {
                    pedigreeMap.initialPut("container", ped.getContainer());
                }
                // The stored index is zero-based with -1 meaning absent; it is exposed one-based,
                // so stored 0 becomes 1.
                if (ped.getIndex() != -1) {
                    pedigreeMap.initialPut("index", Int64Value.makeIntegerValue(ped.getIndex() + 1));
                }
                if (ped.getKey()!=null) {
                    pedigreeMap.initialPut("key", ped.getKey());
                }
                return pedigreeMap;
            } else {
                return EmptySequence.getInstance();
            }
        }
    }
}
