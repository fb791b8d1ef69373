using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Hej.z;
using System;

namespace Saxon.Eej.ee.trans
{
    /**
    * This class represents the operand of an XSLT 2.0 general comparison operation, which is
    * either an atomic value, or an expression evaluating to a list of atomic values. It can be
    * VALUE to a Pattern of the form {@code expression = literal}, where the literal is a string.
    */

    public class GeneralComparisonOperand : Characteristic
    {

        internal Expression exp;
        internal bool multiValued = false;
        internal StringCollator collator;

        /**
        * Create an operand based on an expression
        * @param collator the collation
        * @param exp the expression representing the varying component
        */

        public GeneralComparisonOperand(StringCollator collator, Expression exp)
        {
            this.collator = collator;
            this.exp = exp;
            // Cardinality is fixed when the operand is built: many-valued operands yield a set of
            // hashes and single-valued ones at most one hash.
            multiValued = Cardinality.allowsMany(exp.getCardinality());
        }

        /**
        * Evaluate this operand in a given context
        * @param context the XPath dynamic evaluation context
        * @return the hash codes of the collation keys of the values of this operand
        */

        public override IntSet evaluate(XPathContext context)
        {
            if (multiValued)
            {
                // the result is multivalued - satisfies any condition. In this case we return the cross product
                // of all possible comparisons
                SequenceIterator iter = exp.iterate(context);
                IntHashSet result = new IntHashSet();
                SequenceTool.supply(iter, item => {
                    // Only hash codes of collation keys are stored, so two different strings can
                    // collide. A match here narrows the candidates; it does not prove equality.
                    result.@add(collator.getCollationKey(item.getUnicodeStringValue()).GetHashCode());
                });
                return result;
            }
            else
            {
                Item i = exp.evaluateItem(context);
                // An empty operand yields the empty set, so it can satisfy no equality
                // precondition.
                return i != null ? new IntSingletonSet(collator.getCollationKey(i.getUnicodeStringValue()).GetHashCode()) : (IntSet)IntEmptySet.getInstance();
            }
        }

        public override int GetHashCode()
        {
            // The hash ignores the collator while Equals compares it too. Equal objects still hash
            // alike, which is what the rule requires.
            return exp.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is GeneralComparisonOperand &&
                exp.isEqual(((GeneralComparisonOperand)obj).exp) &&
                collator.Equals(((GeneralComparisonOperand)obj).collator);
        }

        public override string ToString()
        {
            return exp.ToString();
        }
    }

}
