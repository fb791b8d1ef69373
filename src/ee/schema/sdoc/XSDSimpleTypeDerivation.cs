using Saxon.Eej.config;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// Shared part of the children of xs:simpleType that say how it is derived (xs:restriction,
    /// xs:union): they change the definition of the containing simple type, whose other types are
    /// named by attributes or given as local xs:simpleType children.
    /// </summary>
    public abstract class XSDSimpleTypeDerivation : SchemaElement
    {
        protected SimpleTypeDefinition typeDefinition;

        /// <summary>
        /// Finds the definition of the containing simple type and sets its derivation method;
        /// false (with the error reported) where there is none.
        /// </summary>
        protected bool startDerivation(string method)
        {
            try
            {
                typeDefinition = getContainingSimpleType();
            }
            catch (SchemaException e)
            {
                error(e.Message);
                return false;
            }
            typeDefinition.setDerivationMethodName(method);
            return true;
        }

        /// <summary>
        /// A reference to the type named by <paramref name="lexicalName"/>, checked as permitted in
        /// the given role; null (with the error reported) where the name cannot be resolved.
        /// </summary>
        protected TypeReference referenceNamedType(string lexicalName, string role)
        {
            int fp;
            try
            {
                fp = getFingerprint(lexicalName, USE_DEFAULT_NS);
            }
            catch (SchemaException e)
            {
                error(e.Message);
                return null;
            }
            checkPermittedType(fp, lexicalName, role);
            return new TypeReference(fp, (EnterpriseConfiguration)getConfiguration(), this);
        }

        /// <summary>A reference bound directly to the definition of a local xs:simpleType child.</summary>
        protected TypeReference referenceLocalType(NodeInfo child)
        {
            SimpleTypeDefinition localType = ((XSDSimpleType)child).getSimpleTypeDefinition();
            TypeReference reference = new TypeReference(localType.getFingerprint(), (EnterpriseConfiguration)getConfiguration(), child);
            reference.setTarget(localType);
            return reference;
        }

        /// <summary>
        /// The checks on an xs:annotation child: it must come before the other children and must
        /// not be repeated.
        /// </summary>
        protected void checkAnnotation(bool afterOtherChildren, ref bool seenAnnotation)
        {
            if (afterOtherChildren)
            {
                mustBeFirstElement("annotation");
            }
            if (seenAnnotation)
            {
                duplicateElement("annotation");
            }
            seenAnnotation = true;
        }
    }
}
