/*
 * Returns the annotations of a function item as a sequence of maps, one per annotation. Each map
 * holds the annotation's QName under "name" and its parameters as one sequence of atomic values
 * under "params". A function with no annotations gives an empty sequence.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;
using Saxon.Ejava.util;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This class implements the saxon:function-annotations() function
     */

    public class FunctionAnnotations : SystemFunction
    {

        /// <summary>
        /// Record type that names the two fields of each returned map and their types: one QName
        /// for name and a sequence of atomic values for params.
        /// </summary>
        public static readonly RecordTest RETURN_TYPE = new RecordTest(
                Arrays.asList("name", "params"),
                Arrays.asList(SequenceType.SINGLE_QNAME, SequenceType.ATOMIC_SEQUENCE),
                new List<string>(), false);

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            // Only the first item of the first argument is used, and it is cast to a function
            // item.
            AnnotationList annotations = ((Function)arguments[0].head()).getAnnotations();
            IList<Item> annotationsList = new List<Item>();
            foreach (Annotation ann in annotations)
            {
                DictionaryMap map2 = new DictionaryMap();
                map2.initialPut("name", new QNameValue(ann.getAnnotationQName(), BuiltInAtomicType.QNAME));
                // Parameters are held as one sequence of atomic values so that a multi-valued
                // parameter list stays a single map entry.
                IList<Item> paramList = new List<Item>();
                foreach (AtomicValue param in ann.getAnnotationParameters())
                {
                    paramList.Add(param);
                }
                map2.initialPut("params", SequenceExtent.makeSequenceExtent(paramList));
                annotationsList.Add(map2);
            }
            return SequenceExtent.makeSequenceExtent(annotationsList);
        }
    }
}
