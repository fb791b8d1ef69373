using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Eej.ee.schema;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Validator for content of type xs:anyType: any attributes and any child elements are
    /// allowed. As the wildcards of xs:anyType are lax, attributes and child elements that have
    /// global declarations are validated against them; the rest are accepted as they are.
    /// </summary>
    public class AnyTypeValidator : LaxValidator
    {
        public AnyTypeValidator(Receiver next) : base(next)
        {
            setAnnotation(AnyType.getInstance());
        }

        /// <summary>Create a validator for an element declared with type xs:anyType.</summary>
        public AnyTypeValidator(ElementDecl decl, Receiver next) : base(next)
        {
            setElementDeclaration(decl);
            setAnnotation(AnyType.getInstance());
        }

        public override SchemaType getSchemaType()
        {
            return AnyType.getInstance();
        }

        public override AttributeMap validateAttributes(AttributeMap attributes, IList<NamespaceBinding> additionalNamespaces)
        {
            if (attributes.size() == 0)
            {
                return attributes;
            }
            IList<AttributeInfo> atts = new List<AttributeInfo>(attributes.size());
            foreach (AttributeInfo att in attributes)
            {
                atts.Add(processAttribute(att));
            }
            return SequenceTool.attributeMapFromList(atts);
        }
    }
}
