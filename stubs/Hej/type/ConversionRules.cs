// Plain stand-in for the core engine's ConversionRules: only the members that src/ uses.
using Saxon.Hej.value;

namespace Saxon.Hej.type
{
    /// <summary>The rules that apply to conversions between atomic types (which notations are declared, how strings become doubles,
    /// whether year 0000 is valid).</summary>
    public class ConversionRules
    {
        private NotationSet notationSet;
        private StringToDouble stringToDouble = StringToDouble.getInstance();
        private bool allowYearZero;

        public void setNotationSet(NotationSet notations)
        {
            notationSet = notations;
        }

        public NotationSet getNotationSet()
        {
            return notationSet;
        }

        public StringToDouble getStringToDoubleConverter()
        {
            return stringToDouble;
        }

        /// <summary>Takes the rules of XML Schema 1.0 (10) or 1.1 (11), under which "+INF" is a double and year 0000 is valid.</summary>
        public void setXsdVersion(int version)
        {
            stringToDouble = version == 11 ? StringToDouble11.getInstance() : StringToDouble.getInstance();
            allowYearZero = version == 11;
        }

        public bool isAllowYearZero()
        {
            return allowYearZero;
        }

        /// <summary>A copy of these rules, to be changed without affecting this one.</summary>
        public virtual ConversionRules copy()
        {
            ConversionRules r = new ConversionRules();
            copyTo(r);
            return r;
        }

        protected internal void copyTo(ConversionRules r)
        {
            r.notationSet = notationSet;
            r.stringToDouble = stringToDouble;
            r.allowYearZero = allowYearZero;
        }
    }
}
