namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component (defined within an IdentityConstraint) corresponding to an XSD selector
    /// </summary>


    public class IdentitySelector : FieldOrSelector
    {
        /**
         * Constructor
         *
         * @param xpath the xpath expression
         */

        public IdentitySelector(string xpath)
        {
            // The selector only stores its XPath; the selection rules are in
            // IdentityConstraint.typeCheck.
            setXPath(xpath);
        }
    }
}
