namespace Saxon.Eej.ee.schema
{

    /**
     * Schema component representing an unique constraint, declared as xs:unique.
     */

    public class Unique : IdentityConstraint
    {

        /// <summary>
        /// This category name is what sets xs:unique apart from the other identity constraints.
        /// </summary>
        public override string getConstraintCategory()
        {
            return "unique";
        }

    }
}
