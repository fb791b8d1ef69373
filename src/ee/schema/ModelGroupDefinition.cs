using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.validation;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.value;
using Saxon.Hej.serialize;
using Saxon.Hej.resource;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Hej.om;
using Saxon.Hej;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An instance of this class represents an xs:group element in the schema document.
    /// </summary>
    public class ModelGroupDefinition : ModelGroup, SerializableSchemaComponent
    {
        private StructuredQName modelGroupName;
        private ModelGroupDefinition redefinedModelGroupDefinition;

        /// <summary>
        /// Create an empty model group definition
        /// </summary>
        /// <param name="config">compile-time configuration information</param>
        /// <param name="locator">identifies the location where this component was defined in the XML schema document</param>

        public ModelGroupDefinition(EnterpriseConfiguration config, Ejavax.xml.transform.SourceLocator locator) {
            setLocator(locator);
            setConfiguration(config);
        
        }

        /// <summary>
        /// Set the group that this group redefines
        /// </summary>
        /// <param name="other">the other group in the content model</param>

        public void setRedefinedModelGroupDefinition(ModelGroupDefinition other)
        {
            redefinedModelGroupDefinition = other;
        }


        /// <summary>
        /// Set the name of the model group
        /// </summary>
        /// <param name="nameCode">an integer which, combined with the name of the declaring schema,
        /// identifies the name of the group</param>

        public void setModelGroupName(StructuredQName nameCode) {
            modelGroupName = nameCode;
        }

        /// <summary>
        /// Get the name of this group
        /// </summary>
        /// <returns>the name of this group as a QName</returns>

        public StructuredQName getModelGroupName()
        {
            return modelGroupName;
        }

        /// <summary>
        /// Get the local part of the name of this declaration
        /// </summary>
        /// <returns>the local part of the name of the declaration as an NCName</returns>

        public String getName()
        {
            return modelGroupName.getLocalPart();
        }

        /// <summary>
        /// Get the target namespace of the schema containing this model group definition
        /// </summary>
        /// <returns>the target namespace of the group as an absolute URI, or null if none is defined
        /// (which may only arise if it was obtained by redefinition of a schema with no name)</returns>

        public String getTargetNamespace()
        {
            return modelGroupName.getURI();
        }

        /// <summary>
        /// Ask whether this model group is emptiable (has a particle that can match an empty sequence)
        /// </summary>
        /// <returns>true if one of its contained particles in emptiable</returns>

        public override bool isEmptiable()
        {
            // Emptiable only when every particle is emptiable, which also makes a group with no
            // particles emptiable.
            foreach (Particle particle in getParticles())
            {
                if (!particle.isEmptiable())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determine whether this model group is pointless, that is, it has minOccurs=maxOccurs=1 and it has at most one member
        /// </summary>
        /// <param name="container">Represents the group that contains this group as a member. In some situations the pointless
        /// group can be removed. If the caller passes null, removal of the pointless group is disallowed.</param>
        /// <returns>True if the pointless group can be removed, that is, if it can be replaced by its content with no change
        /// in the semantics.</returns>

        public override bool isPointless(ModelGroup container)
        {
            // A named group with zero or one particle may be replaced by its content; the
            // container is not consulted.
            return contentModel.Count == 0 || contentModel.Count == 1;
        }

        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // Meeting this definition again while it is still on the stack means the group refers
            // back to itself.
            if (references.Contains(this))
            {
                String message = "The definition of group " + Saxon.Hej.trans.Err.wrap(getModelGroupName().getDisplayName()) + " is circular";
                // The content is cleared before throwing so later walks over this group cannot
                // recurse again through the cycle.
                contentModel = new List<Particle>(20);
                throw new SchemaException(message, this);
            }
            base.lookForCycles(references, compiler);
        }

        /// <summary>
        /// Validate this model group definition
        /// </summary>
        /// <param name="compiler">The schema compiler</param>
        /// <returns>true if the structure is valid</returns>

        public override bool validate(SchemaCompiler compiler)
        {
            bool ok = true;

            // Returns at once when validation is not needed, so repeated calls stay cheap and
            // re-entry stops.
            if (!isValidationNeeded())
            {
                return true;
            }

            setValidationStatus(SchemaValidationStatus.VALIDATING);
            // An empty named group is an error in its own right, reported before any redefinition
            // check.
            if (contentModel == null || contentModel.Count == 0)
            {
                String message = "The group should contain 'all' or 'sequence' or 'choice'";
                compiler.error(message, this);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            
            // For a redefined group, check it's a valid restriction
            if (redefinedModelGroupDefinition != null) {
                // Both versions of the group are wrapped as element-only complex types derived
                // from anyType so the complex type subsumption test can compare them.
                TypeReference parent = new TypeReference(StandardNames.XS_ANY_TYPE, getConfiguration(), this);
                parent.setTarget(AnyType.getInstance());

                UserComplexType redefined = new UserComplexType(compiler.getConfiguration(), this);
                ModelGroupParticle mg = new ModelGroupParticle(compiler.getConfiguration(), null);
                mg.setTarget(this);
                redefined.setParticle(mg);
                redefined.setVariety(ComplexVariety.ELEMENT_ONLY);
                redefined.setBaseTypeReference(parent);
                redefined.validate(compiler);

                UserComplexType unredefined = new UserComplexType(compiler.getConfiguration(), redefinedModelGroupDefinition);
                ModelGroupParticle umg = new ModelGroupParticle(compiler.getConfiguration(), null);
                umg.setTarget(redefinedModelGroupDefinition);
                unredefined.setParticle(umg);
                unredefined.setVariety(ComplexVariety.ELEMENT_ONLY);
                unredefined.setBaseTypeReference(parent);
                unredefined.validate(compiler);

                // A non-null result describes why the new group does not restrict the old one; the
                // error is reported but the ordinary checks still run.
                String problem = redefined.isSubsumedBy(unredefined, compiler);
                if (problem != null) {
                    compiler.error("Group " + getName() +
                             " is not a valid restriction of the group that it redefines. " + problem, this);
                    ok = false;
                }
            }
            // The base checks run even after a failed redefinition check so all errors are
            // reported in one pass.
            ok &= base.validate(compiler);

            setValidationStatus(ok ? SchemaValidationStatus.VALIDATED : SchemaValidationStatus.INVALID);
            return ok;
        }



        /// <summary>
        /// Determine whether this model group definition is the same as another model group definition
        /// </summary>
        /// <param name="other">the other element declaration</param>
        /// <returns>true if this and the other refer to the same element declaration (have the same name
        /// fingerprint and the same location)</returns>

        public bool isSameGroup(ModelGroupDefinition other) {
            // Two definitions match when they are the same object or share a name and a location.
            return (this == other) ||
                    (getModelGroupName().Equals(other.getModelGroupName()) && hasSameLocation(other));
        }


        /// <summary>
        ///  Serialize this model group to a SchemaModelSerializer. The resulting document is Saxon SCM format.
        /// </summary>
        /// <param name="serializer">The serializer to which the schema component will be written</param>

        public override void serialize(SchemaModelSerializer serializer)
        {
            // The id is asked for with true before this element is written, and group particles
            // elsewhere point at it through their ref attribute.
            String id = serializer.getId(this, true);
            serializer.startElement("modelGroupDefinition");
            serializer.emitAttribute("id", id);
            serializer.emitAttribute("name", getName());
            // An empty or null namespace is left out rather than written as an empty attribute.
            if (getTargetNamespace() != null && getTargetNamespace().Length != 0)
            {
                serializer.emitAttribute("targetNamespace", getTargetNamespace());
            }
            foreach (Particle p in getParticles())
            {
                p.serializeParticle(serializer);
            }
            serializer.endElement();
        }

        /// <summary>
        /// This keyword names the element written for the definition rather than a real compositor.
        /// </summary>
        public override string getCompositorName()
        {
            return "modelGroupDefinition";
        }

        public override Function getComponentAsFunction()
        {
            ModelGroupDefinition thisDefinition = this;
            // Built once outside the delegate so every model group query returns the same function
            // object.
            Function modelGroupFunction = base.getComponentAsFunction();

            var structFunc = new CallableDelegate(
                 delegate (XPathContext context, Sequence[] arguments)
                 {
                     String property = arguments[0].head().getStringValue();
                     switch (property)
                     {
                         case "class":
                             return StringValue.bmp("Model Group Definition");
                         case "implementation":
                             return new ObjectValue<ModelGroupDefinition>(thisDefinition);
                         case "name":
                             return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                         case "target namespace":
                             return new AnyURIValue(getTargetNamespace());
                         case "model group":
                             return modelGroupFunction;
                         default:
                             return
                                 EmptySequence.getInstance();
                     }
                 });
            return new CallableFunction(1,
                        structFunc, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }
    }
}
