using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.trans;
using Saxon.Ejavax.xml.transform;

namespace Saxon.Eej.ee.schema
{

    /// <summary>
    /// Schema component corresponding to an XSD keyref definition
    /// </summary>


    public class KeyRef : IdentityConstraint, ComponentReference
    {
        /// <summary>
        /// The name of the key or unique constraint this keyref points at, kept separately from the
        /// resolved target.
        /// </summary>
        private StructuredQName targetQName;
        private IdentityConstraint target;
        private bool dangling = false;

        /**
         * Default constructor
         */

        public KeyRef()
        {
        }

        /**
         * Constructor
         *
         * @param config the configuration
         * @param refer  A structure that refers to the KeyRef
         */

        public KeyRef(EnterpriseConfiguration config, StructuredQName refer) :base()
        {
            setConfiguration(config);
            setTargetComponentName(refer);
        }

        public override string getConstraintCategory()
        {
            return "keyref";
        }

        /**
         * Get the target component name.
         *
         * @return the QName used to reference the target component, which might be a Key or a KeyRef
         */

        public StructuredQName getTargetComponentName()
        {
            return targetQName;
        }

        /**
         * Set the name of the constraint to which this KeyRef refers. If this method is used, it should have
         * been called before fixup(); if setTargetKey() has been called, this overrides the value.
         *
         * @param target the key that is being referred to
         */

        public void setTargetComponentName(StructuredQName target)
        {
            this.targetQName = target;
        }

        /**
         * Set the name of the constraint to which this KeyRef refers. If this method is used, it should have
         * been called before fixup(); it overrides any explicit targetKey value
         *
         * @param key the key that is being referred to
         */

        public void setTargetKey(IdentityConstraint key)
        {
            target = key;
        }

        /// <summary>
        /// Unlike IdentityConstraintReference, this always looks the target up again, overwriting
        /// any key set by setTargetKey. The fatal flag is ignored.
        /// </summary>
        public void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            if (!dangling)
            {
                target = compiler.getPreparedSchema().getIdentityConstraint(getTargetComponentName());
                if (target == null)
                {
                    target = compiler.getConfiguration().getSuperSchema().getIdentityConstraint(getTargetComponentName());
                }
                if (target == null)
                {
                    dangling = true;
                }
            }
        }

        /**
         * Test whether the declaration was successfully resolved to point to a target component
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

        public int getSymbolSpace()
        {
            return SymbolSpace.IDENTITY_CONSTRAINT;
        }

        public override bool fixup(SchemaCompiler compiler)
        {
            // The VALIDATING status guards against re-entering fixup through cyclic references.
            // Calling fixup when the status is anything other than UNVALIDATED marks the keyref
            // VALIDATED without checking anything.
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED) {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                // Throws if no target name was set, since validateReference needs a name to look
                // up.
                IdentityConstraint target = (IdentityConstraint)PreparedSchema.validateReference(this, compiler, false);
                if (target == null) {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
                // A keyref must refer to a key or unique constraint. The target is cleared so that
                // getTarget cannot return the invalid keyref.
                if (target is KeyRef) {
                    compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                            " refers to a key reference, not to a key or unique constraint", this);
                    this.target = null;
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
                // The target's own fixup is run so that it is ready before this keyref is used.
                target.fixup(compiler);
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
			return true;
		}

        public override bool validate(SchemaCompiler compiler)
        {

            // Keeps going after a failure in the base checks, so reference errors are reported in
            // the same pass.
            bool ok = base.validate(compiler);
	
		    // Resolution runs here as well, so validate works even if fixup has not been called.
		    tryToResolve(compiler, false);
                if (target == null) {
                    compiler.error("Identity constraint " + Err.wrap(getTargetComponentName().getDisplayName()) +
                    " is referenced, but has not been declared", this);
                    ok = false;
                } else if (target is KeyRef) {
                    compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                            " refers to a key reference, not to a key or unique constraint", this);
                    ok = false;
                } else if (getFields().Count != target.getFields().Count) {
                    compiler.error("The key reference " + Err.wrap(getTargetComponentName().getDisplayName()) +
                            " has a different number of fields from the identity constraint that it references", this);
                    ok = false;
                }

            return ok;
        }
    }

}
