// Plain stand-in for the core engine's SchemaValidator: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Api;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.type;

namespace Saxon.Hej.s9api
{
    /// <summary>
    /// Validates source documents against the loaded schema components; it is also a destination
    /// whose receiver validates the events sent to it. The enterprise layer (src/ee/s9api)
    /// implements it.
    /// </summary>
    public abstract class SchemaValidator : Destination
    {
        public abstract void setLax(bool lax);
        public abstract bool isLax();
        public abstract void setValidityReporting(Destination destination);
        public abstract InvalidityHandler getInvalidityHandler();
        public abstract void setInvalidityHandler(InvalidityHandler handler);
        public abstract void setCollectStatistics(bool collect);
        public abstract bool isCollectStatistics();
        public abstract void reportValidationStatistics(Destination destination);
        public abstract void setUseXsiSchemaLocation(bool recognize);
        public abstract bool isUseXsiSchemaLocation();
        public abstract void setDestination(Destination destination);
        public abstract Destination getDestination();
        public abstract void setDocumentElementName(QName name);
        public abstract QName getDocumentElementName();
        public abstract void setDocumentElementTypeName(QName name);
        public abstract QName getDocumentElementTypeName();
        protected internal abstract SchemaType getDocumentElementType();
        public abstract void setExpandAttributeDefaults(bool expand);
        public abstract bool isExpandAttributeDefaults();
        public abstract void setParameter(QName name, XdmValue value);
        public abstract XdmValue getParameter(QName name);
        public abstract ValidationParams getValidationParameters();
        public abstract void validate(Source source);
        public abstract void validateMultiple(IEnumerable<Source> sources);
        public abstract Receiver getReceiver(PipelineConfiguration pipe, SerializationProperties @params);
        public abstract void close();
    }
}
