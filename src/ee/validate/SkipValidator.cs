using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A validator that checks nothing: it passes every event on, replacing the type annotations
    /// of elements by xs:untyped and those of attributes by xs:untypedAtomic. It serves for
    /// validation="skip" and strip, for content that cannot be validated after an error, and as
    /// a filter that removes type annotations.
    /// </summary>
    public class SkipValidator : ContentValidator
    {
        public SkipValidator(Receiver next) : base(next)
        {
        }

        public override SchemaType getSchemaType()
        {
            return Untyped.getInstance();
        }

        /// <summary>Children are skipped too, by this same validator.</summary>
        protected internal override ContentValidator getChildValidator()
        {
            return this;
        }

        public override AttributeMap validateAttributes(AttributeMap attributes, IList<NamespaceBinding> additionalNamespaces)
        {
            return stripAnnotations(attributes);
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            nextReceiver.startElement(elemName, Untyped.getInstance(), stripAnnotations(attributes), namespaces, location, properties);
        }

        private static AttributeMap stripAnnotations(AttributeMap attributes)
        {
            bool typed = false;
            foreach (AttributeInfo att in attributes)
            {
                if (att.getType() != BuiltInAtomicType.UNTYPED_ATOMIC)
                {
                    typed = true;
                    break;
                }
            }
            if (!typed)
            {
                return attributes;
            }
            IList<AttributeInfo> list = new List<AttributeInfo>(attributes.size());
            foreach (AttributeInfo att in attributes)
            {
                list.Add(new AttributeInfo(att.getNodeName(), BuiltInAtomicType.UNTYPED_ATOMIC, att.getValue(), att.getLocation(), att.getProperties()));
            }
            return SequenceTool.attributeMapFromList(list);
        }

        public override bool usesTypeAnnotations()
        {
            return false;
        }
    }
}
