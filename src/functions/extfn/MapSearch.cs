/*
 * Searches a sequence for maps that contain a given key, descending through arrays and map values
 * at any depth. Each match produces one wrapper map holding the key, its value and the containing
 * map. An optional third-argument function tests each found value, and only values it accepts are
 * reported. Maps and arrays that are not already pedigree values are wrapped as pedigree items
 * first, so each reported map is that wrapper. Results come in depth-first order, with a map
 * before the maps nested inside it.
 */
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.functions.extfn
{


    /**
     * This class implements the saxon:search-key-in-map() function. This
     * function has two arguments. The first argument is a sequence of items, normally
     * maps. The second argument is a key value. For each map, if it contains the key
     * (at any level of nesting), a map holding the key, the value and that map is added to the result.
     */

    public class MapSearch : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            IList<Item> result = new List<Item>();
            AtomicValue targetKey = (AtomicValue)arguments[1].head();
            Function tester = arguments.Length > 2 ? (Function)arguments[2].head() : null;
            processSequence(arguments[0].materialize(), targetKey, tester, context, result);
            return SequenceExtent.makeSequenceExtent(result);
        }

        private void processSequence(GroundedValue seq, AtomicValue key, Function tester, XPathContext context, IList<Item> result)
        {
            // Items that are neither maps nor arrays are skipped. Each array member is a sequence
            // and is searched recursively.
            SequenceIterator it = seq.materialize().iterate();
            Item item;
            while ((item = it.next()) != null)
            {
                if (item is ArrayItem)
                {
                    ArrayItem arr = (ArrayItem)item;
                    if (!(arr is PedigreeValue))
                    {
                        arr = new PedigreeArrayItem(arr);
                    }
                    foreach (GroundedValue val in arr.members())
                    {
                        processSequence(val, key, tester, context, result);
                    }
                }
                else if (item is MapItem)
                {
                    MapItem map = (MapItem)item;
                    if (!(map is PedigreeValue))
                    {
                        map = new PedigreeMapItem(map);
                    }
                    // A key that is absent from the map gives null here.
                    GroundedValue value = map.get(key);
                    if (value != null)
                    {
                        Sequence b;
                        if (tester != null)
                        {
                            // The first item of the tester's result must be a boolean. False
                            // excludes this match, but the map's values are still searched below.
                            b = tester.call(context, new Sequence[] { value });
                        }
                        else
                        {
                            // Without a tester every found value is accepted.
                            b = BooleanValue.TRUE;
                        }
                        if (((BooleanValue)b.head()).getBooleanValue())
                        {
                            DictionaryMap wrapper = new DictionaryMap();
                            wrapper.initialPut("key", key);
                            wrapper.initialPut("value", value);
                            wrapper.initialPut("map", map);
                            result.Add(wrapper);
                        }
                    }
                    // also search within the sub-values
                    foreach (KeyValuePair kvp in map.keyValuePairs())
                    {
                        // Every value is searched, including the one just matched, so a matching
                        // map nested inside a matching value is reported too.
                        processSequence(kvp.value, key, tester, context, result);
                    }
                }
            }
        }
    }
}
