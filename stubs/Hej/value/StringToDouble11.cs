// Plain stand-in for the core engine's StringToDouble11: only the members that src/ uses.
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Hej.value
{
    /// <summary>Converts strings to xs:double following the XML Schema 1.1 rules, which also accept "+INF".</summary>
    public class StringToDouble11 : StringToDouble
    {
        private static readonly StringToDouble11 INSTANCE11 = new StringToDouble11();

        protected StringToDouble11()
        {
        }

        public static new StringToDouble11 getInstance()
        {
            return INSTANCE11;
        }

        public override double stringToNumber(UnicodeString s)
        {
            string t = Whitespace.trim(s.ToString());
            if (t == "+INF")
            {
                return double.PositiveInfinity;
            }
            return base.stringToNumber(s);
        }
    }
}
