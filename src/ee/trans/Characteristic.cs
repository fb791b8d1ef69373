using Saxon.Hej.expr;
using System;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// A value computed once per node and shared by every precondition that uses it. Subclasses
    /// need Equals and GetHashCode, because instances are pooled as dictionary keys.
    /// </summary>
    public abstract class Characteristic
    {


        /**
        * The slot number in the set of preconditions at which the result of evaluating this condition
        * should be stored
        */

        internal int slotNumber = 0;

        /**
        * Evaluate this operand in a given context
        * @param context the XPath dynamic evaluation context
        * @return the result of evaluating this operand
        */
        public abstract Object evaluate(XPathContext context);

        /**
        * Get the slot number in the set of preconditions at which the result of evaluating this condition
        * should be stored
        * @return the slot number
        */

        public int getSlotNumber()
        {
            return slotNumber;
        }

        /**
        * Set the slot number in the set of preconditions at which the result of evaluating this condition
        * should be stored
        * @param slotNumber the slot number
        */

        public void setSlotNumber(int slotNumber)
        {
            this.slotNumber = slotNumber;
        }


    }

}
