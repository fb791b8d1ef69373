/*
 * Holds a sequence as an item array and answers equality searches over it by keeping one
 * MultiIndex per distinct use expression, plus a lazily built set of its nodes for membership
 * tests. findItems first finds or creates the index while locked on this object, then queries it
 * while locked on that index.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.optim
{
    public class IndexedValue : SearchableValue
    {
        /// <summary>
        /// Stays null until the first containsNode call, then holds every node in the sequence;
        /// atomic items are left out.
        /// </summary>
        private ISet<NodeInfo> distinctNodes = null;

        /// <summary>
        /// Parallel lists: the entry at position i in indexes serves the expression at position i
        /// here.
        /// </summary>
        private readonly IList<Expression> indexedExpressions = new List<Expression>(3);
        private readonly IList<MultiIndex> indexes = new List<MultiIndex>(3);
        
        internal IndexedValue(Item[] array, int end)
        {
            this.value = array;
            this.end = end;
        }

        public override SequenceIterator findItems(Expression use, SequenceIterator values, bool convertUntypedToOther, bool firstOnly, AtomicComparer comparer, XPathContext context)
        {
            MultiIndex index = null;

            lock (this)
            {
                for (int i = 0; i < indexedExpressions.Count; i++)
                {
                    // A reference-identity match is tried first because it avoids the cost of a
                    // structural comparison.
                    if (indexedExpressions[i] == use)
                    {
                        index = indexes[i];
                        break;
                    }
                }
                if (index == null)
                {
                    for (int i = 0; i < indexedExpressions.Count; i++)
                    {
                        // When an equal but distinct expression is found, the new reference is
                        // recorded against the same index, so later calls using that reference
                        // stop in the first loop.
                        if (indexedExpressions[i].isEqual(use))
                        {
                            index = indexes[i];
                            indexedExpressions.Add(use);
                            indexes.Add(index);
                            break;
                        }
                    }
                }
                if (index == null)
                {
                    // The new MultiIndex builds nothing yet; its per-type tables are filled on the
                    // first query.
                    index = new MultiIndex(this);
                    indexedExpressions.Add(use);
                    indexes.Add(index);
                }
            }

            // The index is queried under a lock on the index itself. MultiIndex adds to its index
            // list without any locking of its own.
            lock (index)
            {
                // Only the comparer's collator is passed on to build the lookup keys.
                return index.findItems(use, values, convertUntypedToOther, firstOnly, comparer.getCollator(), context);
            }
        }

        public override bool containsNode(NodeInfo sought)
        {
            lock (this)
            {
                if (distinctNodes == null)
                {
                    distinctNodes = new HashSet<NodeInfo>();
                    SequenceIterator iter = iterate();
                    Item next;
                    while ((next = iter.next()) != null)
                    {
                        if (next is NodeInfo)
                        {
                            distinctNodes.Add((NodeInfo)next);
                        }
                    }
                }
                return distinctNodes.Contains(sought);
            }
        }
    }
}
