using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.trace;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// Abstract superclass containing common behavior for all expressions that
    /// return an Updating Expression as defined in the XQuery update specification
    /// </summary>  
    public abstract class BasicUpdatingExpression : Expression
    {
        /// <summary>
        /// Updating expressions only add to a pending update list; every direct evaluation path
        /// below throws.
        /// </summary>
        public override bool isUpdatingExpression()
        {
            return true;
        }
        
        /// <summary>
        /// Updating expressions return the empty sequence, so static analysis treats the
        /// result as empty.
        /// </summary>
        protected internal override int computeCardinality()
        {
            return StaticProperty.EMPTY;
        }
        
        public override ItemType getItemType()
        {
            return AnyItemType.getInstance();
        }
        
        public override int getImplementationMethod()
        {
            return Expression.UPDATE_METHOD;
        }
        
        public override Item evaluateItem(XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }
        
        public override SequenceIterator iterate(XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }
        
        public override void process(Outputter output, XPathContext context)
        {
            throw new UnsupportedOperationException("Cannot evaluate an updating expression");
        }
    }
}
