using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema components that have names fall into one of the following symbol spaces: element declarations,
    /// attribute declarations, type definitions, model group definitions, attribute group definitions, notation declarations,
    /// and identity constraint definitions.
    /// </summary>
    public abstract class SymbolSpace
    {
        /// <summary>
        /// Symbol space identifier for an element declaration
        /// </summary>
        public const int ELEMENT = 801;
        /// <summary>
        /// Symbol space identifier for an attribute declaration
        /// </summary>
        public const int ATTRIBUTE = 802;
        /// <summary>
        /// Symbol space identifier for a type definition
        /// </summary>
        public const int TYPE = 803;
        /// <summary>
        /// Symbol space identifier for a model group definition
        /// </summary>
        public const int GROUP = 804;
        /// <summary>
        /// Symbol space identifier for an attribute group declaration
        /// </summary>
        public const int ATTRIBUTE_GROUP = 805;
        /// <summary>
        /// Symbol space identifier for a notation declaration
        /// </summary>
        public const int NOTATION = 806;
        /// <summary>
        /// Symbol space identifier for an identity constraint declaration
        /// </summary>
        public const int IDENTITY_CONSTRAINT = 807;

        /// <summary>
        /// A private constructor means this class is only a holder for the constants.
        /// </summary>
        private SymbolSpace()
        {}

        /// <summary>
        /// Get the string representation of a symbol space
        /// </summary>
        /// <param name="space">the symbol space constant</param>
        /// <returns>the local name of the corresponding XSD element</returns>
        public static string getSymbolSpaceName(int space)
        {
            // Values outside 801..807 are rejected with an exception rather than given a name.
            switch (space)
            {
                case ELEMENT:
                    return "element";
                case ATTRIBUTE:
                    return "attribute";
                case TYPE:
                    return "type";
                case GROUP:
                    return "group";
                case ATTRIBUTE_GROUP:
                    return "attributeGroup";
                case NOTATION:
                    return "notation";
                case IDENTITY_CONSTRAINT:
                    return "identityConstraint";
                default:
                    throw new IllegalArgumentException();
            }
        }
    }

}
