using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.trans;
using Saxon.Eej.config;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    using Saxon.Ejava.lang;
    using Saxon.Hej;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;


    /// <summary>
    /// Class representing an xs:attributeGroup element, that is, a reference to an Attribute Group Definition
    /// </summary>

    public sealed class AttributeGroupReference : SchemaStructure,
                                                  ComponentReference
    {

        private StructuredQName qName;
        private AttributeGroupDecl target;
        private bool dangling;


        public AttributeGroupReference(EnterpriseConfiguration config, StructuredQName target)
        {
            setConfiguration(config);
            setTargetComponentName(target);
        }

        ///<summary>
        /// Test whether the attribute group has been resolved
        ///</summary>
        ///<return>true if it has been resolved</return>
        public bool isResolved()
        {
            return target != null;
        }

        ///<summary>
        /// Test whether the attribute group reference is dangling (unresolved).
        ///</summary>
        ///<return>true if the attribute group reference is explicitly declared to
        /// be a dangling reference</return>

        public bool isDangling()
        {
            return dangling;
        }

        ///<summary>
        /// Get the symbol space of the attribute group that is referenced
        ///</summary>
        ///<return>the symbol space code for attribute groups</return>

        public int getSymbolSpace()
        {
            return SymbolSpace.ATTRIBUTE_GROUP;
        }

        ///<summary>
        /// Set the name of the attribute group that is being referenced
        ///</summary>
        ///<param name="target">the qualified name of the attribute group</param>
        public void setTargetComponentName(StructuredQName target)
        {
            qName = target;
        }

        ///<summary>
        /// Get the name of the attribute group that is being referenced
        ///</summary>
        ///<return>the qualified name of the attribute group</return>
        public StructuredQName getTargetComponentName()
        {
            return qName;
        }


        /// <summary>
        /// Get any AttributeWildcard contained within the scope of this reference
        /// </summary>
        /// <param name="compiler">(non-null) the schema compiler</param>
        /// <param name="stack">(non-null) used for circularity checking</param>
        internal AttributeWildcard getAttributeWildcard(SchemaCompiler compiler, Stack<AttributeGroupDecl> stack)
        {
            // Asking for the wildcard before the reference is resolved raises a missing-component
            // error instead of returning null.
            if (target == null)
            {
                throw new MissingComponentExceptionImpl(this);
            }
            // A target already being processed adds no wildcard, which keeps recursion through
            // circular references finite.
            if (stack.Contains(target))
            {
                // already being handled along another reference path
                return null;
            }
            return target.getAttributeWildcard(compiler, stack);
        }

        ///<summary>
        /// (Javadoc in implemented interface)
        ///</summary>
        public override bool fixup(SchemaCompiler compiler)
        {
            AttributeGroupDecl def =
                (AttributeGroupDecl)PreparedSchema.validateReference(this, compiler, false);
            if (def == null)
            {
                // reference failed
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            // A circular definition found here comes out as a SchemaException, not as a false
            // return.
            lookForCycles(new Stack<SchemaComponent>(), compiler);
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        ///<summary>
        /// (Javadoc in implemented interface)
        ///</summary>
        public override bool validate(SchemaCompiler compiler)
        {
            // An unvalidated reference is fixed up on demand, and its result sets both the fixup
            // and validation status.
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
            {
                if (fixup(compiler))
                {
                    setFixupStatus(SchemaValidationStatus.VALIDATED);
                    setValidationStatus(SchemaValidationStatus.VALIDATED);
                    return true;
                }
                else
                {
                    setFixupStatus(SchemaValidationStatus.INVALID);
                    setValidationStatus(SchemaValidationStatus.INVALID);
                    return false;
                }
            }
            if (getFixupStatus() == SchemaValidationStatus.INVALID)
            {
                // don't check that this reference is right - it isn't!
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;

        }

        ///<summary>
        /// (Javadoc in implemented interface)
        ///</summary>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            if (compiler.getLanguageVersion() == 11)
            {
                return;
            }

            try
            {
                // The stack holds references as well as declarations, so reaching this same
                // reference again along the path means a cycle.
                if (references.Contains(this))
                {
                    throw new SchemaException("The definition of attribute group " +
                                              Err.wrap(getTargetComponentName().getDisplayName()) + " is circular");
                }
                StructuredQName name = getTargetComponentName();
                if (name == null)
                {
                    return;
                }
                // The target is looked up by name in the prepared schema, not taken from the
                // resolved field. If no group has that name, the walk stops without error.
                AttributeGroupDecl decl = compiler.getPreparedSchema().getAttributeGroup(name);
                if (decl != null)
                {
                    references.Push(this);
                    decl.lookForCycles(references, compiler);
                    references.Pop();
                }
            }
            catch (SchemaException)
            {
                // Before the exception is rethrown, the reference is renamed to the standard
                // invalid name, so later lookups by name no longer find the circular group.
                setTargetComponentName(StandardNames.SQ_XS_INVALID_NAME);
                throw;
            }
        }


        /// <summary>
        /// Attempt to resolve the component reference. This is a three-way thing: the
        /// reference might be to an existing schema-defined component, or it might be
        /// to a "component stub", or a placeholder for a component yet to be defined
        /// (this latter arises only on the second and subsequent calls for a pass over
        /// the schema components, where new components may become available since the
        /// code is evaluated in dependency order).
        /// </summary>
        /// <param name="compiler"></param>
        /// <param name="fatal"></param>
        public void tryToResolve(SchemaCompiler compiler, bool fatal)
        {
            // Once a reference is dangling it keeps its substituted group, and later passes don't
            // try to resolve it again.
            if (!dangling)
            {
                PreparedSchema schema = compiler.getPreparedSchema();
                if (target == null)
                {
                    target = schema.getAttributeGroup(getTargetComponentName());
                }
                if (target == null)
                {
                    // If the prepared schema has no group with this name, the configuration's
                    // super schema is searched next.
                    target = getConfiguration().getSuperSchema().getAttributeGroup(getTargetComponentName());
                }
                if (target == null)
                {
                    if (compiler.isAllowDanglingReferences())
                    {
                        // treat as {any}
                        compiler.warning("Unknown attribute group " + qName.getEQName() +
                                         " (substituting an empty attribute group)", this);
                        dangling = true;
                        // The substitute is an empty group with the same name. It lists this
                        // reference among its own references, and any wildcard or use gathering
                        // stops there because that group is already on the stack.
                        target = new AttributeGroupDecl(compiler.getConfiguration());
                        target.addAttributeGroupReference(this);
                        target.setAttributeGroupName(qName);
                    }
                    else
                    {
                        // Without permission for dangling references, an unresolved name stops
                        // compilation here whatever the fatal argument says.
                        throw new SchemaException("Unknown type " + qName.getEQName(), this);
                    }
                }
            }
        }

        /// <summary>
        /// Get the object that is the target of the reference. This method is intended
        /// for use after the schema has been prepared
        /// </summary>
        /// <returns>The target component</returns>
        public SchemaComponent getTarget()
        {
            if (target == null)
            {
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }

        /// <summary>
        /// Elaborate a schema-component by indexing all the references
        /// </summary>
        public override void elaborate(SchemaCompiler compiler)
        {

        }

        /// <summary>
        /// Get an XPath Function object representing this Schema Component.
        /// Not supported for attribute group references: always fails with UnsupportedOperationException.
        /// </summary>
        public override Function getComponentAsFunction()
        {
            throw new UnsupportedOperationException();
        }

    }
    // end of class AttributeGroupReference
}
