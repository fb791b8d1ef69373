using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.stream.feed {

    /**
    * GeneralComparisonMinimaxFeed: returns a singleton boolean representing the result of comparing a sequence of
    * streamed atomic values to a sequence of pulled atomic values, using one of the operators <, <=, >, >=.
    */

    public class GeneralComparisonMinimaxFeed : AtomicItemFeed {
        private WatchManager watchManager;
        private AtomicComparer comparer;
        private IList<AtomicValue> unstreamedValues;
        private bool done;
        private int @operator;
        private NumericValue minUnstreamedNumeric;
        private NumericValue maxUnstreamedNumeric;
        private bool closed;
        private readonly Expression pullOperand;
        private Predicate<int> predicate;

        public GeneralComparisonMinimaxFeed(
            WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result,
            XPathContext context) : base(expr, result, context) {

            this.watchManager = watchManager;
            GeneralComparison gc = (GeneralComparison)getExpression();
            comparer = gc.getAtomicComparer();
            @operator = gc.getSingletonOperator();
            // When the right operand is streamed, the operator is inverted so that the comparison
            // can always be written as streamed value against pulled value.
            if (pushedArg == 1) {
                @operator = Token.inverse(@operator);
            }
            pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();

            predicate = makeTest(@operator);
        }

        /// <summary>
        /// The returned test receives the sign of a compare(streamed, pulled) result; for example,
        /// for &lt; a result of -1 gives true.
        /// </summary>
        private static Predicate<int> makeTest(int @operator) {
            switch (@operator) {
                case Token.FLT:
                    return i => i < 0;
                case Token.FLE:
                    return i => i <= 0;
                case Token.FGT:
                    return i => i > 0;
                case Token.FGE:
                    return i => i >= 0;
                default:
                    throw new Saxon.Ejava.lang.IllegalArgumentException();
            }
        }

        public override void open(Terminator terminator) {
            base.open(terminator);
            done = false;
            closed = false;
        }
            

        public override void append(Item item) {
            if (done) {
                return;
            }

            XPathContext context = getContext();
            AtomicValue val;

            // The pulled operand is read and summarised on the first streamed item only;
            // unstreamedValues stays set until the feed is closed.
            if (unstreamedValues == null) {
                unstreamedValues = new List<AtomicValue>();
                SequenceIterator pulledValues = pullOperand.iterate(context);
                Item next2;
                while ((next2 = pulledValues.next()) != null) {
                    AtomicValue next = (AtomicValue)next2;
                    unstreamedValues.Add(next);
                    if (next.isUntypedAtomic()) {
                        // we treat untyped atomic values to have a dual personality. First we
                        // check whether they can be cast to a double, before checking necessarily whether they are actually
                        // of double type
                        string s = Whitespace.trim(next.getStringValue());
                        // Handle values allowed in the lexical space of xs:float that are not allowed by XPath's string to double conversion algorithm
                        // (such as "Infinity" )
                        if (Regex.IsMatch(s, ("^[-+0-9\\.]*$"))) {
                            NumericValue n = NumericValue.parseNumber(s);                        
                            // A NaN parse result is ignored, leaving the original untyped value in
                            // the numeric summary's place.
                            if (!n.isNaN()) {
                                next = n;
                            } 
                        }
                    }
                    if (next is NumericValue) {
                        // Only the minimum and maximum pulled numbers are kept, because a streamed
                        // number satisfies < or <= against some pulled number exactly when it does
                        // so against the maximum, and > or >= against the minimum.
                        if (minUnstreamedNumeric == null) {
                            minUnstreamedNumeric = (NumericValue)next;
                            maxUnstreamedNumeric = (NumericValue)next;
                        } else {
                            NumericComparer nc = NumericComparer11.getInstance();
                            if (nc.compareAtomicValues(next, minUnstreamedNumeric) < 0) {
                                minUnstreamedNumeric = (NumericValue)next;
                            }
                            if (nc.compareAtomicValues(next, maxUnstreamedNumeric) > 0) {
                                maxUnstreamedNumeric = (NumericValue)next;
                            }
                        }
                    }

                }
                // An empty pulled operand makes every ordering comparison false.
                if (unstreamedValues.Count == 0) {
                    reportDone(false);
                    return;
                }
            }

            val = (AtomicValue)item;

            // An untyped streamed value is cast to double whenever any pulled value is numeric.
            if (val.isUntypedAtomic() && minUnstreamedNumeric != null) {
                // if any of the unstreamed values is numeric, then the untyped atomic value must be cast to double
                val = new DoubleValue( StringToDouble11.getInstance().stringToNumber(val.getUnicodeStringValue()));              
            }

            // A streamed number is compared only with the pulled numeric extreme; pulled
            // non-numeric values are not consulted for it, and the feed returns whether or not a
            // match was found.
            if (val is NumericValue && minUnstreamedNumeric != null) {
                // we have to check it's numeric - otherwise if we are in 1.0 mode a non-number like "Hello" could
                // be useful for satisfying a min/max condition
                NumericComparer nc = NumericComparer11.getInstance();
                switch (@operator) {
                    case Token.FLE: {
                        int c = nc.compareAtomicValues(val, maxUnstreamedNumeric);
                        // For example, with pulled numbers 2 and 7 and operator <=, a streamed 7
                        // compares with the maximum 7, gives 0 and so reports true.
                        if (c <= 0) {
                            reportDone(true);
                            break;
                        }
                        break;
                    }
                    case Token.FLT: {
                        if (nc.compareAtomicValues(val, maxUnstreamedNumeric) < 0) {
                            reportDone(true);
                            break;
                        }
                        break;
                    }
                    case Token.FGT: {
                        int c = nc.compareAtomicValues(val, minUnstreamedNumeric);
                        if (c > 0) {
                            reportDone(true);
                            break;
                        }
                        break;
                    }
                    case Token.FGE: {
                        if (nc.compareAtomicValues(val, minUnstreamedNumeric) >= 0) {
                            reportDone(true);
                            break;
                        }
                        break;
                    }
                    default:
                        throw new Saxon.Ejava.lang.IllegalStateException();
                }
                return;
            }

            // A non-numeric streamed value is compared against every pulled value in turn,
            // stopping at the first that satisfies the operator.
            foreach (AtomicValue other in unstreamedValues) {
                int cc = comparer.compareAtomicValues(val, other);
                if (predicate(cc)) {
                    reportDone(true);
                    return;
                }
            }
            // else try the next value
        }

        private void reportDone(bool result) {
            Outputter nextOutputter = getNextOutputter();
            done = true;
            nextOutputter.append(BooleanValue.get(result));
            if (watchManager.allowsEarlyExit()) {
                closed = true;
                nextOutputter.close();
                getTerminator().terminate();
            }
        }

        public override void close() {
            if (!done) {
                getNextOutputter().append(BooleanValue.FALSE);
            }
            if (!closed) {
                base.close();

                // Done is reset only when this close actually closes the output, not after an
                // early exit closed it.
                unstreamedValues = null;
                minUnstreamedNumeric = null;
                maxUnstreamedNumeric = null;
                done = false;
            }
        }
    }
}
