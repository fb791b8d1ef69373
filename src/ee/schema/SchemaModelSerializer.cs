using System;
using System.Collections.Generic;
using Saxon.Hej.type;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.tree.wrapper;
using Saxon.Hej.utils;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Feature = Saxon.Hej.lib.Feature<string>;

namespace Saxon.Eej.ee.schema {

    /// <summary>
    /// SchemaModelSerializer: serializes a schema component model as an XML document.
    /// </summary>
    public class SchemaModelSerializer
    {

        private Saxon.Eej.config.EnterpriseConfiguration config;
        private Receiver receiver;
        private ComplexContentOutputter cco;
        private LinkedList<SchemaComponent> pendingComponents = new LinkedList<SchemaComponent>();
        private IdentityHashMap<SchemaComponent, string> componentToIdMap = new IdentityHashMap<SchemaComponent, string>(200);
        private IdentityHashMap<SerializableSchemaComponent, string> serializedComponents = new IdentityHashMap<SerializableSchemaComponent, string>(200);
        private int nextComponent = 0;
        private NamespaceMap namespaceMap = NamespaceMap.emptyMap();
        private static readonly FingerprintedQName XML_BASE = new FingerprintedQName("xml", "http://www.w3.org/XML/1998/namespace", "base", 385);
        private bool inStartTag;

        /// <summary>
        /// Create a SchemaModelSerializer
        /// </summary>
        /// <param name="config">the Configuration</param>
        /// <param name="out">the Receiver that will construct the XML document representing the schema component model</param>
        public SchemaModelSerializer(Configuration config, Receiver @out)
        {
            // The licence check runs before any output state is built, so an unlicensed
            // configuration fails without touching the receiver.
            config.checkLicensedFeature(1, "schema processing", -1);
            this.config = (Saxon.Eej.config.EnterpriseConfiguration)config;
            NamespaceReducer nr = new NamespaceReducer(@out);
            // The checksum filter sits between the outputter and the namespace reducer, so it sees
            // every event that reaches the document, including the root element's end.
            this.receiver = new CheckSumFilter(nr);
            cco = new ComplexContentOutputter(receiver);
        }

        /// <summary>
        /// Serialize the schema.
        /// </summary>
        /// <exception cref="SchemaException"></exception>
        /// <exception cref="XPathException"></exception>
        public void serialize()
        {
            cco.open();
            cco.startDocument(ReceiverOption.NONE);
            // The root element stays open through all components, so every component element
            // becomes a child of it.
            startElement("schema");
            emitAttribute("generatedAt", DateTimeValue.getCurrentDateTime(null).getStringValue());
            emitAttribute("xsdVersion", config.getConfigurationProperty(Feature.XSD_VERSION));
            string dmk = config.getLicenseFeature("DMK");
            if (dmk != null)
            {
                emitAttribute("dmk", dmk);
            }

            PreparedSchema pss = config.getSuperSchema();
            // Simple type definitions are replaced by their working type first, because only that
            // form is serialized and getId rejects an unresolved SimpleTypeDefinition.
            foreach (SchemaType st in pss.getAllTypes())
            {
                SchemaType ust = st;
                if (ust is SimpleTypeDefinition)
                {
                    ust = ((SimpleTypeDefinition)st).getWorkingType();
                }
                if (ust is SerializableSchemaComponent)
                {
                    serializeComponent((SerializableSchemaComponent)ust);
                }
            }

            foreach (ElementDecl ed in pss.getElementDeclarations())
            {
                serializeComponent(ed);
            }

            foreach (AttributeDecl ad in pss.getAttributeDeclarations())
            {
                serializeComponent(ad);
            }

            foreach (ModelGroupDefinition md in pss.getAllModelGroups())
            {
                serializeComponent(md);
            }

            foreach (AttributeGroupDecl ag in pss.getAllAttributeGroups())
            {
                serializeComponent(ag);
            }

            foreach (Notation n in pss.getAllNotations())
            {
                serializeComponent(n);
            }

            // getId can add to pendingComponents while a component is being serialized, so the
            // queue is drained until empty rather than walked once. The head is removed only after
            // it is serialized, and serializeComponent skips anything already written, so a
            // component queued twice is emitted once.
            while (pendingComponents.Count != 0)
            {
                SerializableSchemaComponent comp = (SerializableSchemaComponent)pendingComponents.First.Value;
                serializeComponent(comp);
                pendingComponents.RemoveFirst();
            }

            endElement();

            // The checksum is read after the root element has closed, so it covers the whole
            // component tree. The processing instruction that carries it comes after the root and
            // so is not part of its own sum.
            if (receiver is CheckSumFilter)
            {
                int sum = ((CheckSumFilter)receiver).getChecksum();
                cco.processingInstruction("Σ", BMPString.of(Saxon.Impl.Helpers.Utils.intToHexString(sum)), Loc.NONE, 0);
            }
            cco.endDocument();
            cco.close();
        }

        /**
         * Emit the element start tag, and make this the current element
         * @param elementName the local name of the element (all elements are in the XSD 1.1 namespace)
         * @throws XPathException if the underlying state machine fails
         */

