using Saxon.Hej.@event;
using Saxon.Hej.str;
using Saxon.Hej.z;

namespace Saxon.Eej.config {
    /// <summary>
    /// <para>
    /// EvaluationNuisance is a wrapper for the serializer that simply adds "*" characters
    /// at intervals to the output. It is used only if the evaluation license has expired, and
    /// actually the "*" characters seem more effective at forcing licence renewal than any
    /// enforcement delay mechanism. It also means that any screen-scraping happening behind the
    /// scenes will only pick up garbage.
    /// </para>
    /// <para>
    /// Fortunately the point at which evaluation ends is a point at which the serializer is already
    /// doing work, so the additional cost of this, which is designed to make it uneconomic to attempt
    /// to bypass the license checking, is not a big deal.
    /// </para>
    /// </summary>

    public class EvaluationNuisance : ProxyReceiver
    {

        /// <summary>
        /// Events other than character content pass straight through to the next receiver.
        /// </summary>
        public EvaluationNuisance(Receiver next) : base(next)
        {
        }

        public override void characters(UnicodeString chars, Saxon.Hej.s9api.Location locationId, int properties)
        {
            // The extra 20 of capacity covers the asterisks for inputs up to 200 code points;
            // longer input makes the builder grow.
            UnicodeBuilder sb = new UnicodeBuilder(chars.length32() + 20);
            IntIterator it = chars.codePoints();
            int count = 0;
            while (it.hasNext())
            {
                sb.append(it.next());
                // The test uses the count before the increment, so an asterisk follows every tenth
                // code point. For example, 25 code points give asterisks after the 10th and 20th,
                // which is 27 in all. Input shorter than ten code points passes through unchanged,
                // and empty input yields an empty string.
                if (count++ % 10 == 9) sb.append('*');
            }
            // Location and properties are passed on unchanged; only the character content is
            // altered.
            base.characters(sb.toUnicodeString(), locationId, properties);
        }

    }
}
