using Saxon.Eej.ee.schema;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Represents a selector xpath expression used to identify the components of a compound identity constraint
    /// assessed at schema validation time. RefSelectorWatch watches a selector xpath expression for a key reference;
    /// it checks the resulting key values against those for the key being watched, maintaining a count of the number
    /// of matches that have been achieved so far. If in the end a key reference has no matches, or more than one match,
    /// it is an error.
    /// </summary>    
    public class RefSelectorWatch : SelectorWatch
    {

        /// <summary>
        /// The location of the most recent key row.
        /// </summary>
        internal Location lastLocation;

        /// <summary>
        /// The location of the first referencing row for each value, where close reports it.
        /// </summary>
        private readonly Dictionary<ValueEntry, Location> referenceLocations = new Dictionary<ValueEntry, Location>();

        /**
     * Creates a new RefSelectorWatch corresponding to a selector Path associated with a key reference
     *
     * @param checker              the ConstraintChecker, supplies context for compilation
     * @param constraint        the key reference constraint being checked
     */
        public RefSelectorWatch(ConstraintChecker checker, KeyRef constraint) : base(checker, constraint)
        {
        }

        /**
         * Receive notification that key values of the specified key have been loaded into the
         * corresponding Key table (keyValues). Check this key reference against these keys.
         *
         * @param keyValue  the key values
         * @param locationId the location of the element within its document. May be null if no location information is available.
         * @throws XPathException if a validity error occurs with respect to this key or keyref
         */
        public void notifyActualKey(AtomicSequence[] keyValue, Location locationId)
        {
            // Key rows are checked as targets (isTarget true), so they count matches against the
            // rows from this keyref's own selector.
            checkRow(keyValue, true, locationId);
            // The location may be null if no location information is available.
            lastLocation = locationId?.saveLocation();
        }

        protected internal override void checkRow(AtomicSequence[] currentRow, bool isTarget, Location locationId)
        {
            base.checkRow(currentRow, isTarget, locationId);
            if (!isTarget)
            {
                referenceLocations.TryAdd(new ValueEntry(currentRow), locationId);
            }
        }

        /**
         * Perform validation against this key reference at end of scope (that is, at the
         * end of the document, or element within which the key/keyref constraint is scoped)
         * @throws XPathException if a failure is detected; in particular, if a reference is found to a non-existent key
         */
        public override void close()
        {
            int cnt = 0;
            // Each table value is a packed counter: bit 0 marks an entry that came from a
            // referencing row, and bits 16 to 31 hold how many key rows matched it.
            foreach (KeyValuePair<ValueEntry, int> entry in table)
            {
                ValueEntry entry2 = entry.Key;
                int counter = entry.Value;
                if ((counter & 1) != 0)
                {
                    // For example a counter of 0x20001 is a reference with two matching keys,
                    // which is reported as "More than one".
                    int cnt2 = (counter >> 16) & 0xffff;
                    if (cnt2 != 1)
                    {
                        string message = cnt2 == 0 ? "No" : "More than one";
                        message += " referenced value found for keyRef " + Err.wrap(identityConstraint.getName()) +
                                ": " + entry2;
                        ValidationFailure err = new ValidationFailure(message);
                        err.setConstraintReference(1, "cvc-identity-constraint", "4.3");
                        err.setErrorCode(getPipelineConfiguration().isXSLT() ? "XTTE1555" : "XQDY0027");
                        reportValidationError(err, referenceLocations[entry2]);
                        // The post-increment means 102 errors are reported before the loop stops.
                        if (cnt++ > 100)
                        {
                            break;   // stop the avalanche of errors!
                        }
                    }
                }
            }
        }

    }
}
