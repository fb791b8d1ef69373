/*
 * Turns an xs:union element into the member list of its simple type definition. prepareAttributes
 * resolves each whitespace-separated name in memberTypes and adds it as a member. validate checks
 * the children and that at least one member source exists. postValidate then appends one member
 * for each local simpleType child, so named members precede local ones when prepareAttributes has
 * already run.
 */
using Saxon.Ejava.util;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:union: it makes the containing simple type definition a union, whose member
    /// types are those named in the memberTypes attribute followed by the local xs:simpleType
    /// children, in order.
    /// </summary>
    public class XSDUnion : XSDSimpleTypeDerivation
    {
        private bool foundMemberTypes;

        public XSDUnion()
        {
        }

        protected internal override void prepareAttributes()
        {
            // If startDerivation returns false, the attributes are not checked and no member types
            // are added.
            if (!startDerivation("union"))
            {
                return;
            }
            AttributeMap atts = attributes();
            string[] permitted = { "id", "memberTypes" };
            allowAttributes(atts, permitted);
            processId();
            string memberTypes = atts.getValue("", "memberTypes");
            if (memberTypes != null)
            {
                // Splits on space, tab, newline and carriage return without returning the
                // delimiters, so a value made only of whitespace yields no tokens and leaves
                // foundMemberTypes false.
                StringTokenizer st = new StringTokenizer(memberTypes, " \t\n\r", false);
                while (st.hasMoreTokens())
                {
                    string member = st.nextToken();
                    // The flag is set before the name is resolved, so an unresolvable name still
                    // counts as a member type and validate does not add a second error for it.
                    foundMemberTypes = true;
                    TypeReference memberRef = referenceNamedType(member, "a member type");
                    if (memberRef != null)
                    {
                        typeDefinition.addMemberType(memberRef);
                    }
                }
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            bool seenAnnotation = false;
            bool seenSimpleType = false;
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_ANNOTATION:
                        // checkAnnotation is told whether a simpleType child has already been
                        // seen, and it updates seenAnnotation through the ref parameter.
                        checkAnnotation(seenSimpleType, ref seenAnnotation);
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        seenSimpleType = true;
                        break;
                    default:
                        illegalElement(child);
                        break;
                }
            }
            // Only an empty memberTypes together with no simpleType child is an error; either
            // source on its own is enough.
            if (!foundMemberTypes && !seenSimpleType)
            {
                error("A <union> element must have a non-empty @memberTypes attribute or at least one <simpleType> child");
            }
        }

        public override void postValidate(SchemaCompiler compiler)
        {
            if (typeDefinition == null)
            {
                return; // error already reported
            }
            // Local members are appended in document order after any named ones added in
            // prepareAttributes.
            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE)
                {
                    typeDefinition.addMemberType(referenceLocalType(child));
                }
            }
        }
    }
}
