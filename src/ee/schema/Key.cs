using System;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to an XSD key definition
    /// </summary>

    public class Key : IdentityConstraint
    {
        /// <summary>
        /// The category string is also used as the element name when the constraint is serialized.
        /// </summary>
        public override String getConstraintCategory()
        {
            return "key";
        }
    }
}
