using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.io;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Type = Saxon.Hej.type.Type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.optim
{
    /**
     * A MultiIndex is an index on an indexable sequence ("values") that can provide multiple
     * different indexes. It contains a set of ({@link #ValueIndex}, one for each different item
     * type to be indexed. This items in this index (for example, element nodes) then subsequently
     * maintain a map allowing items to be located with a given untyped value.
     */
    public class MultiIndex
    {
        private readonly GroundedValue indexedValue;
        private readonly IList<ValueIndex> indexList = new List<ValueIndex>(4);

        private delegate void PrimitiveTypeTester(BuiltInAtomicType type);

        /**
         * An index on an indexable sequence of items; specifically, an index for all the items
         * of a particular type (defined by its itemType) keyed on the canonical value of the string value.
         */
        private class ValueIndex
        {
            /// <summary>
            /// The type untyped key values were converted to when this index was built; lookups
            /// select the index by this type.
            /// </summary>
            public BuiltInAtomicType untypedType;
            /// <summary>
            /// The primitive type fingerprints of the keys seen while building; search values are
            /// checked against these for comparability.
            /// </summary>
            public IntSet typesPresent;
            /// <summary>
            /// Sought types already checked against typesPresent, so each incompatible-type check
            /// runs only once per type.
            /// </summary>
            public IntSet typesChecked;
            public Dictionary<AtomicMatchKey, MonotonicIntSet> index;

            public ValueIndex(BuiltInAtomicType untypedType, Dictionary<AtomicMatchKey, MonotonicIntSet> index)
            {
                this.untypedType = untypedType;
                this.typesPresent = new IntArraySet();
                this.typesChecked = new IntArraySet();
                this.index = index;
            }
        }


        /**
         * Create an index over a given value (which must be an indexable sequence). This method is called during
         * the first evaluation of an IndexedFilterExpression. For this purpose we take the "indexable sequence"
         * to mean the value returned by evaluating such an expression once. If the resulting sequence
         * participates in repeated filters using the same index key, we can re-use the index from one
         * evaluation to the next. Within each sequence we create multiple indexes, one for each different
         * type annotation of a node, by which we mean its item type, without any of the occurrence indicators.
         *
         * @param indexedValue the value to be indexed (a variable reference in the underlying path expression)
         */
        public MultiIndex(GroundedValue indexedValue)
        {
            this.indexedValue = indexedValue;
        }

        private ValueIndex findIndex(BuiltInAtomicType soughtType)
        {
            // The list is searched newest first; each type appears at most once, because an index
            // is added only after a lookup for that type fails.
            for (int i = indexList.Count - 1; i >= 0; i--)
            {
                ValueIndex vi = indexList[i];
                if (vi.untypedType.Equals(soughtType))
                {
                    return vi;
                }
            }
            return null;
        }

        private ValueIndex buildIndex(Expression use,
                                       BuiltInAtomicType untypedType,
                                       PrimitiveTypeTester tester,
                                       XPathContext context,
                                       StringCollator collator)
        {
            Dictionary<AtomicMatchKey, MonotonicIntSet> index = new Dictionary<AtomicMatchKey, MonotonicIntSet>(100);
            ValueIndex valueIndex = new ValueIndex(untypedType, index);
            IntHashSet typesDone = new IntHashSet(4);

            // Iterate over the items to be indexed

            XPathContext c2 = context.newContext();
            // The focus tracks a new context, so the use expression sees each base item as the
            // context item without changing the caller's focus.
            FocusIterator it = c2.trackFocus(indexedValue.iterate());
            ConversionRules rules = context.getConfiguration().getConversionRules();
            StringConverter sc = untypedType.getStringConverter(rules);
            int implicitTimezone = context.getImplicitTimezone();
            // Positions are counted per base item, not per key. For example, an item whose use
            // expression yields three keys adds the same itemNr to three sets.
            int itemNr = 0;

            while (it.next() != null)
            {

                // evaluate the indexable component, e.g. @title in //book[@title="Moby Dick"],
                // using the selected book element node as the focus

                SequenceIterator iter = use.iterate(c2);

                AtomicValue u;
                while ((u = (AtomicValue)iter.next()) != null)
                {
                    AtomicValue v = u;
                    if (u.isUntypedAtomic())
                    {
                        // An untyped key is converted to the index's target type. A value that
                        // cannot be converted raises FORG0001 while the index is being built,
                        // before any search value is looked up.
                        ConversionResult result = sc.convert(u);
                        if (result is ValidationFailure)
                        {
                            XPathException err = new XPathException(
                                    "Failure converting untypedAtomic value to " +  untypedType.getDisplayName() +
                                    " during comparison operation. " +
                                    ((ValidationFailure)result).getMessage());
                            err.setErrorCode("FORG0001");
                            err.setXPathContext(context);
                            throw err;
                        }
                        v = (AtomicValue)result;
                    }

                    // note, if there are errors in the key values, we may miss them. We are currently
                    // lax about errors in the sought node values.

                    if (typesDone.add(v.getPrimitiveType().getFingerprint()))
                    {
                        tester.Invoke(u.getPrimitiveType());
                    }

                    AtomicMatchKey key = v.getXPathMatchKey(collator, implicitTimezone);
                    MonotonicIntSet items = MapUtils.Get<AtomicMatchKey, MonotonicIntSet>(index, key);
                    if (items == null)
                    {
                        items = new MonotonicIntSet();
                        MapUtils.Put<AtomicMatchKey, MonotonicIntSet>(index, key, items);
                    }
                    // Items are visited in sequence order, so positions are added in ascending
                    // order, as the monotonic set requires.
                    items.add(itemNr);
                }
                itemNr++;
            }
            valueIndex.typesPresent = new IntArraySet(typesDone);
            return valueIndex;
        }


        /**
         * Find all the items that match a given search value, using the index where appropriate.
         * The filter expression "base[func(@Q) = searchValue]" is evaluated by further filtering of
         * base items "b" that satisfy func(@Q)=searchValue. It's left to the caller to evaluate this
         * filter, however: findItems simply selects items that are candidates to satisfy it.
         * Candidates are selected using a map from key(searchValue) to b, for all b that satisfy func,
         * where key is an equivalence key on the value, for example a string or xs:yearMonthDuration,
         * making it suitable for use in a hash map.
         *
         * @param use           the expression to be applied to each candidate base item, for example func(@Q).
         *                      The index is valid only for a particular expression (each expression will have
         *                      its associated index).
         * @param values        sequence of values to match, e.g values of @Q. Must be implemented as either
         *                      a List or an array.
         * @param convertUntypedToOther true if untypedAtomic values in the values iterator are to be converted
         *                      to the type of the corresponding value in the base. If this is "other" comparing.
         *                      If false they are to be converted to strings, for GeneralComparing.
         * @param firstOnly Set to true if we are only interested in finding one item, rather than all items
         * @param collator      collation, for comparing strings.
         * @param context       dynamic evaluation context for evaluating the use expression.
         * @return an iterator over the selected items of the value used to create the index
         * @throws XPathException if evaluation fails
         */
        public SequenceIterator findItems(Expression use, SequenceIterator values, bool convertUntypedToOther, bool firstOnly,
                       StringCollator collator, XPathContext context)
        {

            IntSet collectedItems = null;
            ConversionRules rules = context.getConfiguration().getConversionRules();
            
            int implicitTimezone = context.getImplicitTimezone();

            // Iterate over the sought values in the filter

            AtomicValue item;
            while ((item = (AtomicValue)values.next()) != null)
            {

                // Create a separate index for each distinct type annotation

                BuiltInAtomicType targetType;
                if (convertUntypedToOther)
                {
                    targetType = item.getPrimitiveType();
                    // Integer search values use the decimal index, so integers and decimals share
                    // one index and compare numerically.
                    if (targetType.Equals(BuiltInAtomicType.INTEGER))
                    {
                        targetType = BuiltInAtomicType.DECIMAL;
                    }
                }
                else
                {
                    targetType = BuiltInAtomicType.STRING;
                }
                // The tester lambdas capture the type of the search value that triggered the
                // build. Search values of other types that later reuse this index are checked by
                // the typesChecked branch instead.
                var soughtType = item.getPrimitiveType();
                ValueIndex vi = findIndex(targetType);
                if (vi == null)
                {
                    PrimitiveTypeTester tester;
                    if (convertUntypedToOther)
                    {
                        // for index-of, the failure case is to have E op A where E and A are not
                        // guaranteed comparable (though actual instances may still be comparable)

                        tester = type =>
                        {
                            if (type == BuiltInAtomicType.UNTYPED_ATOMIC || soughtType == BuiltInAtomicType.UNTYPED_ATOMIC)
                            {
                                return;
                            }
                            if (!Type.isGuaranteedComparable(type, soughtType, false))
                            {
                                var err = new XPathException("General comparison: cannot compare " + type +
                                                             " to " + soughtType);
                                err.setErrorCode("XPTY0004");
                                err.setIsTypeError(true);
                                throw err;
                            }
                        };
                    }
                    else
                    {

                        // for B/X[.=VALUE] the failure case is to have V lt V or V eq V where V is xs:string

                        tester = type =>
                        {
                            BuiltInAtomicType ttype = type;
                            if (ttype == BuiltInAtomicType.UNTYPED_ATOMIC)
                            {
                                ttype = BuiltInAtomicType.STRING;
                            }
                            BuiltInAtomicType soughtTtype = soughtType;
                            if (soughtTtype == BuiltInAtomicType.UNTYPED_ATOMIC)
                            {
                                soughtTtype = BuiltInAtomicType.STRING;
                            }
                            if (!Type.isGuaranteedComparable(ttype, soughtTtype, false))
                            {
                                var err = new XPathException("Value comparison: cannot compare " + type +
                                                             " to " + soughtType);
                                err.setErrorCode("XPTY0004");
                                err.setIsTypeError(true);
                                throw err;
                            }
                        };
                    }
                    // The new index is added to the list only after buildIndex returns. A type or
                    // conversion error therefore leaves no half-built index behind.
                    vi = buildIndex(use, targetType, tester, context, collator);
                    indexList.Add(vi);

                }
                else if (soughtType != BuiltInAtomicType.UNTYPED_ATOMIC &&
                        !vi.typesChecked.contains(soughtType.getFingerprint()))
                {
                    IntIterator typesPresentIter = vi.typesPresent.iterator();
                    while (typesPresentIter.hasNext())
                    {
                        BuiltInAtomicType itemType = (BuiltInAtomicType)BuiltInType.getSchemaType(typesPresentIter.next());
                        if (!Type.isGuaranteedComparable(soughtType, itemType, false))
                        {
                            var err = new XPathException("Cannot compare " + itemType + " to " + soughtType);
                            err.setErrorCode("XPTY0004");
                            err.setIsTypeError(true);
                            throw err;
                        }
                    }
                    vi.typesChecked.add(soughtType.getFingerprint());
                }
                

                // The index's target type is the search value's primitive type (or string), so
                // this branch is taken only when that type is untypedAtomic.
                if (targetType.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                {
                    // The index contains nodes with types that will cause the untypedAtomic value to be converted

                    IntIterator typesPresentIter = vi.typesPresent.iterator();
                    while (typesPresentIter.hasNext())
                    {
                        BuiltInAtomicType itemType = (BuiltInAtomicType)BuiltInType.getSchemaType(typesPresentIter.next());
                        ConversionResult result = Converter.convert(item, itemType, rules);
                        if (result is ValidationFailure)
                        {
                            XPathException err = new XPathException(
                                    "Failure converting untypedAtomic value to " +  itemType.getDisplayName() +
                                    " during comparison operation. " +
                                    ((ValidationFailure)result).getMessage());
                            err.setErrorCode("FORG0001");
                            err.setXPathContext(context);
                            throw err;
                        }
                        AtomicValue key = (AtomicValue)result;
                        IntSet items = MapUtils.Get<AtomicMatchKey, MonotonicIntSet>(vi.index, key.getXPathMatchKey(collator, implicitTimezone));
                        if (items != null)
                        {
                            // The first set found is copied before any union, so the sets held by
                            // the index are never shared with the result.
                            if (collectedItems == null)
                            {
                                collectedItems = items.copy();
                            }
                            else
                            {
                                collectedItems = collectedItems.union(items);
                            }
                        }
                    }
                }
                else
                {
                    IntSet items = MapUtils.Get<AtomicMatchKey, MonotonicIntSet>(vi.index, item.getXPathMatchKey(collator, implicitTimezone));
                    if (items != null)
                    {
                        if (collectedItems == null)
                        {
                            collectedItems = items.copy();
                        }
                        else
                        {
                            collectedItems = collectedItems.union(items);
                        }
                    }
                }

                // With firstOnly, the search stops at the first value that matches anything and
                // returns its lowest position.
                if (firstOnly && collectedItems != null && !collectedItems.isEmpty())
                {
                    IntIterator iter = collectedItems.iterator();
                    if (iter.hasNext())
                    {
                        return singletonIterator(iter.next());
                    }
                }

            }

            // Null means no search value matched, including the case of an empty search sequence.
            if (collectedItems == null)
            {
                return EmptyIterator.emptyIterator();
            }
            int size = collectedItems.size();
            if (size == 0)
            {
                return EmptyIterator.emptyIterator();
            }
            else if (size == 1)
            {
                IntIterator iter = collectedItems.iterator();
                if (iter.hasNext())
                {
                    return singletonIterator(iter.next());
                }
            }
            // The collected positions are iterated in ascending order, which gives back the
            // matching items in their original sequence order, each only once.
            return new SelectedItemsIterator(indexedValue, collectedItems);
        }

        private SequenceIterator singletonIterator(int pos)
        {
            return (SingletonIterator)SequenceTool.itemAt(indexedValue, pos).iterate();
        }

        /**
         * Iterator over the selected subset of a base sequence.
         * Selection using "//book[@title = 'x']" uses a {@link MultiIndex} to construct
         * an IntSet of the sequence numbers of the selected items. Given such a set
         * and a base sequence this class will iterate over the the corresponding tiems
         * in the base sequence, that is, the selected subset.
         */
        public class SelectedItemsIterator : SequenceIterator, Closeable, LastPositionFinder, LookaheadIterator
        {
            internal IntSet selection;
            
            internal IntIterator iter;
            internal int current = 0;
            internal GroundedValue indexedValue;

            /**
             * Create an iterator using the values of an indexed sequence, selecting only
             * those members of the sequence whose position is contained in a supplied {@link IntSet}.
             * @param indexedValue supplies the values to be returned by the iterator
             * @param selection the positions of the values to be selected. Contains positions
             * of values within the indexedValue that are to be returned by the iterator
             */
            public SelectedItemsIterator(GroundedValue indexedValue, IntSet selection)
            {
                this.indexedValue = indexedValue;
                this.selection = selection;
                iter = selection.iterator();
            }

            public bool supportsHasNext()
            {
                return true;
            }

            public bool hasNext()
            {
                return iter.hasNext();
            }

            public Item next()
            {
                if (iter.hasNext())
                {
                    // The current field keeps the position last returned by next().
                    current = iter.next();
                    return SequenceTool.itemAt(indexedValue, current);
                }
                return null;
            }

            public bool supportsGetLength()
            {
                return true;
            }

            /// <summary>
            /// The length is the number of selected positions, known in advance, which is why
            /// supportsGetLength is true.
            /// </summary>
            public int getLength()
            {
                return selection.size();
            }

            public virtual void close()
            {
            }

            public virtual void discharge()
            {
            }
        }


    }
}
