/*
 * Returns each input item whose computed key is the greatest (saxon:highest) or the least
 * (saxon:lowest), keeping input order among ties. Each item is passed to a key function, by
 * default fn:data, and the first item of the result becomes its key. Items whose key is empty or
 * NaN are skipped. A comparer built from the default collation decides the order, and it is
 * reversed for lowest so that one "better than current best" test serves both functions. Empty
 * input, or input in which no item has a usable key, gives an empty sequence.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.functions.extfn
{
    /**
     * This class supports the saxon:highest() and saxon:lowest() extension function
     */



    public class HighestOrLowest : SystemFunction
    {

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Configuration config = context.getConfiguration();
            Function keyFn;
            if (arguments.Length == 2)
            {
                keyFn = (Function)arguments[1].head();
            }
            else
            {
                // With one argument the key is the atomized item itself.
                keyFn = config.makeSystemFunction("data", 1);
            }
            Sequence[] args1 = new Sequence[1];
            AtomicValue maximumKey = null;
            IList<Item> maximumItems = new List<Item>();

            // String keys are compared with the default collation from the static context, and an
            // unknown collation name raises FOCH0002.
            StringCollator cmp = config.getCollation(getRetainedStaticContext().getDefaultCollationName());
            if (cmp == null)
            {
                XPathException err = new XPathException("Unknown collation " + getRetainedStaticContext().getDefaultCollationName());
                err.setErrorCode("FOCH0002");
                throw err;
            }

            AtomicComparer comparer = new GenericAtomicComparer(cmp, context);

            if (getFunctionName().getLocalPart().Equals("lowest"))
            {
                // The descending wrapper inverts the sign of each comparison, so the comp > 0
                // branch below picks the smallest key: for keys 3 and 1, lowest treats 1 as
                // greater than 3.
                comparer = new DescendingComparer(comparer);
            }

            SequenceIterator master = arguments[0].iterate();
            Item item;
            while ((item = master.next()) != null)
            {
                args1[0] = item;
                Sequence key1 = dynamicCall(keyFn, context, args1);
                Item it = key1.head();
                if (it != null)
                {
                    if (!(it is AtomicValue))
                    {
                        throw new XPathException("Result of function supplied as second argument to " +
                                getFunctionName().getDisplayName() + " must be an atomic value", "XPTY0004");
                    }
                    AtomicValue val = (AtomicValue)key1.head();
                    // Untyped keys are compared as xs:double, and a string that cannot be parsed
                    // as a number raises FORG0001.
                    if (val.isUntypedAtomic())
                    {
                        var cv = context.getConfiguration().getConversionRules().getStringToDoubleConverter();
                        try
                        {
                            val = new DoubleValue(cv.stringToNumber(val.getUnicodeStringValue()));
                        }
                        catch (Saxon.Ejava.lang.NumberFormatException e)
                        {
                            XPathException err = new XPathException("Failed to convert key to xs:double: " + e.Message, "FORG0001");
                            err.setXPathContext(context);
                            throw err;
                        }
                    }
                    // NaN keys are ignored, so an item whose key is NaN never appears in the
                    // result.
                    if (!val.isNaN())
                    {
                        if (!(val.getPrimitiveType().isOrdered(false)))
                        {
                            XPathException err = new XPathException(
                                    "Type " + val.getPrimitiveType()?.ToString() + " is not an ordered type");
                            err.setErrorCode("FORG0006");
                            err.setIsTypeError(true);
                            err.setXPathContext(context);
                            throw err;
                        }

                        // The first usable key becomes the current best.
                        if (maximumKey == null)
                        {
                            maximumItems.Add(item);
                            maximumKey = val;
                        }
                        else
                        {
                            int comp;
                            try
                            {
                                comp = comparer.compareAtomicValues(val, maximumKey);
                            }
                            catch (System.InvalidCastException e)
                            {
                                throw new XPathException("Keys computed for " +
                                        getFunctionName().getDisplayName() + " are not comparable", "FORG0006");
                            }
                            // A strictly better key discards the items collected so far, and an
                            // equal key joins them. For keys 2, 5, 5, 3, highest keeps the two
                            // items with key 5.
                            if (comp > 0)
                            {
                                maximumItems.Clear();
                                maximumItems.Add(item);
                                maximumKey = val;
                            }
                            else if (comp == 0)
                            {
                                maximumItems.Add(item);
                            }
                        }
                    }
                }
            }
            return new SequenceExtent.Of<Item>(maximumItems);
        }
    }
}
