/*
 * Implements maxLength: a value passes when its length is at most requiredLength. For a
 * user-defined base, checkFacetRestriction compares the new facet with the base's length,
 * minLength and maxLength. For a built-in list base it rejects zero. Any other base gets no check
 * here.
 */
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to a <maxLength> element within a <simpleType> element in
    /// a schema document
    /// </summary>

    public class MaxLengthFacet : LengthRangeFacet
    {

        public override string getName()
        {
            return "maxLength";
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
        {
            if (@base is UserSimpleType)
            {
                UserSimpleType baseType = (UserSimpleType)@base;
                Facet lengthFacet = baseType.getFacet(typeof(LengthFacet));
                if (lengthFacet != null)
                {
                    // When the base fixes a length, maxLength must equal it: base length 4 accepts
                    // maxLength 4 only.
                    if (requiredLength != lengthFacet.toLong())
                    {
                        throw new SchemaException("In a type derived by restriction, the maxLength facet " +
                                        "conflicts with the length of the base type");
                    }
                    // Walks up through the user-defined types, looking for one that declares this
                    // same maxLength and no length facet; without one, combining maxLength with
                    // the inherited length is rejected.
                    SchemaType parent = @base;
                    bool foundParent = false;
                    while (parent is UserSimpleType)
                    {
                        Facet maxMk = ((UserSimpleType)parent).getFacet(typeof(MaxLengthFacet));
                        if (maxMk != null && maxMk.toLong() == requiredLength &&
                                ((UserSimpleType)parent).getFacet(typeof(LengthFacet)) == null)
                        {
                            foundParent = true;
                            break;
                        }
                        parent = parent.getBaseType();
                    }
                    if (!foundParent)
                    {
                        throw new SchemaException("A type cannot have both a length and a maxLength facet unless it is derived from a type " +
                                                        "having the same maxLength and no length facet");
                    }
                }
                Facet minLength = baseType.getFacet(typeof(MinLengthFacet));
                if (minLength != null)
                {
                    // For example, a base minLength of 3 with maxLength 2 throws, since no length
                    // could satisfy both.
                    if (requiredLength < minLength.toLong())
                    {
                        throw new SchemaException("In a type derived by restriction, the maxLength " +
                                        "facet is shorter than the minLength of the base type");
                    }
                }
                Facet maxLength = baseType.getFacet(typeof(MaxLengthFacet));
                if (maxLength != null)
                {
                    // A restriction may tighten maxLength but not loosen it: base 10 with a new
                    // value of 12 throws, while 8 passes.
                    if (requiredLength > maxLength.toLong())
                    {
                        throw new SchemaException("In a type derived by restriction, the maxLength " +
                                        "facet is longer than the maxLength of the base type");
                    }
                }
            }
            else if (@base is BuiltInListType && requiredLength == 0)
            {
                // A built-in list base needs at least one item, so maxLength 0 would leave no
                // valid value.
                throw new SchemaException("In a type derived by restriction from a built-in list type, " +
                                                "the maxLength facet cannot be zero because the base type has minLength=1");
            }
        }

        public override bool testLength(int actualLength)
        {
            // For example, maxLength 3 accepts lengths 0 to 3 and rejects 4.
            return actualLength <= requiredLength;
        }

    }

}
