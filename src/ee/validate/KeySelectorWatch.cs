using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Ejava.util.function;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using System.Collections.Generic;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Watches the values of key fields to detect that they contain no duplicates
    /// </summary>    
    public class KeySelectorWatch : SelectorWatch
    {

        /**
     * All the keyrefs that bind to this key. We have to check these as well as our own rows
     */
        private readonly IList<RefSelectorWatch> keyrefs = new List<RefSelectorWatch>(4);

        /**
         * Creates a new KeySelectorWatch
         *
         * @param checker              the ConstraintChecker that is doing the validation
         * @param uniqueConstraint the schema component for the key constraint
         */
        public KeySelectorWatch(ConstraintChecker checker, IdentityConstraint uniqueConstraint) : base(checker, uniqueConstraint)
        {
        }

        /**
         * Register a key reference that binds to this key
         *
         * @param watch the key reference
         */
        public void addKeyRef(RefSelectorWatch watch)
        {
            // Duplicate registration is not prevented; a keyref added twice would receive every
            // row twice.
            keyrefs.Add(watch);
        }


        /**
         * Notify key values to containing key references
         *
         * @param currentRow the actual key values in this row
         * @param locationId the location of the tag that completes the current row. May be null.
         * @throws XPathException if invalid
         */
        protected internal override void checkRow(AtomicSequence[] currentRow, bool isTarget, Location locationId)
        {
            // check this table for duplicates
            base.checkRow(currentRow, isTarget, locationId);
            // pass the values on to any dependent key references
            foreach (RefSelectorWatch ref2 in keyrefs)
            {
                ref2.notifyActualKey(currentRow, locationId);
            }
        }

    }

}
