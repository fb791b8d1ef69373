using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Ejavax.xml.validation;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

using System;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using Saxon.Hej.serialize;
using Saxon.Hej.resource;
using Saxon.Hej.tree.iter;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An instance of this class represents a notation declaration in a schema
    /// </summary>

    public class Notation : SchemaStructure, UserSchemaComponent, SerializableSchemaComponent
    {
        private String notationSystemId;
        private StructuredQName notationName;
        private String notationPublicId;

        /// <summary>
        /// Create a notation
        /// </summary>
        /// <param name="config">the Configuration</param>
        /// <param name="locator">identifies the position in the source stylesheet where the notation is defined</param>

        public Notation(EnterpriseConfiguration config, Ejavax.xml.transform.SourceLocator locator)
        {
            setConfiguration(config);
            setLocator(locator);
        }

        /// <summary>
        /// Set the name of this notation
        /// </summary>
        /// <param name="nameCode">the name of the notation</param>

        public void setNotationName(StructuredQName nameCode)
        {
            notationName = nameCode;
        }

        /// <summary>
        /// Get the name of this notation
        /// </summary>
        /// <returns>the name of the notation</returns>

        public StructuredQName getNotationName()
        {
            return notationName;
        }

        /// <summary>
        /// Set the system id for the notation
        /// </summary>
        /// <param name="systemId">the notation system id</param>

        public void setNotationSystemId(String systemId)
        {
            notationSystemId = systemId;
        }

        /// <summary>
        /// Set the public id for the notation
        /// </summary>
        /// <param name="publicId">the notation public id</param>

        public void setNotationPublicId(String publicId)
        {
            notationPublicId = publicId;
        }

        /// <summary>
        /// Get the notation system id. May be null if undefined.
        /// </summary>
        /// <returns>the system id: typically the URI of an external resource</returns>

        public String getNotationSystemId()
        {
            return notationSystemId;
        }

        /// <summary>
        /// Get the notation public id. May be null if undefined.
        /// </summary>
        /// <returns>the notation public id.</returns>

        public String getNotationPublicId()
        {
            return notationPublicId;
        }

        /// <summary>
        /// Get the local part of the name of this declaration
        /// </summary>
        /// <returns>the local part of the name of the declaration as an NCName</returns>

        public String getName()
        {
            return notationName.getLocalPart();
        }

        /// <summary>
        /// Get the target namespace of this component
        /// </summary>
        /// <returns>the target namespace of the component, or null if it is in no namespace</returns>

        public String getTargetNamespace()
        {
            return notationName.getURI();
        }

        /// <summary>
        /// Notations have no constraints to check, so validation always succeeds.
        /// </summary>
        public override bool validate(SchemaCompiler compiler)
        {
            return true;
        }

        public override bool fixup(SchemaCompiler compiler)
        {
            // Notations refer to no other components, so fixup has nothing to resolve and always
            // succeeds.
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// <summary>
        /// Determine whether this notation declaration is the same as another 
        /// element declaration
        /// </summary>
        /// <param name="other">the other element declaration</param>
        /// <returns>true if this and the other element declaration refer to the
        /// same element name, and the parent complex type definitions and element particles
        /// are all the same</returns>

        public bool isSameDeclaration(Notation other) {
            // Two notations match when they are the same object or share a name and a location.
            return (this == other) ||
                    (getNotationName().Equals(other.getNotationName()) && hasSameLocation(other));
        }

        public override void elaborate(SchemaCompiler compiler)
        {
        
        }

        /// <summary>
        /// Serialize this notation declaration to a SchemaWriter. The resulting document is Saxon SCM format.
        /// </summary>
        /// <param name="serializer">The serializer to which the notation declaration will be written</param>

        public void serialize(SchemaModelSerializer serializer) {
            // The id is requested with true so that other components can refer to this notation by
            // it.
            String id = serializer.getId(this, true);
            serializer.startElement("notation");
            serializer.emitAttribute("id", id);
            serializer.emitAttribute("name", getName());
            // A null or empty namespace is omitted from the output.
            if (getTargetNamespace() != null && getTargetNamespace().Length != 0) {
                serializer.emitAttribute("targetNamespace", getTargetNamespace());
            }

            // Public and system ids are optional and are written only when set.
            if (notationPublicId != null) {
                serializer.emitAttribute("publicId", notationPublicId);
            }

            if (notationSystemId != null) {
                serializer.emitAttribute("systemId", notationSystemId);
            }
            serializer.endElement();
        }

        public override Function getComponentAsFunction()
        {
            Notation thisNotation = this;
            var structFunc = new CallableDelegate(
                 delegate (XPathContext context, Sequence[] arguments)
                 {
                     String property = arguments[0].head().getStringValue();
                     switch (property)
                     {
                         case "class":
                             return StringValue.bmp("Notation Declaration");
                         case "implementation":
                             return new ObjectValue<Notation>(thisNotation);
                         case "name":
                             return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                         case "target namespace":
                             return new AnyURIValue(getTargetNamespace());
                         case "system identifier":
                             // An unset system identifier gives an empty sequence rather than an
                             // empty URI.
                             if (getNotationSystemId() == null)
                             {
                                 return EmptySequence.getInstance();
                             }
                             else
                             {
                                 return new AnyURIValue(getNotationSystemId());
                             }
                         case "public identifier":
                             if (getNotationPublicId() == null)
                             {
                                 return EmptySequence.getInstance();
                             } else {
                                 // The public identifier is also returned typed as a URI value.
                                 return new AnyURIValue(getNotationPublicId());
                             }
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
