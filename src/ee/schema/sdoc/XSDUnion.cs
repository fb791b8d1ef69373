using Saxon.Eej.config;
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Handles xs:union: it makes the containing simple type definition a union, whose member
    /// types are those named in the memberTypes attribute followed by the local xs:simpleType
    /// children, in order.
    /// </summary>
    public class XSDUnion : SchemaElement
    {
        private SimpleTypeDefinition typeDefinition;
        private bool foundMemberTypes;

        public XSDUnion()
        {
        }

        protected internal override void prepareAttributes()
        {
            try
            {
                typeDefinition = getContainingSimpleType();
            }
            catch (SchemaException e)
            {
                error(e.Message);
                return;
            }
            typeDefinition.setDerivationMethodName("union");
            AttributeMap atts = attributes();
            string[] permitted = { "id", "memberTypes" };
            allowAttributes(atts, permitted);
            processId();
            string memberTypes = atts.getValue("", "memberTypes");
            if (memberTypes != null)
            {
                StringTokenizer st = new StringTokenizer(memberTypes, " \t\n\r", false);
                while (st.hasMoreTokens())
                {
                    string member = st.nextToken();
                    foundMemberTypes = true;
                    int fp;
                    try
                    {
                        fp = getFingerprint(member, USE_DEFAULT_NS);
                    }
                    catch (SchemaException e)
                    {
                        error(e.Message);
                        continue;
                    }
                    checkPermittedType(fp, member, "a member type");
                    typeDefinition.addMemberType(new TypeReference(fp, (EnterpriseConfiguration)getConfiguration(), this));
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
                        if (seenSimpleType)
                        {
                            mustBeFirstElement("annotation");
                        }
                        if (seenAnnotation)
                        {
                            duplicateElement("annotation");
                        }
                        seenAnnotation = true;
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        seenSimpleType = true;
                        break;
                    default:
                        illegalElement(child);
                        break;
                }
            }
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
            foreach (NodeInfo child in children())
            {
                if (child.getFingerprint() == StandardNames.XS_SIMPLE_TYPE)
                {
                    SimpleTypeDefinition localType = ((XSDSimpleType)child).getSimpleTypeDefinition();
                    TypeReference member = new TypeReference(localType.getFingerprint(), (EnterpriseConfiguration)getConfiguration(), child);
                    member.setTarget(localType);
                    typeDefinition.addMemberType(member);
                }
            }
        }
    }
}
