/*
 * Computes the general comparison = between a streamed operand and a pulled operand, and emits a
 * single boolean. On the first streamed item, the pulled operand is read once and indexed into a
 * table of match-key sets, one set per comparison type. Each later streamed item is looked up in
 * the set for its own type. The first hit emits true through testValue and, when the watch manager
 * allows early exit, closes the output and terminates the stream; otherwise close emits false.
 * open clears the table, so the next use rebuilds it.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.stream.feed {

    /**
    * GeneralComparisonEqualityFeed: returns a singleton boolean representing the result of comparing a sequence of
    * streamed atomic values to a sequence of pulled atomic values, using the general comparison operator =.
    */

    public class GeneralComparisonEqualityFeed : AtomicItemFeed {
        private WatchManager watchManager;
        private readonly StringCollator collator;
        /// <summary>
        /// Maps a type fingerprint to the match keys of the pulled values seen as that type; all
        /// numeric types share the xs:double key. It is null until the first streamed item arrives,
        /// and null again once a result has been emitted.
        /// </summary>
        private IntHashMap<ISet<AtomicMatchKey>> lookupTable;
        /// <summary>
        /// Pulled xs:untypedAtomic values, kept so they can be converted to any type that first
        /// appears later in the streamed input.
        /// </summary>
        private IList<StringValue> untypedValues;
        /// <summary>
        /// Set once a result has been emitted; later appends return at once and close adds nothing.
        /// </summary>
        private bool done;
        private readonly Expression pullOperand;
        private readonly int implicitTimezone;
        /// <summary>
        /// True only when early exit has already closed the output, so close must not close it a
        /// second time.
        /// </summary>
        private bool closed;

        public GeneralComparisonEqualityFeed(
            WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result,
            XPathContext context) : base(expr, result, context) {
            this.watchManager = watchManager;
            GeneralComparison gc = (GeneralComparison) getExpression();
            collator = gc.getAtomicComparer().getCollator();
            // pushedArg says which operand is streamed: 0 means the left operand is pushed and the
            // right one is pulled; any other value pulls the left one.
            pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();
            implicitTimezone = context.getImplicitTimezone();
        }



        public override void open(Terminator terminator) {
            base.open(terminator);
            done = false;
            closed = false;
            // Clearing the table makes the next append re-read the pulled operand, so a reused
            // feed does not compare against stale values.
            lookupTable = null;
        }


        public override void append(Item item) {
            if (done) {
                return;
            }

            XPathContext context = getContext();
            ConversionRules rules = context.getConfiguration().getConversionRules();

            AtomicValue val = (AtomicValue) item;
            AtomicMatchKey key = val.getXPathMatchKey(collator, implicitTimezone);
            BuiltInAtomicType type;
            // All numeric values are keyed under xs:double, so an xs:integer 3 and an xs:double 3
            // are looked up in the same set.
            if (val is NumericValue) {
                type = BuiltInAtomicType.DOUBLE;
            } else {
                type = ((AtomicValue) item).getPrimitiveType();
            }
            // First streamed item: evaluate the pulled operand now, exactly once, and index its
            // values by type.
            if (lookupTable == null) {
                lookupTable = new IntHashMap<ISet<AtomicMatchKey>>(4);
                untypedValues = new List<StringValue>(4);

                // The untyped set is always created under the xs:untypedAtomic key, so the table
                // holds at least one entry from here on.
                ISet<AtomicMatchKey> untypedSet = new HashSet<AtomicMatchKey>(10);
                lookupTable.put(StandardNames.XS_UNTYPED_ATOMIC, untypedSet);
                ISet<AtomicMatchKey> argSet = null;
                // A typed first item gets its own set up front, so pulled untyped values can be
                // converted to its type as they are read.
                if (!val.isUntypedAtomic()) {
                    argSet = new HashSet<AtomicMatchKey>(10);
                    lookupTable.put(type.getFingerprint(), argSet);
                }

                SequenceIterator pulledValues = pullOperand.iterate(context);
                AtomicValue next;
                while ((next = (AtomicValue)pulledValues.next()) != null) {
                    // Example: streaming integer 3 against a pulled untyped "3" puts the untyped
                    // key in untypedSet and the key of xs:double 3 in the double set, where the
                    // streamed 3 is found afterwards.
                    if (next.isUntypedAtomic()) {
                        untypedValues.Add((StringValue) next);
                        untypedSet.Add(((StringValue) next).getXPathMatchKey(collator, implicitTimezone));
                        if (argSet != null) {
                            AtomicValue converted = Converter.convert(next, type, rules);
                            argSet.Add(converted.getXPathMatchKey(collator, implicitTimezone));
                            if (type != BuiltInAtomicType.UNTYPED_ATOMIC) {
                                untypedSet.Add(next.getXPathMatchKey(collator, implicitTimezone));
                            }
                        }
                    } else {
                        BuiltInAtomicType nextType;
                        if (next is NumericValue) {
                            nextType = BuiltInAtomicType.DOUBLE;
                        } else {
                            nextType = next.getPrimitiveType();
                        }
                        ISet<AtomicMatchKey> lookup = lookupTable.get(nextType.getFingerprint());
                        if (lookup == null) {
                            lookup = new HashSet<AtomicMatchKey>(10);
                            lookupTable.put(nextType.getFingerprint(), lookup);
                        }
                        lookup.Add(next.getXPathMatchKey(collator, implicitTimezone));
                    }
                }

                // Now handle all the late-binding untypedValues: at this point we know all the other types
                // that we need to compare against

                foreach (StringValue untyped in untypedValues) {
                    // Each pulled untyped value is also cast to every type now in the table and
                    // added to that type's set; a failed cast just leaves that set unchanged.
                    IntIterator keys = lookupTable.keyIterator();
                    while (keys.hasNext()) {
                        int t = keys.next();
                        ISet<AtomicMatchKey> lookup = lookupTable.get(t);
                        BuiltInAtomicType ut = (BuiltInAtomicType)BuiltInType.getSchemaType(t);
                        try {
                            lookup.Add(Converter.convert(untyped, ut, rules).getXPathMatchKey(collator, implicitTimezone));
                        } catch (XPathException) {
                            // Not castable to this type: it cannot equal any value of that type.
                        }
                    }
                }


                // early exit for empty sequence as second operand
                if (lookupTable.size() == 0 && untypedValues.Count == 0) {
                    Outputter nextOutputter = getNextOutputter();
                    done = true;
                    nextOutputter.append(BooleanValue.FALSE);
                    lookupTable = null;
                    if (watchManager.allowsEarlyExit()) {
                        closed = true;
                        nextOutputter.close();
                        getTerminator().terminate();
                    }
                    return;
                }

            } else {
                // Later item of a type not seen before: its set is built lazily from the pulled
                // untyped values converted to this type.
                ISet<AtomicMatchKey> lookup = lookupTable.get(type.getFingerprint());


                if (lookup == null) {
                    lookup = new HashSet<AtomicMatchKey>(10);
                    lookupTable.put(type.getFingerprint(), lookup);
                    // Add to this lookup the match keys obtained by converting the pulled untyped atomic values to the current value's type.
                    foreach (StringValue untyped in untypedValues) {
                        AtomicValue converted = Converter.convert(untyped, type, rules);
                        lookup.Add(converted.getXPathMatchKey(collator, implicitTimezone));
                    }
                }
            }
            // The set for the streamed value's own type; both branches above ensure it exists by
            // this point.
            ISet<AtomicMatchKey> lookup2 = lookupTable.get(type.getFingerprint());

            // A streamed untyped value is cast to each type in the table and looked up in that
            // type's set; the loop stops as soon as testValue sets done.
            if (val.isUntypedAtomic()) {
                IntIterator types = lookupTable.keyIterator();
                while (types.hasNext() && !done) {
                    int next = types.next();
                    AtomicValue newval = Converter.convert(val, (BuiltInAtomicType)BuiltInType.getSchemaType(next), rules);
                    ISet<AtomicMatchKey> lookup = lookupTable.get(next);
                    if (lookup != null) {
                        testValue(lookup, newval.getXPathMatchKey(collator, implicitTimezone));
                    }
                }

            } else {
                // Check this atomic value is comparable to what's in the sequence
                IntIterator others = lookupTable.keyIterator();
                // Any pulled type other than the untyped key that is not guaranteed comparable
                // with the streamed type raises XPTY0004 before the lookup is made.
                while (others.hasNext() && !done) {
                    int next = others.next();
                    if (next != StandardNames.XS_UNTYPED_ATOMIC) {
                        BuiltInAtomicType schemaType = (BuiltInAtomicType)BuiltInType.getSchemaType(next);
                        if (type != schemaType && !Saxon.Hej.type.Type.isGuaranteedComparable(type, schemaType, false)) {
                            throw new XPathException(
                                "Comparison between " + type.getDisplayName() + " and " + schemaType.getDisplayName() +
                                " is not allowed",
                                "XPTY0004",
                                getExpression().getLocation());
                        }
                    }
                }
                testValue(lookup2, key);


            }
        }

        /// <summary>
        /// Emits true on the first hit and discards the table. Without early exit the feed stays
        /// open, and later appends return at once because done is set.
        /// </summary>
        private void testValue(ISet<AtomicMatchKey> lookup, AtomicMatchKey k) {
            Outputter nextOutputter = getNextOutputter();
            if (lookup.Contains(k)) {
                done = true;
                nextOutputter.append(BooleanValue.TRUE);
                lookupTable = null;
                if (watchManager.allowsEarlyExit()) {
                    closed = true;
                    nextOutputter.close();
                    getTerminator().terminate();
                }
            }
        }

        /// <summary>
        /// Emits false when no item matched, which includes the case where nothing was streamed at
        /// all. The downstream close is skipped if early exit already closed the output.
        /// </summary>
        public override void close() {
            if (!done) {
                getNextOutputter().append(BooleanValue.FALSE);
            }
            if (!closed) {
                base.close();
                lookupTable = null;
            }
        }
    }
}
