// Plain stand-in for the core engine's GlobalParameterSet class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using SequenceType = Saxon.Hej.value.SequenceType;

namespace Saxon.Hej.expr.instruct
{
    /// <summary>Stand-in for the values supplied for the global parameters of a query, stylesheet or schema.</summary>
    public class GlobalParameterSet
    {
        private readonly Dictionary<StructuredQName, GroundedValue> parameters = new Dictionary<StructuredQName, GroundedValue>();

        public void put(StructuredQName qName, GroundedValue value)
        {
            if (value == null)
            {
                parameters.Remove(qName);
            }
            else
            {
                parameters[qName] = value;
            }
        }

        public GroundedValue get(StructuredQName qName)
        {
            GroundedValue value;
            return parameters.TryGetValue(qName, out value) ? value : null;
        }

        /// <summary>Converts a supplied value to the declared type of the parameter: needs the engine's type conversion.</summary>
        public GroundedValue convertParameterValue(StructuredQName name, SequenceType requiredType, bool applyFunctionConversionRules, XPathContext context)
        {
            throw new NotSupportedException("GlobalParameterSet.convertParameterValue: needs the full engine, which this stand-in does not contain");
        }
    }
}
