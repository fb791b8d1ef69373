// Plain stand-in for the core engine's ConversionRules: only the members that src/ uses.
namespace Saxon.Hej.type
{
    /// <summary>The rules that apply to conversions between atomic types (which notations are declared, how strings become doubles).</summary>
    public class ConversionRules
    {
        private NotationSet notationSet;
        private StringToDouble stringToDouble = StringToDouble.getInstance();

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
        }
    }
}
