// Plain stand-in for the core engine's SourceBinding (variable binding of a stylesheet element): only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.om;

namespace Saxon.Hej.style
{
    /// <summary>The binding of a variable or parameter declared by a stylesheet element: its name, properties and references.</summary>
    public class SourceBinding
    {
        /// <summary>Properties of the binding (also used to say which attributes are allowed).</summary>
        [Flags]
        public enum BindingProperty
        {
            GLOBAL = 1,
            SELECT = 2,
            ASSIGNABLE = 4
        }

        private readonly StyleElement sourceElement;
        private StructuredQName name;
        private BindingProperty properties;
        private Expression selectExpression;
        private readonly List<BindingReference> references = new List<BindingReference>();

        public SourceBinding(StyleElement sourceElement)
        {
            this.sourceElement = sourceElement;
        }

        public StyleElement getSourceElement()
        {
            return sourceElement;
        }

        public StructuredQName getVariableQName()
        {
            return name;
        }

        /// <summary>Read the attributes of the declaring element (name, select, as ...), allowing those given.</summary>
        public void prepareAttributes(BindingProperty permittedAttributes)
        {
            throw new NotSupportedException("variable declaration attributes: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>The expression in the select attribute, or null.</summary>
        public Expression getSelectExpression()
        {
            return selectExpression;
        }

        public bool hasProperty(BindingProperty prop)
        {
            return (properties & prop) == prop;
        }

        /// <summary>Record a reference to the variable, to be fixed up when the variable is compiled.</summary>
        public void registerReference(BindingReference reference)
        {
            references.Add(reference);
        }
    }
}
