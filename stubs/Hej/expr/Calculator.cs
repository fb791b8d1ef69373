// Plain stand-in for the core engine's Calculator class: only the members that src/ uses.
using System;
using Saxon.Hej.value;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for the object that performs one arithmetic operation for one pair of operand
    /// types. INTEGER_INTEGER holds the integer calculators for plus, minus, times, div, idiv and mod,
    /// in that order; the arithmetic itself is left to the full engine.</summary>
    public class Calculator
    {
        public const int PLUS = 0;
        public const int MINUS = 1;
        public const int TIMES = 2;
        public const int DIV = 3;
        public const int IDIV = 4;
        public const int MOD = 5;

        public static readonly Calculator[] INTEGER_INTEGER = {
            new Calculator("i+i"), new Calculator("i-i"), new Calculator("i*i"),
            new Calculator("idivi"), new Calculator("iidivi"), new Calculator("imodi")
        };

        private readonly string code;

        private Calculator(string code)
        {
            this.code = code;
        }

        public string getCode()
        {
            return code;
        }

        public virtual AtomicValue compute(AtomicValue a, AtomicValue b, XPathContext c)
        {
            throw new NotSupportedException("Calculator.compute: needs the full engine, which this stand-in does not contain");
        }
    }
}
