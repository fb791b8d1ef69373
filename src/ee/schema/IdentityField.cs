/*
 * Holds one field expression of an identity constraint, together with what type-checking learns
 * about it: the built-in base type of its atomized value, whether that value is a list, and an
 * ascending flag. getCardinality recompiles the stored select expression through simplify,
 * typeCheck and optimize and returns the cardinality of the result.
 */
using Saxon.Hej.expr.parser;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component (defined within an IdentityConstraint) corresponding to an XSD field
    /// </summary>

    public class IdentityField : FieldOrSelector
    {
        private BuiltInAtomicType builtInBaseType = null;
        private bool listValued = false;
        private bool ascending = false;

        /**
         * Constructor
         *
         * @param xpath the xpath expression
         */

        public IdentityField(string xpath) {
            setXPath(xpath);
        }

        public BuiltInAtomicType getBuiltInBaseType() {
            return builtInBaseType;
        }

        public bool isListValued() {
            return listValued;
        }

        /// <summary>
        /// Both values are set together. The type stays null until this is called, and serialize
        /// then omits the type attribute.
        /// </summary>
        public void setBuiltInBaseType(BuiltInAtomicType builtInBaseType, bool listValued) {
            this.builtInBaseType = builtInBaseType;
            this.listValued = listValued;
        }

        public void setAscending(bool upwards) {
            ascending = upwards;
        }

        public bool isAscending() {
            return ascending;
        }

        /// <summary>
        /// Each stage overwrites selectExpression, so after a call the field keeps the optimized
        /// expression, not the original.
        /// </summary>
        public int getCardinality(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) {
            selectExpression = selectExpression.simplify();
            selectExpression = selectExpression.typeCheck(visitor, contextItemType);
            selectExpression = selectExpression.optimize(visitor, contextItemType);
            return selectExpression.getCardinality();
    }
    }

}
