using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A reference to an identity-constraint definition (key, unique, keyref).
    /// </summary>

    public class IdentityConstraintReference : SchemaStructure, ComponentReference
    {

        private StructuredQName targetQName;
        private bool dangling = false;
        private IdentityConstraint target;
        /// <summary>
        /// Holds one of the component-kind codes set in setTarget. It is used only for error
        /// reporting.
        /// </summary>
        private int expectedKind;

        /**
         * Create an empty IdentityConstraintReference
         */

        public IdentityConstraintReference()
        {
        }

        /**
         * Create an IdentityConstraintReference
         *
         * @param targetQName the name of the target component
         * @param kind        the expected kind (key, unique, keyref) of the target component
         * @param config      the configuration
         * @param locator     identifies the place in the original XSD document containing the
         *                    component reference
         */

        public IdentityConstraintReference(StructuredQName targetQName, int kind, EnterpriseConfiguration config, SourceLocator locator)
        {
            setConfiguration(config);
            this.targetQName = targetQName;
            expectedKind = kind;
            if (locator != null)
            {
                setLocator(locator);
            }
        }

        /**
         * Return the expected kind of identity constraint (this is for error reporting)
         *
         * @return the kind of constraint expected
         */

        public int getExpectedKindOfConstraint()
        {
            return expectedKind;
        }

        /**
       * Ask whether the declaration was successfully resolved to point to a target component
       * definition
       */

        public bool isResolved()
        {
            return target != null;
        }

        /**
         * Ask whether this is a dangling reference, that is, one that could not be resolved when the
         * containing schema was compiled, and that should be resolved when it is used
         *
         * @return true if this is a dangling reference
         */

        public bool isDangling()
        {
            return dangling;
        }

        /**
         * Set the target of the reference
         *
         * @param target the target of the reference, which typically must be a Key, Unique, or
         *               KeyRef object
         */

        public void setTarget(IdentityConstraint target)
        {
            this.target = target;
            // The name is taken from the target, replacing any name given to the constructor.
            targetQName = target.getConstraintName();
            // The numbers mirror those used for key, unique and keyref. A target of any other
            // class leaves expectedKind unchanged.
            if (target is Key) {
                expectedKind = StandardNames.XS_KEY;
            } else if (target is Unique) {
                expectedKind = StandardNames.XS_UNIQUE;
            } else if (target is KeyRef) {
                expectedKind = StandardNames.XS_KEYREF;
            }
        }

        /**
         * Get the name of the target.
         *
         * @return the QName used to identify the target, or null if no target has been set.
         */

        public StructuredQName getTargetComponentName()
        {
            return targetQName;
        }

        public int getSymbolSpace()
        {
            // The symbol space shared by all identity constraints; KeyRef returns the same value.
            return SymbolSpace.IDENTITY_CONSTRAINT;
        }

        /**
         * Get the referenced object. This method may trigger a fixup.
         *
         * @return the object referenced by this ComponentReference
         * @throws MissingComponentException if the component cannot be found, despite having been
         *                                   notionally validated already
         */

        public SchemaComponent getTarget()
        {
            if (target == null) {
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }

        /// <summary>
        /// Looks first in the schema being compiled, then in the configuration's super-schema. The
        /// fatal flag is ignored.
        /// </summary>
        public void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            // Once the reference is marked dangling, later calls do not look it up again.
            if (!dangling)
            {
                if (target == null)
                {
                    target = compiler.getPreparedSchema().getIdentityConstraint(getTargetComponentName());
                }
                if (target == null)
                {
                    target = getConfiguration().getSuperSchema().getIdentityConstraint(getTargetComponentName());
                }
                if (target == null)
                {
                    // If the name is still not found, the reference is marked dangling; getTarget
                    // will then throw.
                    dangling = true;
                }
            }
        }
    }

}
