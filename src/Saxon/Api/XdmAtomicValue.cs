using Saxon.Hej.value;

namespace Saxon.Api
{
    /// <summary>An atomic value of the XDM data model, wrapping the engine's atomic value.</summary>
    public class XdmAtomicValue : XdmValue
    {
        public XdmAtomicValue(AtomicValue value) : base(value)
        {
        }

        /// <summary>Make an xs:string value.</summary>
        public XdmAtomicValue(string s) : base(new StringValue(s))
        {
        }

        public override string ToString()
        {
            return ((AtomicValue)value).getStringValue();
        }
    }
}
