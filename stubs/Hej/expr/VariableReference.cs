// Plain stand-in for the core engine's VariableReference class: only the members that src/ uses.
using Saxon.Hej.om;
using Saxon.Hej.type;
using Sequence = Saxon.Hej.om.Sequence;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr
{
    /// <summary>Stand-in for a reference to a variable: it keeps the binding, the name and the
    /// static type it has been given.</summary>
    public abstract class VariableReference : Expression, BindingReference
    {
        protected Binding binding;
        private StructuredQName variableName;
        private SequenceType staticType;
        private GroundedValue constantValue;
        private int specialProperties;

        public VariableReference(StructuredQName name)
        {
            variableName = name;
        }

        public VariableReference(Binding binding)
        {
            variableName = binding.getVariableQName();
            fixup(binding);
        }

        public virtual Binding getBinding()
        {
            return binding;
        }

        public virtual void fixup(Binding newBinding)
        {
            binding = newBinding;
            resetLocalStaticProperties();
        }

        public void setStaticType(SequenceType type, GroundedValue value, int properties)
        {
            staticType = type;
            constantValue = value;
            specialProperties = properties;
            resetLocalStaticProperties();
        }

        public StructuredQName getVariableName()
        {
            return variableName;
        }

        public string getEQName()
        {
            return variableName.getEQName();
        }

        public string getDisplayName()
        {
            return variableName.getDisplayName();
        }

        public override ItemType getItemType()
        {
            if (staticType != null)
            {
                return staticType.getPrimaryType();
            }
            if (binding != null && binding.getRequiredType() != null)
            {
                return binding.getRequiredType().getPrimaryType();
            }
            return base.getItemType();
        }

        protected internal override int computeCardinality()
        {
            if (staticType != null)
            {
                return staticType.getCardinality();
            }
            if (binding != null && binding.getRequiredType() != null)
            {
                return binding.getRequiredType().getCardinality();
            }
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        protected internal override int computeSpecialProperties()
        {
            return specialProperties;
        }

        public override int getImplementationMethod()
        {
            return EVALUATE_METHOD | ITERATE_METHOD;
        }

        public virtual Sequence evaluateVariable(XPathContext context)
        {
            return binding.evaluateVariable(context);
        }

        public override SequenceIterator iterate(XPathContext context)
        {
            return evaluateVariable(context).iterate();
        }

        public override Item evaluateItem(XPathContext context)
        {
            return evaluateVariable(context).head();
        }

        public override string toShortString()
        {
            return "$" + getDisplayName();
        }
    }
}
