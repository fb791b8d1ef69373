/*
 * Builds a map from atomic keys to the items that produce them. Each input item is passed to the
 * key function, and every atomic value in the atomized result becomes a key whose entry collects
 * that item. An item that yields several keys appears under each of them, and an item that yields
 * the same key twice is added twice. An entry with one item holds that item alone. A second item
 * turns the entry into a ZenoSequence, and later items are appended to it in input order.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.DataModel;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This class implements the saxon:index function, returning a map keyed by
     * an atomic value, where the value contains all nodes whose key returns that
     * atomic value.
     */

    public class Index : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Item arg1 = arguments[1].head();
            // A prepared expression object passed as the second argument is rejected with a
            // message asking for a function instead.
            if (arg1 is AnyExternalObject && ((AnyExternalObject)arg1).getWrappedObject() is Evaluate.PreparedExpression)
            {
                throw new XPathException("The function saxon:index() has changed to expect a function as its second argument");
            }
            else if (arg1 is Function)
            {
                Function fn = (Function)arg1;
                ImmMap map = new ImmMap();
                Sequence[] args1 = SequenceTool.makeSequenceArray(1);
                SequenceIterator master = arguments[0].iterate();
                Item item;
                while ((item = master.next()) != null)
                {
                    args1[0] = item;
                    SequenceIterator it = new AtomizingIterator(dynamicCall(fn, context, args1).iterate());
                    AtomicValue av;
                    while ((av = (AtomicValue)it.next()) != null)
                    {
                        // For input items a and b that both have key 1, the entry goes from a to
                        // the ZenoSequence (a, b).
                        GroundedValue current = map.get(av);
                        if (current == null)
                        {
                            map.initialPut(av, item);
                        }
                        else if (current is ZenoSequence)
                        {
                            map.initialPut(av, ((ZenoSequence)current).append(item));
                        }
                        else
                        {
                            ZenoSequence newValue = new ZenoSequence();
                            newValue = newValue.appendSequence(current);
                            newValue = newValue.append(item);
                            map.initialPut(av, newValue);
                        }
                    }
                }
                return map;
            }
            else
            {
                XPathException e = new XPathException("Second argument of saxon:index must be a function item");
                e.setXPathContext(context);
                throw e;
            }
        }
    }
}
