using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using System;
using System.Collections.Generic;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// This class represents the schema-element(Q) kind-test, used in XPath 2.0
    /// to match elements that are in the substitution group of a particular element
    /// </summary>    
    public class SchemaElementTest : NodeTest, SchemaNodeTest
    {

        private readonly ElementDecl head;   // the head of the substitution group
        private readonly IntHashMap<ElementDecl> groupByFingerprint;
        private readonly Dictionary<NodeName, ElementDecl> groupByName;
        private readonly SchemaType requiredType;      // actual type required if a node is to match

        /**
         * Create an SchemaElementTest
         *
         * @param element the element declaration that identifies the element node required by this test
         */
        public SchemaElementTest(ElementDecl element)
        {
            head = element;
            ICollection<ElementDecl> members = element.getSubstitutionGroupMembers();
            groupByFingerprint = new IntHashMap<ElementDecl>(members.Count);
            groupByName = new Dictionary<NodeName, ElementDecl>(members.Count);
            foreach (ElementDecl decl in members)
            {
                // Abstract members cannot appear in an instance, so leaving them out makes
                // matching them impossible.
                if (!decl.isAbstract())
                {
                    groupByFingerprint.put(decl.getFingerprint(), decl);
                    // The key has an empty prefix so that lookups by name ignore whatever prefix
                    // the instance uses.
                    FingerprintedQName fp = new FingerprintedQName("", decl.getTargetNamespace(), decl.getName());
                    MapUtils.Put<NodeName, ElementDecl>(groupByName, fp, decl);
                }
            }
            requiredType = element.getType();
        }

        /**
         * Get the corresponding element declaration
         *
         * @return the corresponding element declaration
         */
        public ElementDecl getElementDeclaration()
        {
            return head;
        }

        public StructuredQName getNodeName()
        {
            return head.getComponentName();
        }

        /**
         * Get the UType: that is, the set of node kinds matched by this node test
         *
         * @return the UType.
         */
        public override UType getUType()
        {
            return UType.ELEMENT;
        }

        /**
         * Determines whether a node matches the NodeTest
         *
         * @param nodeKind   The node kind to be checked
         * @param name       the name of the node to be checked
         * @param annotation the actual type annotation of the node
         * @return true if the node matches the NodeTest, otherwise false
         */
        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            if (nodeKind != Type.ELEMENT)
            {
                return false;
            }
            TypeHierarchy th;
            try
            {
                th = head.getConfiguration().getTypeHierarchy();
                if (name.hasFingerprint())
                {
                    // The mask keeps the low 20 bits, leaving the name-pool fingerprint without
                    // any higher flag bits.
                    ElementDecl block = groupByFingerprint.get(name.getFingerprint() & 0xfffff);
                    return block != null && matchesAnnotation(block.getType(), annotation, th);
                }
                else
                {
                    ElementDecl block = MapUtils.Get<NodeName, ElementDecl>(groupByName, name);
                    return block != null && matchesAnnotation(block.getType(), annotation, th);
                }
            }
            catch (MissingComponentException)
            {
                return false;
            }
        }

        /**
         * Get an IntPredicate that can be applied to an integer node nr to tell whether the
         * node matches this NodeTest
         *
         * @param tree the target tree
         * @return the corresponding IntPredicate
         */
        public override IntPredicateProxy getMatcher(NodeVectorTree tree)
        {
            // An untyped tree has no schema annotations and cannot satisfy schema-element unless
            // the head is declared with xs:anyType, so otherwise no node is tested.
            if (!tree.isTyped() && requiredType.getFingerprint() != StandardNames.XS_ANY_TYPE)
            {
                return IntSetPredicate.ALWAYS_FALSE;
            }

            byte[] nodeKindArray = tree.getNodeKindArray();
            int[] nameCodeArray = tree.getNameCodeArray();

            return IntPredicateLambda.of((int nodeNr) => {
                // The low four bits of the node-kind byte hold the kind; the high bits carry other
                // flags.
                if ((nodeKindArray[nodeNr] & 0xf) != Type.ELEMENT)
                {
                    return false;
                }
                ElementDecl block = groupByFingerprint.get(nameCodeArray[nodeNr] & 0xfffff);
                try
                {
                    // A nilled element matches only if its own member declaration is nillable, not
                    // the head's.
                    return block != null &&
                            (!((TinyTree)tree).isNilled(nodeNr) || block.isNillable()) &&
                            matchesAnnotation(block.getType(), ((TinyTree)tree).getSchemaType(nodeNr),
                                    block.getConfiguration().getTypeHierarchy());
                }
                catch (MissingComponentException)
                {
                    return false;
                }
            });
        }

        /**
         * Determines whether a node matches the NodeTest
         *
         * @param node the node to be matched
         * @return true if the node matches the NodeTest, otherwise false
         */
        public override bool test(NodeInfo node)
        {
            if (node.getNodeKind() != Type.ELEMENT)
            {
                return false;
            }
            ElementDecl block = MapUtils.Get<NodeName, ElementDecl>(groupByName, NameOfNode.makeName(node));
            try
            {
                return block != null &&
                        (!node.isNilled() || block.isNillable()) &&
                        matchesAnnotation(block.getType(), node.getSchemaType(), block.getConfiguration().getTypeHierarchy());
            }
            catch (MissingComponentException)
            {
                return false;
            }
        }

        /**
         * Ask whether the content type of an element is validly substitutable for the required
         * content type. Note that this method will be called when the nominated element name is present
         * by magic substitution, regardless of which name is given in the xsi:type attribute.
         *
         * @param required the type required by this element node test
         * @param actual   the type required by the element itself
         * @param th       the type hierarchy cache
         * @return true if the actual type is validly derived from the required type by restriction
         */
        public static bool matchesAnnotation(SchemaType required, SchemaType actual, TypeHierarchy th)
        {
            // xs:anyType accepts any annotation, so this skips the type hierarchy lookup.
            if (required.getFingerprint() == StandardNames.XS_ANY_TYPE)
            {
                return true;
            }
            if (AnyType.getInstance().Equals(required))
            {
                return true;
            }
            Affinity rel = th.schemaTypeRelationship(required, actual);
            // Matches only if actual is the required type or derives from it; any other
            // relationship fails.
            return rel == Affinity.SAME_TYPE || rel == Affinity.SUBSUMES;
        }

        /**
         * Get the default priority when this NodeTest is used as a Pattern
         *
         * @return the default priority
         */
        public override double getDefaultPriority()
        {
            return 0.25;
        }

        /**
         * Get the types of node to which this pattern applies. Used for optimisation.
         *
         * @return the bit-list of matching types.
         */
        public override int getPrimitiveType()
        {
            return Type.ELEMENT;
        }

        /**
         * Get the set of matching fingerprints
         *
         * @return the fingerprints of the non-abstract members of the substitution group
         */
        public override Optional<IntSet> getRequiredNodeNames()
        {
            // The set excludes the head if it is abstract, so optimisations keyed on names never
            // preselect it.
            return Optional<IntSet>.of(groupByFingerprint.keySet());
        }

        /**
         * Get the content type allowed by this NodeTest (that is, the type annotation)
         *
         */
        public override SchemaType getContentType()
        {
            return requiredType;
        }

        public override bool isNillable()
        {
            return head.isNillable();
        }

        /**
         * Test whether an element can be nilled, given the name of the particular member of
         * the substitution group, which might be this element or one of the others.
         *
         * @param fingerprint The name of the actual element
         * @return true if this element can be nilled
         */

        public bool isNillable(int fingerprint)
        {
            // Unknown fingerprints fall back to the head's nillability.
            ElementDecl decl = groupByFingerprint.get(fingerprint);
            if (decl != null)
            {
                return decl.isNillable();
            }
            else
            {
                return isNillable();
            }
        }

        /**
         * Get the fingerprint of the head of the substitution group
         *
         * @return the fingerprint of the head
         */

        public int getHeadFingerprint()
        {
            return head.getFingerprint();
        }

        /**
         * Get a string representation of the node test, in a form similar to the XPath NodeTest syntax
         *
         * @return a string representation of the test.
         */

        public override string ToString()
        {
            return "schema-element(" + head.getComponentName().getEQName() + ')';
        }

        public override int GetHashCode()
        {
            return head.getFingerprint();
        }

        public override bool Equals(Object other)
        {
            return other is SchemaElementTest && ((SchemaElementTest)other).head == head;
        }

        public override string getBasicAlphaCode()
        {
            return "NES";
        }

        /**
         * Explain why an item does not satisfy the test
         *
         * @param item        the item to be matched
         * @param th          the type hierarchy cache
         * @return a message explaining the mismatch, or empty if none can be given
         */
        public override Optional<string> explainMismatch(Item item, TypeHierarchy th)
        {
            Optional<string> basicCheck = base.explainMismatch(item, th);
            if (basicCheck.isPresent())
            {
                return basicCheck;
            }

            NodeInfo node = (NodeInfo)item;
            NodeName nodeName = NameOfNode.makeName(node);

            try
            {
                ElementDecl block = MapUtils.Get<NodeName, ElementDecl>(groupByName, nodeName);
                if (block == null)
                {
                    return Optional<string>.of("The supplied element is not in the substitution group of element " +
                            head.getDisplayName());
                }
                if (!matchesAnnotation(block.getType(), node.getSchemaType(), th))
                {
                    if (node.getSchemaType() == Untyped.getInstance())
                    {
                        return Optional<string>.of("The supplied element has not been schema-validated");
                    }
                    else
                    {
                        // The message shows the declared type of the member, not the annotation
                        // actually present on the node.
                        return Optional<string>.of("The type annotation of the supplied element (" +
                                block.getType().getDescription() +
                                ") does not match the type for the global element declaration in the schema");
                    }
                }
            }
            catch (MissingComponentException)
            {
                return Optional<string>.empty();
            }

            return Optional<string>.empty();
        }
    }
}
