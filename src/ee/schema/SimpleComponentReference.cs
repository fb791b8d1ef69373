/*
 * Holds a reference, by name and symbol space, to an element, attribute, attribute group, model
 * group, notation or identity constraint, and resolves it during schema compilation. tryToResolve
 * looks first in the compiler's prepared schema and then in the configuration's super schema. It
 * picks the lookup method from the symbol space. If neither lookup finds the name, the reference
 * is marked dangling and is not retried. getTarget throws if resolution has not succeeded. The
 * name pool fingerprint is allocated on first request and then cached.
 */
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// A reference to a component other than a type
    /// </summary>
    public class SimpleComponentReference : SchemaStructure, ComponentReference
    {
        private StructuredQName targetComponentName;
        private bool dangling;
        /// <summary>
        /// A value of -1 means not yet allocated; getTargetFingerprint fills it in on first use and
        /// returns the cached value after that.
        /// </summary>
        private int targetFingerprint = -1;

        protected internal SimpleComponentReference()
        {
        }

        protected internal SchemaComponent target;

        /// <summary>
        /// One of the SymbolSpace constants; it selects which PreparedSchema lookup the private
        /// tryToResolve uses.
        /// </summary>
        protected internal int symbolSpace;

        public SimpleComponentReference(int symbolSpace, StructuredQName name, Saxon.Eej.config.EnterpriseConfiguration config)
        {
            setConfiguration(config);
            this.symbolSpace = symbolSpace;
            setTargetComponentName(name);
        }

        public virtual bool isResolved()
        {
            return target != null;
        }

        public void setTargetComponentName(StructuredQName name)
        {
            targetComponentName = name;
        }

        public StructuredQName getTargetComponentName()
        {
            return targetComponentName;
        }

        public int getTargetFingerprint()
        {
            // Lazy allocation needs the configuration to have been set, which the public
            // constructor does before the name.
            if (targetFingerprint == -1)
            {
                targetFingerprint = getConfiguration().getNamePool().allocateFingerprint(targetComponentName.getURI(), targetComponentName.getLocalPart());
            }
            return targetFingerprint;
        }

        public virtual int getSymbolSpace()
        {
            return symbolSpace;
        }

        public virtual SchemaComponent getTarget()
        {
            // Throws instead of returning null, so callers must check isResolved or isDangling
            // first.
            if (target == null)
            {
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }

        public void setTarget(SchemaComponent target)
        {
            this.target = target;
        }

        /// <summary>
        /// Attempt to locate the referenced schema component. Supplied for interface ComponentReference
        /// </summary>
        /// <param name="compiler">the compiler</param>
        /// <param name="fatal">true if failure to resolve the link is to be treated as a fatal error, false if it is ok to continue
        /// and attempt the reference again later</param>
        public virtual void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            // Once dangling is set, every later call returns at once, so a failed reference is not
            // looked up again.
            if (!dangling)
            {
                if (target == null)
                {
                    tryToResolve(compiler.getPreparedSchema());
                }

                // Only reached when the prepared schema has no component of that name; the super
                // schema is the configuration-wide fallback.
                if (target == null)
                {
                    tryToResolve(compiler.getConfiguration().getSuperSchema());
                }
                if (target == null)
                {
                    // No error is reported here; callers learn of the failure through isDangling.
                    dangling = true;
                }
            }
        }

        /// <summary>
        /// Overwrites target with the lookup result, which is null when the schema lacks the name.
        /// </summary>
        private void tryToResolve(PreparedSchema schema)
        {
            // References to components other than types are resolved here. Any other symbol space
            // throws an exception.
            switch (symbolSpace)
            {
                case SymbolSpace.ELEMENT:
                    target = schema.getElementDecl(getTargetComponentName());
                    break;
                case SymbolSpace.ATTRIBUTE:
                    target = schema.getAttributeDecl(getTargetComponentName());
                    break;
                case SymbolSpace.ATTRIBUTE_GROUP:
                    target = schema.getAttributeGroup(getTargetComponentName());
                    break;
                case SymbolSpace.GROUP:
                    target = schema.getGroup(getTargetComponentName());
                    break;
                case SymbolSpace.NOTATION:
                    target = schema.getNotation(getTargetComponentName());
                    break;
                case SymbolSpace.IDENTITY_CONSTRAINT:
                    target = schema.getIdentityConstraint(getTargetComponentName());
                    break;
                // TYPE (803), or any value outside these six, ends up here.
                default:
                    throw new IllegalStateException();
            }
        }

        public bool isDangling()
        {
            return dangling;
        }

    }

}
