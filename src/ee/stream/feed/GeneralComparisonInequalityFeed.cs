/*
 * Computes the general comparison != between a streamed operand and a pulled operand, and emits a
 * single boolean. The first streamed item is compared with each pulled value as it is read: any
 * difference gives true, and an empty pulled sequence gives false. If every pulled value equals
 * that first item, each later streamed item only needs to be compared with the first one.
 * reportDone emits the result and, when the watch manager allows early exit, closes the output and
 * terminates the stream.
 */
using System;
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


namespace Saxon.Eej.ee.stream.feed;

/**
    * GeneralComparisonInequalityFeed: returns a singleton boolean representing the result of comparing a sequence of
    * streamed atomic values to a sequence of pulled atomic values, using the general comparison operator !=.
    */

public class GeneralComparisonInequalityFeed : AtomicItemFeed {

    private WatchManager watchManager;
    private readonly StringCollator collator;
    /// <summary>
    /// Match key of the first streamed item. Null means nothing has arrived since open, and the
    /// next append then reads the pulled operand.
    /// </summary>
    private AtomicMatchKey firstStreamed;
    /// <summary>
    /// Set only when the first streamed item is xs:untypedAtomic, so that it can be cast to each
    /// pulled value's type.
    /// </summary>
    private StringValue firstUntypedStreamed;
    private bool done;
    private bool closed;
    private readonly Expression pullOperand;
    private readonly int implicitTimezone;

    public GeneralComparisonInequalityFeed(
        WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result,
        XPathContext context) : base(expr, result, context) {
        this.watchManager = watchManager;
        GeneralComparison gc = (GeneralComparison)getExpression();
        collator = gc.getAtomicComparer().getCollator();
        pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();
        implicitTimezone = context.getImplicitTimezone();
    }


    public override void open(Terminator terminator) {
        base.open(terminator);
        done = false;
        closed = false;
        firstStreamed = null;
        firstUntypedStreamed = null;
    }


    public override void append(Item item) {
        if (done) {
            return;
        }

        XPathContext context = getContext();
        ConversionRules rules = context.getConfiguration().getConversionRules();

        AtomicValue val = (AtomicValue)item;
        AtomicMatchKey key = val.getXPathMatchKey(collator, implicitTimezone);
        BuiltInAtomicType type;
        if (val is NumericValue) {
            type = BuiltInAtomicType.DOUBLE;
        } else {
            type = ((AtomicValue)item).getPrimitiveType();
        }

        if (firstStreamed == null) {
            firstStreamed = key;
            if (val.isUntypedAtomic()) {
                firstUntypedStreamed = (StringValue) val;
            }

            SequenceIterator pulledValues = pullOperand.iterate(context);
            AtomicValue next;
            // Records whether the pulled operand yielded anything; if nothing was pulled, the
            // result is false whatever is streamed.
            bool any = false;
            while ((next = (AtomicValue)pulledValues.next()) != null) {
                any = true;
                if (!Saxon.Hej.type.Type.isGenerallyComparable(type, next.getPrimitiveType(), false)) {
                    throw new XPathException(
                        "Comparison between " + type +
                        " and " + next.getPrimitiveType() + " is not allowed",
                        "XPTY0004",
                        getExpression().getLocation());
                }

                // A pulled untyped value is cast to the streamed type before comparing. An equal
                // key means no difference yet, so reading continues.
                if (next.isUntypedAtomic()) {
                    AtomicValue converted = Converter.convert(next, type, rules);
                    AtomicMatchKey convertedKey = converted.getXPathMatchKey(collator, implicitTimezone);
                    if (convertedKey.Equals(key)) {
                        continue;
                    } else {
                        reportDone(true);
                        break;
                    }
                } else {
                    AtomicMatchKey nextKey = next.getXPathMatchKey(collator, implicitTimezone);
                    // Typed against typed: the first pulled key that differs from the streamed key
                    // decides the result as true.
                    if (firstUntypedStreamed == null && !key.Equals(nextKey)) {
                        reportDone(true);
                        break;
                    }

                    // When the first streamed value was untyped, it is converted to the
                    // pulled type and compared with the pulled key, and any difference gives
                    // true.
                    if (firstUntypedStreamed != null) {
                        BuiltInAtomicType nextType = next is NumericValue
                            ? BuiltInAtomicType.DOUBLE : next.getPrimitiveType();
                        AtomicMatchKey convertedKey = Converter.convert(firstUntypedStreamed, nextType, rules)
                            .getXPathMatchKey(collator, implicitTimezone);
                        if (!nextKey.Equals(convertedKey)) {
                            reportDone(true);
                            break;
                        }

                    }
                }
            }

            if (!any) {
                reportDone(false);
            }
        } else {
            // Reaching here means the first item equalled every pulled value, so a later item that
            // differs from the first differs from all of them. Example: streamed (1, 2) against
            // pulled (1) finds 1 equal, then 2 differs from 1 and true is emitted.
            if (!key.Equals(firstStreamed)) {
                reportDone(true);
            }
            // else continue
        }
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

    /// <summary>
    /// Emits false when no difference was reported. The downstream close is skipped if early exit
    /// already closed the output.
    /// </summary>
    public override void close() {
        if (!done) {
            getNextOutputter().append(BooleanValue.FALSE);
        }
        if (!closed) {
            base.close();

            firstStreamed = null;
            firstUntypedStreamed = null;
        }
    }
}
