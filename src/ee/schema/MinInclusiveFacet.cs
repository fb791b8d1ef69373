using System;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using Saxon.Api;
using Saxon.Ejavax.xml.validation;
using Saxon.Hej.value;
using Saxon.Hej.serialize;
using Saxon.Hej.resource;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class represents the XML Schema minInclusive facet, originally found in a restriction element of a 
    /// derived type.
    /// </summary>

    public class MinInclusiveFacet : ValueRangeFacet
    {
        /// <summary>
        /// The facet name as written in schema documents and used when reporting or serializing
        /// facets.
        /// </summary>
        public override String getName()
        {
            return "minInclusive";
        }

        /// <summary>
        /// A comparison result of zero or more passes, so a value equal to the bound is accepted,
        /// which is what makes the facet inclusive.
        /// </summary>
        protected internal override bool testComparisonOK(int comparisonResult)
        {
            return comparisonResult >= 0;
        }
    }
}
