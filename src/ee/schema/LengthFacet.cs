/*
 * Implements the XSD length facet: a value passes only when its length equals requiredLength
 * exactly. checkFacetRestriction first checks the facet against the base type's length, minLength
 * and maxLength. It then checks minLength and maxLength on the type itself, throwing
 * SchemaException at the first conflict. A minLength or maxLength alongside length is accepted
 * only when some ancestor user type declares that same value with no length facet. For minLength
 * there is one more exception: a value of 1 with a built-in list type below the user types.
 */
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.parser;
using Saxon.Ejava.util.function;
using Saxon.Hej.s9api;
using Saxon.Eej.config;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// Schema component corresponding to a <length> element within a <simpleType> element in
    /// a schema document
    /// </summary>

    public class LengthFacet : LengthRangeFacet
    {

        public override string getName()
        {
            return "length";
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            if (@base is UserSimpleType)
            {
                UserSimpleType baseType = (UserSimpleType)@base;
                Facet lengthFacet = baseType.getFacet(typeof(Eej.ee.schema.LengthFacet));
                if (lengthFacet != null)
                {
                    // An inherited length may not change: a base length of 5 with a restriction
                    // length of 6 throws.
                    if (requiredLength != ((Eej.ee.schema.LengthFacet)lengthFacet).requiredLength)
                    {
                        throw new SchemaException("In a type derived by restriction, the length facet must not be changed");
                    }
                }
                Facet minLength = baseType.getFacet(typeof(Eej.ee.schema.MinLengthFacet));
                if (minLength != null)
                {
                    // For example, a base minLength of 3 with a length of 2 throws here.
                    if (requiredLength < minLength.toLong())
                    {
                        throw new SchemaException("In a type derived by restriction, the length " +
                                "facet is shorter than the minLength of the base type");
                    }
                    // A fixed minLength in the base pins the length to exactly that value, even
                    // where a larger length would satisfy the bound.
                    if (minLength.isFixed() && requiredLength != minLength.toLong())
                    {
                        throw new SchemaException("The minLength facet is fixed in the base type and cannot be varied");
                    }
                }
                Facet maxLength = baseType.getFacet(typeof(Eej.ee.schema.MaxLengthFacet));
                if (maxLength != null)
                {
                    // For example, a base maxLength of 10 with a length of 12 throws; a fixed
                    // maxLength below must also be matched exactly.
                    if (requiredLength > maxLength.toLong())
                    {
                        throw new SchemaException("In a type derived by restriction, the length " +
                                "facet is longer than the maxLength of the base type");
                    }
                    if (maxLength.isFixed() && requiredLength != maxLength.toLong())
                    {
                        throw new SchemaException("The maxLength facet is fixed in the base type and cannot be varied");
                    }
                }
            }

            // Check that minLength <= requiredLength <= maxLength

            Facet minL = type.getFacet(typeof(MinLengthFacet));
            if (minL != null)
            {
                // The type's own bounds must bracket the length: minLength 4 with length 3 fails
                // here.
                if (minL.toLong() > requiredLength)
                {
                    throw new SchemaException("The minLength facet is longer than the length facet");
                }
                long lengthM = minL.toLong();

                // Walks up through the user-defined simple types, looking for one that declares
                // the same minLength and no length facet; the walk stops at the first type that is
                // not a UserSimpleType.
                SchemaType parent = @base;
                bool foundParent = false;
                while (parent is UserSimpleType)
                {
                    Facet minLK = ((UserSimpleType)parent).getFacet(typeof(MinLengthFacet));
                    if (minLK != null && minLK.toLong() == lengthM &&
                            ((UserSimpleType)parent).getFacet(typeof(LengthFacet)) == null)
                    {
                        foundParent = true;
                        break;
                    }
                    parent = parent.getBaseType();
                }
                // If the walk ran off the user types, parent is now that first non-user type; a
                // built-in list type counts as supplying minLength 1, so minLength 1 is then
                // accepted.
                if (lengthM == 1 && parent is BuiltInListType)
                {
                    foundParent = true;
                }

                if (!foundParent)
                {
                    throw new SchemaException("A type cannot have both a length and a minLength facet unless it is " +
                                                    "derived from a type having the same minLength and no length facet");
                }
            }

            Facet maxL = type.getFacet(typeof(MaxLengthFacet));
            if (maxL != null)
            {
                // For example, maxLength 3 with length 5 fails here.
                if (maxL.toLong() < requiredLength)
                {
                    throw new SchemaException("The maxLength facet is shorter than the length facet");
                }
                long lengthMax = maxL.toLong();
                // Same ancestor walk as for minLength, but with no built-in list exception.
                SchemaType parent = @base;
                bool foundParent = false;
                while (parent is UserSimpleType)
                {
                    Facet maxMk = ((UserSimpleType)parent).getFacet(typeof(MaxLengthFacet));
                    if (maxMk != null && maxMk.toLong() == lengthMax &&
                            ((UserSimpleType)parent).getFacet(typeof(LengthFacet)) == null)
                    {
                        foundParent = true;
                        break;
                    }
                    parent = parent.getBaseType();
                }
                if (!foundParent)
                {
                    throw new SchemaException("A type cannot have both a length and a maxLength facet unless it is " +
                                                    "derived from a type having the same maxLength and no length facet");
                }
            }
        }

        /// <summary>
        /// Equality, so a length of 3 accepts "abc" and rejects both "ab" and "abcd".
        /// </summary>
        public override bool testLength(int actualLength)
        {
            return actualLength == requiredLength;
        }

    }


}