        public void startElement(string elementName)
        {
            // Opening a child while the parent's start tag is still open closes that start tag
            // first. No further attributes can be added to the parent after this point.
            if (inStartTag)
            {
                cco.@namespace("", "", ReceiverOption.NONE);
                cco.startContent();
            }
            inStartTag = true;
            NodeName nn = new FingerprintedQName("scm", NamespaceConstant.SCHEMA_COMPONENT_MODEL, elementName);
            cco.startElement(nn, Untyped.getInstance(), Loc.NONE, ReceiverOption.NONE);
        }

        /**
         * Emit an end tag for the current element
         * @throws XPathException if the underlying state machine fails
         */

        public void endElement()
        {
            if (inStartTag)
            {
                cco.startContent();
                inStartTag = false;
            }
            // Goes through cco, so that its nesting level falls back and the document end
            // reaches the destination.
            cco.endElement();
        }

        /**
         * Emit namespaces in scope
         *
         * @param resolver resolves the namespace prefix bindings
         * @throws XPathException if output fails
         */

        public void emitNamespaceContext(NamespaceResolver resolver)
        {
            IEnumerator<string> iter = resolver.iteratePrefixes();
            while (iter.MoveNext())
            {
                string prefix = iter.Current;
                string nsuri = resolver.getURIForPrefix(prefix, false);
                // Bindings accumulate in namespaceMap across all calls, and a later binding for
                // the same prefix replaces the earlier one.
                namespaceMap = namespaceMap.put(prefix, nsuri);
                cco.@namespace(prefix, nsuri, ReceiverOption.NONE);
            }
        }

        public void declareNamespace(string prefix, string uri)
        {
            namespaceMap = namespaceMap.put(prefix, uri);
            cco.@namespace(prefix, uri, ReceiverOption.NONE);
        }

        /**
         * Emit an attribute (while in a start tag pseudo-event)
         * @param attributeName the name of the attribute (this is currently assumed always to be in
         * no namespace)
         * @param value the value of the attribute
         * @throws XPathException if the underlying state machine fails
         */

        public void emitAttribute(string attributeName, string value)
        {
            // Attributes are only legal between startElement and the first child or end tag. After
            // that, inStartTag is false.
            if (!inStartTag)
            {
                throw new IllegalStateException("Attribute emitted when not in start tag");
            }
            NodeName name;
            // Only the literal name "xml:base" goes into the XML namespace. Any other name, with
            // or without a prefix, becomes a no-namespace attribute.
            if (attributeName.Equals("xml:base"))
            {
                name = XML_BASE;
            }
            else
            {
                name = new NoNamespaceName(attributeName);
            }
            cco.attribute(name, BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, ReceiverOption.NONE);
        }

        public void setIsSerialized(SerializableSchemaComponent component)
        {
            MapUtils.Put(serializedComponents, component, "");
        }

        /// <summary>
        /// forSelf is true when a component asks for its own id while it is being written. In that
        /// case it must not be queued, or it would be queued for writing a second time.
        /// </summary>
        public string getId(SchemaComponent component, bool forSelf)
        {
            if (component is SimpleTypeDefinition)
            {
                throw new IllegalStateException("Unresolved SimpleTypeDefinition found");
            }
            if (component is AttributeUse)
            {
                throw new IllegalStateException("AttributeUse has no ID");
            }
            if (component is SerializableSchemaComponent)
            {
                string id = MapUtils.Get(componentToIdMap, component);
                if (id != null)
                {
                    return id;
                }
                // Ids are assigned in order of first request: C0, C1, C2 and so on. The identity
                // map makes sure each object gets only one id, even if it is requested many times.
                id = "C" + (nextComponent++);
                MapUtils.Put(componentToIdMap, component, id);
                if (!forSelf)
                {
                    pendingComponents.AddLast(component);
                }
                return id;
            }
            throw new UnsupportedOperationException(component.GetType().Name);
        }


        private void serializeComponent(SerializableSchemaComponent component)
        {
            // An empty string is stored as the marker that a component is done, so a null lookup
            // means it has not been serialized yet.
            if (MapUtils.Get(serializedComponents, component) == null)
            {
                component.serialize(this);
                MapUtils.Put(serializedComponents, component, "");
            }
        }

        public void emitTypedValue(AtomicSequence value)
        {
            foreach (AtomicValue av in value)
            {
                startElement("item");
                AtomicType type = av.getPrimitiveType();
                // The type is written as "#" plus the primitive type name, not the actual type, so
                // any derived atomic type is recorded under its primitive.
                emitAttribute("type", "#" + type.getName());
                emitAttribute("value", av.getUnicodeStringValue().ToString());
                if (av is QualifiedNameValue)
                {
                    emitAttribute("namespace", ((QualifiedNameValue)av).getNamespaceURI());
                }
                endElement();
            }
        }

        /**
         * Get the link from an element or attribute declaration to its type definition, as an anchor
         * name within the current document.
         *
         * @param type the type
         * @return the link (as the id of an anchor element)
         */

        public string getTypeLink(SchemaType type)
        {
            // Only user-defined types get a generated id and are queued for output. Built-in types
            // are referenced by name with a "#" prefix.
            if (type is UserSimpleType || type is UserComplexType)
            {
                return getId(type, false);
            }
            else
            {
                return "#" + type.getName();
            }
        }
    }
}
