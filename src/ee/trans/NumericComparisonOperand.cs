using Saxon.Hej.expr;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans;

/**
 * A characteristic that evaluates an arbitrary expression of numeric type. The expression
 * must not depend on any dynamic context other than the current node.
 */

public class NumericComparisonOperand : Characteristic
{

    internal Expression exp;

    public NumericComparisonOperand(Expression exp)
    {
        this.exp = exp;
    }

    public override NumericValue evaluate(XPathContext context)
    {
        // The cast fails if the expression yields a non-numeric item; an empty result gives null.
        return (NumericValue)exp.evaluateItem(context);
    }

    public override int GetHashCode()
    {
        return exp.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return obj is NumericComparisonOperand && exp.isEqual(((NumericComparisonOperand)obj).exp);
    }

    public override string ToString()
    {
        return exp.ToString();
    }
}
