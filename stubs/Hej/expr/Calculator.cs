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

        public static readonly Calculator[] INTEGER_INTEGER = {
            new Calculator("i+i"), new Calculator("i-i"), new Calculator("i*i"),
            new Calculator("idivi"), new Calculator("iidivi"), new Calculator("imodi")
        };

        private readonly string code;

        private Calculator(string code)
        {
            this.code = code;
        }
    }
}
