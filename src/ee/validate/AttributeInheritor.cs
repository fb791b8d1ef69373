using System.Collections.Generic;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// The entry stage of a validation pipeline that keeps track of inheritable attributes (XSD
    /// 1.1). Validators notify it of each inheritable attribute they accept; such an attribute is
    /// in scope for the descendants of its element and goes out of scope at the element's end.
    /// For conditional type assignment it builds a skeleton copy of the element being started:
    /// same name and namespaces, the element's own attributes and the inherited ones of its
    /// ancestors that the element does not override, all untyped.
    /// </summary>
    public class AttributeInheritor : ProxyReceiver
    {
        private sealed class Inherited
        {
            internal NodeName name;
            internal string value;
            internal Location location;
            internal int properties;
            internal int depth;
        }

        private readonly List<Inherited> inherited = new List<Inherited>();
        private int depth = 0;
        private NodeName currentName;
        private AttributeMap currentAttributes;
        private NamespaceMap currentNamespaces;

        public AttributeInheritor(Receiver next) : base(next)
        {
        }

        public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                          NamespaceMap namespaces, Location location, int properties)
        {
            depth++;
            currentName = elemName;
            currentAttributes = attributes;
            currentNamespaces = namespaces;
            nextReceiver.startElement(elemName, type, attributes, namespaces, location, properties);
        }

        public override void endElement()
        {
            // Attributes of the element now ending are no longer in scope.
            inherited.RemoveAll(a => a.depth >= depth);
            depth--;
            currentName = null;
            nextReceiver.endElement();
        }

        /// <summary>
        /// Record an inheritable attribute of the element most recently started; it is inherited by
        /// that element's descendants.
        /// </summary>
        public void notifyInheritableAttribute(NodeName name, string value, Location location, int properties)
        {
            inherited.RemoveAll(a => a.depth == depth && a.name.Equals(name));
            inherited.Add(new Inherited {
                name = name, value = value, location = location == null ? Loc.NONE : location.saveLocation(),
                properties = properties, depth = depth
            });
        }

        /// <summary>
        /// Build a parentless element node standing for the element being started, carrying its own
        /// attributes and the attributes inherited from its ancestors, for evaluating the tests of
        /// type alternatives.
        /// </summary>
        public NodeInfo createSkeletonElementNode()
        {
            var atts = new List<AttributeInfo>();
            var seen = new HashSet<NodeName>();
            if (currentAttributes != null)
            {
                foreach (AttributeInfo att in currentAttributes)
                {
                    seen.Add(att.getNodeName());
                    atts.Add(new AttributeInfo(att.getNodeName(), BuiltInAtomicType.UNTYPED_ATOMIC, att.getValue(),
                        att.getLocation(), att.getProperties()));
                }
            }
            // The nearest ancestor's attribute wins over a more distant one of the same name.
            for (int i = inherited.Count - 1; i >= 0; i--)
            {
                Inherited a = inherited[i];
                if (a.depth < depth && seen.Add(a.name))
                {
                    atts.Add(new AttributeInfo(a.name, BuiltInAtomicType.UNTYPED_ATOMIC, a.value, a.location, a.properties));
                }
            }
            TinyBuilder builder = new TinyBuilder(getPipelineConfiguration());
            builder.open();
            builder.startElement(currentName, Untyped.getInstance(), SequenceTool.attributeMapFromList(atts),
                currentNamespaces ?? NamespaceMap.emptyMap(), Loc.NONE, 0);
            builder.endElement();
            builder.close();
            return builder.getCurrentRoot();
        }
    }
}
