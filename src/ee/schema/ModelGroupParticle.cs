using System;
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.validation;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.util;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// This class represents a particle that refers to a named model group
    /// </summary>

    public class ModelGroupParticle : Particle
    {
        /// <summary>
        /// Create an unresolved reference to a model group
        /// </summary>
        /// <param name="config">compile-time configuration information</param>
        /// <param name="locator">identifies the location in the schema document where this construct appeared</param>
        

        public ModelGroupParticle(EnterpriseConfiguration config, Ejavax.xml.transform.SourceLocator locator)
        {
            setLocator(locator);
            setConfiguration(config);
        }

        public override bool isResolved() {
            // A reference counts as resolved once a target has been set, whether found or a
            // substituted empty group.
            return target != null;
        }

        public ModelGroup getGroup() {
    return (ModelGroup)getTarget();
    }

        /// <summary>
        /// Get the kind of schema component being referenced
        /// </summary>
        /// <returns>the kind of reference, as an integer representing the identifying a symbol space</returns>
        

        public override int getSymbolSpace()
        {
            // The symbol space code reported for group references; it is also the space named in
            // missing component messages.
            return SymbolSpace.GROUP;
        }

        

        /// <summary>
        /// Ask whether this particle is emptiable (has minimum occurrences of zero or is emptiable)
        /// </summary>
        /// <returns>true if range of occurrences includes zero, or the contained term is emptiable</returns>

        public override bool isEmptiable()
        {
            // The reference may match nothing either because it is optional or because the
            // referenced group is itself emptiable.
            return getMinOccurs() == 0 || getGroup().isEmptiable();
        }

        /// <summary>
        /// First phase of the fixup process. Replace direct or indirect references to an element (or another particle)
        /// with references to the actual element definition, to avoid repeated lookups. Note it is also necessary to
        /// check for cycles.
        /// </summary>
        /// <param name="compiler">the schema processor</param>
        /// <returns>true if all the references in the structure were successfully linked up to the components they refer to</returns>
        
        public override bool fixup(SchemaCompiler compiler)
        {
            // An unresolvable reference marks the particle INVALID and skips cycle detection.
            if (PreparedSchema.validateReference(this, compiler, false) == null)
            {
                setFixupStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            lookForCycles(new Stack<Saxon.Hej.type.SchemaComponent>(), compiler);
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // This reference appearing again on the stack means the group chain loops back to it.
            if (references.Contains(this))
            {
                String message = "The definition of group " + Saxon.Hej.trans.Err.wrap(getTargetComponentName().getDisplayName()) + " is circular";
                throw new SchemaException(message);
            }
            // Non-fatal resolution lets a dangling reference be handled by substitution or an
            // error rather than stopping here.
            tryToResolve(compiler, false);
            if (isResolved())
            {
                getGroup().lookForCycles(references, compiler);
            }
        }

        public override SchemaComponent getTarget()
        {
            if (target == null)
            {
                // Reading an unresolved target throws rather than returning null, so callers of
                // getGroup must resolve first.
                throw new MissingComponentExceptionImpl(this);
            }
            return target;
        }
        public override void tryToResolve(SchemaCompiler compiler, bool fatal)
        {

            if (target == null)
            {
                // The schema being compiled is searched first, then the built-in schema.
                target = compiler.getPreparedSchema().getGroup(getTargetComponentName());
            }
            if (target == null) {
                target = compiler.getConfiguration().getSuperSchema().getGroup(getTargetComponentName());
            }
            if (target == null)
            {
                String targ = getTargetComponentName().getEQName();
                // When dangling references are allowed and the call is not fatal, an empty group
                // with the same name stands in and only a warning is given.
                if (compiler.isAllowDanglingReferences() && !fatal)
                {
                    compiler.warning("Unknown model group " + targ + " (substituting empty group)", this);
                    ModelGroupDefinition group = new ModelGroupDefinition(getConfiguration(), this);
                    group.setModelGroupName(getTargetComponentName());
                    target = group;
                } else {
                    throw new SchemaException("Unknown model group " + targ, this);
                }
            }
        }

        public override bool isPointless(ModelGroup container)
        {
            // Only a reference that occurs exactly once can be replaced by the group content; a
            // repeated or optional reference changes meaning.
            return getMinOccurs() == 1 &&
                    getMaxOccurs() == 1 &&
                    ((ModelGroup)getTarget()).isPointless(container);
        }

        /// <summary>
        /// Identify the schema type of an element that appears as a child of this particle in the content model.
        /// If the element appears more than once with different types, return anyType.
        /// This method may cause elements and model groups referenced by this particle to be fixed up.
        /// </summary>
        /// <param name="elementName">integer code representing the element name</param>
        /// <returns>the type of the named element if found, otherwise null</returns>
        
        public override SchemaType getElementParticleType(int elementName)
        {
            return getGroup().getElementParticleType(elementName);
        }

        /// <summary>
        /// Identify the cardinality of an element that appears as a child of this particle in the content model.
        /// </summary>
        /// <param name="elementName">integer code representing the element name</param>
        /// <returns>the cardinality of the named element within this particle and its descendants</returns>
        
        public override int getElementParticleCardinality(int elementName)
        {
            // The group count is scaled by this reference's own occurrence range, so an element
            // occurring once inside a group referenced with maxOccurs=unbounded counts as many.
            return Cardinality.multiply(getGroup().getElementParticleCardinality(elementName), computeParticleCardinality(getMinOccurs(), getMaxOccurs()));
        }

        /// <summary>
        /// Test whether the particle contains an element wildcard
        /// </summary>
        /// <returns>true if the particle contains an element wildcard</returns>
        
        public override bool containsElementWildcard() {
    return getGroup().containsElementWildcard();
    }

        /// <summary>
        /// Gather all the element declarations that are permitted in this particle and its
        /// descendants
        /// </summary>
        /// <param name="result">the set of element names to which the element names of all permitted particles should be added</param>
        /// <param name="ignoreWildcards">if true, xs:any wildcards are ignored. If false, an error is reported when an element
        /// wildcard is found.</param>
        
        public override void gatherAllPermittedElements(IntHashSet result, bool ignoreWildcards)
        {
            getGroup().gatherAllPermittedElements(result, ignoreWildcards);
        }

        public override void markVulnerableSubParticles()
        {
            // A reference with maxOccurs above one or unbounded makes the group repeat.
            getGroup().markVulnerableSubParticles(getMaxOccurs() > 1 || getMaxOccurs() == SchemaCompiler.UNBOUNDED);
        }

        public override bool validate(SchemaCompiler compiler)
        {
            switch (getValidationStatus())
            {
                case SchemaValidationStatus.VALIDATED:
                    return true;
                case SchemaValidationStatus.INVALID:
                    return false;
                // A component already being validated is treated as failed, which stops recursion
                // through self-referencing groups.
                case SchemaValidationStatus.VALIDATING:
                    return false;
                default:
                    ModelGroup mg = (ModelGroup)PreparedSchema.validateReference(this, compiler, false);
                    if (isResolved())
                    {
                        bool ok = mg.validate(compiler);
                        if (ok)
                        {

                            // check that a group defined with <xs:all> doesn't occur repeatedly

                            if (getMaxOccurs() == SchemaCompiler.UNBOUNDED || getMaxOccurs() > 1)
                            {
                                IList<Particle> list = mg.getParticles();
                                if (list.Count != 0)
                                {
                                    // Only the first member is inspected for an all group.
                                    Particle sp = list[0];
                                    if (sp is ModelGroupParticle && sp.getTerm() is AllModelGroup)
                                    {
                                        compiler.error("A group defined using <xs:all> cannot occur more than once", this);
                                        ok = false;
                                    }
                                }
                            }
                        }
                        // Vulnerable members are marked whenever the reference repeats, even when
                        // validation failed.
                        if (getMaxOccurs() > 1 || getMaxOccurs() == SchemaCompiler.UNBOUNDED)
                        {
                            mg.markVulnerableSubParticles(true);
                        }
                        return ok;
                    }
                    else
                    {

                        setValidationStatus(SchemaValidationStatus.INVALID);
                        return false;
                    }
            }
        }
        public override void compile(SchemaCompiler compiler)
        {
            ((ModelGroup)getTarget()).compile(compiler);
        }

        public override Term getTerm()
        {
            return getGroup();
        }

        public override void elaborate(SchemaCompiler compiler)
        {
            getGroup().elaborate(compiler);
        }

        public override void serializeParticle(SchemaModelSerializer serializer)
        {
            serializer.startElement("modelGroupParticle");
            serializer.emitAttribute("minOccurs", "" + getMinOccurs());
            // A negative maxOccurs is written as unbounded.
            serializer.emitAttribute("maxOccurs", getMaxOccurs() >= 0 ? "" + getMaxOccurs() : "unbounded");
            // Named definitions are written by reference using their id; anonymous groups are
            // written inline.
            if (getGroup() is ModelGroupDefinition)
            {
                serializer.emitAttribute("ref", serializer.getId(getGroup(), false));
            }
            else
            {
                getGroup().serialize(serializer);
            }
            serializer.endElement();
        }
    }
}
