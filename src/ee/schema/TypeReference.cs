using Saxon.Ejavax.xml.transform;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Represents a reference to a type; this does not itself carry any information about the type,
    /// but allows the types of elements and attributes to be determined at XSD compile time, insofar
    /// as any types can be determined the element or attribute names are not bound to definitive declarations.
    /// </summary>
    public class TypeReference : SchemaStructure, ComponentReference
    {
        private readonly StructuredQName qName;
        private readonly int fingerprint;
        private bool dangling; // reference not resolved
        private SchemaType target;

        /** Create a type reference
         * @param fingerprint The fingerprint of the type name being referenced
         * @param config the configuration
         * @param locator Identifies the location where the type reference occurs in the stylesheet, for use
         * in error reporting.
         */

        public TypeReference(int fingerprint, Saxon.Eej.config.EnterpriseConfiguration config, SourceLocator locator)
        {
            this.fingerprint = fingerprint;
            this.qName = config.getNamePool().getStructuredQName(fingerprint);
            if (locator != null)
            {
                setLocator(locator);
            }
            // Fingerprints below 1024 are built-in types. Their target is bound straight away, so
            // no schema lookup is needed for them.
            if (fingerprint < 1024)
            {
                // optimize built-in types
                setTarget(BuiltInType.getSchemaType(fingerprint));
            }
            setConfiguration(config);
        }

        public bool isResolved()
        {
            return target != null;
        }

        public void setTarget(SchemaType target)
        {
            this.target = target;
        }

        public int getTargetFingerprint()
        {
            return fingerprint;
        }

        public StructuredQName getTargetComponentName()
        {
            return qName;
        }

        public bool isDangling()
        {
            return dangling;
        }

        public int getSymbolSpace()
        {
            return SymbolSpace.TYPE;
        }

        public bool isAnonymousType()
        {
            // An anonymous type needs both a non-built-in fingerprint and the anonymous namespace.
            return getTargetFingerprint() > 1023 && getTargetComponentName().hasURI(NamespaceConstant.ANONYMOUS);
        }

        public SchemaComponent getTarget()
        {
            if (target is SimpleTypeDefinition)
            {
                // The target is replaced by the working type once that type is available. Until
                // then, the definition itself is returned.
                UserSimpleType st = ((SimpleTypeDefinition)target).getWorkingType();
                if (st != null)
                {
                    target = st;
                }
            }
            return target;
        }

        public void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            if (!dangling)
            {
                if (target == null)
                {
                    target = compiler.getPreparedSchema().getType(qName);
                }
                if (target == null)
                {
                    target = getConfiguration().getSuperSchema().getType(qName);
                }

                if (target == null)
                {
                    // Dangling references are tolerated only when the compiler allows them and the
                    // call is not fatal. The type is then replaced by xs:error. In either case the
                    // reference is marked dangling and is never retried.
                    if (compiler.isAllowDanglingReferences() && !fatal)
                    {
                        dangling = true;
                        compiler.warning("Unknown type " + qName.getEQName() + " (substituting xs:error)", this);
                        target = ErrorType.getInstance();
                    }
                    else
                    {
                        dangling = true;
                        compiler.error("Unknown type " + qName.getEQName(), this);
                    }
                }
            }
        }

    }
}
