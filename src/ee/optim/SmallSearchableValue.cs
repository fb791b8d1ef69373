using SequenceIterator = Saxon.Hej.om.SequenceIterator;
using Item = Saxon.Hej.om.Item;
using Expression = Saxon.Hej.expr.Expression;
using XPathContext = Saxon.Hej.expr.XPathContext;
using AtomicComparer = Saxon.Hej.expr.sort.AtomicComparer;
using AtomicSequence = Saxon.Hej.om.AtomicSequence;
using AtomicValue = Saxon.Hej.value.AtomicValue;
using GeneralComparison = Saxon.Hej.expr.GeneralComparison;
using ValueComparison = Saxon.Hej.expr.ValueComparison;
using EmptyIterator = Saxon.Hej.tree.iter.EmptyIterator;
using ListIterator = Saxon.Hej.tree.iter.ListIterator;
using ManualIterator = Saxon.Hej.tree.iter.ManualIterator;
using SequenceTool = Saxon.Hej.om.SequenceTool;
using SingletonIterator = Saxon.Hej.tree.iter.SingletonIterator;

namespace Saxon.Eej.ee.optim {

    internal class SmallSearchableValue : SearchableValue {

        internal SmallSearchableValue(Item[] array, int end) {
            value = array;
            this.end = end;
        }

        /// <summary>
        /// Linear scan over the first end entries of the array, evaluating the key expression with
        /// each node as the context item and comparing every resulting key with every sought value.
        /// Results come back in array order; a node whose keys match more than once is added only
        /// once when firstOnly is false.
        /// </summary>
        public override SequenceIterator findItems(Expression use, SequenceIterator values, bool convertUntypedToOther, bool firstOnly, AtomicComparer comparer, XPathContext context) {
            System.Collections.Generic.IList<Item> reslt = new System.Collections.Generic.List<Item>(); // should usually be empty, we don't size it

            XPathContext newc = context.newContext();
            ManualIterator focus = new ManualIterator();
            newc.setCurrentIterator(focus);
            System.Collections.Generic.IList<AtomicValue> soughtValues = new System.Collections.Generic.List<AtomicValue>();
            // The sought values are collected up front because they are compared again for every
            // node; if there are none, nothing can match, so the node scan is skipped.
            SequenceTool.supply(values, item => soughtValues.Add((AtomicValue)item));
            if (soughtValues.Count == 0) {
                return EmptyIterator.emptyIterator();
            }

            EqualityComparer comparerFn;
            // When untyped values are converted to the other operand's type, general comparison
            // rules apply, which need the dynamic context and the static context of the key
            // expression; otherwise value comparison rules apply.
            if (convertUntypedToOther) {
                comparerFn = (a, b) => {
                    return GeneralComparison.compare(a, Saxon.Hej.expr.parser.Token.FEQ, b,
                            comparer, true, newc, use.getRetainedStaticContext());
                };
            }
            else {
                comparerFn = (a, b) => {
                    return ValueComparison.compare(a, Saxon.Hej.expr.parser.Token.FEQ, b, comparer, true);
                };
            }

            for (int j = 0; j < end; j++) {
                // One focus iterator is reused for all nodes, so the key expression always sees
                // the node being examined.
                focus.setContextItem(value[j]);
                SequenceIterator iter = use.iterate(newc);
                Item item;
                while ((item = iter.next()) != null) {
                    AtomicSequence keys = item.atomize();
                    foreach (AtomicValue soughtValue in soughtValues) {
                        foreach (AtomicValue key in keys) {
                            if (comparerFn(key, soughtValue)) {
                                // With firstOnly, the first matching node in array order is
                                // returned at once and later nodes are not evaluated.
                                if (firstOnly) {
                                    return SingletonIterator.makeIterator(value[j]);
                                } else {
                                    reslt.Add(value[j]);
                                    goto nextNode;
                                }
                            }
                        }
                    }
                } // next item in iterator
                nextNode: ;
            } // next item in array

            return new ListIterator.Of<Item>(reslt);
        }

        private delegate bool EqualityComparer(AtomicValue a, AtomicValue b);
    }

}
