using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.z;
using System;
using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// A test of the nodekind attribute, and optionally of its name and type annotation
    /// </summary>    
    public class SchemaAttributeTest : NodeTest, SchemaNodeTest
    {

        private readonly Configuration config;
        private readonly AttributeDecl declaration;   // schema component against which nodes are tested
        private readonly SimpleType requiredType;     // type that matching nodes must conform to

        /**
         * Create an AttributeTest as a restriction of the AnyNodeTest
         *
         * @param attributeDecl the schema attribute declaration against which attributes in the document
         *                          are to be matched.
         */
        public SchemaAttributeTest(AttributeDecl attributeDecl)
        {
            config = attributeDecl.getConfiguration();
            declaration = attributeDecl;
            requiredType = (SimpleType)attributeDecl.getType();
        }

        public StructuredQName getNodeName()
        {
            return declaration.getComponentName();
        }

        public override UType getUType()
        {
            return UType.ATTRIBUTE;
        }

        /**
         * Determines whether the test matches a given node
         *
         * @param nodeKind   the kind of node in question
         * @param name       the name of the node in question
         * @param annotation the actual type annotation of the node
         * @return true if the node matches the NodeTest, otherwise false
         */
        public override bool matches(int nodeKind, NodeName name, SchemaType annotation)
        {
            if (nodeKind != Type.ATTRIBUTE)
            {
                return false;
            }
            // Comparing fingerprints is cheapest; without one, the test falls back to namespace
            // URI and local name.
            if (name.hasFingerprint())
            {
                if (name.getFingerprint() != declaration.getFingerprint())
                    return false;
            }
            else if (!name.hasURI(declaration.getTargetNamespace()) || !name.getLocalPart().Equals(declaration.getName()))
            {
                return false;
            }
            return SchemaElementTest.matchesAnnotation(requiredType, annotation, config.getTypeHierarchy());
        }

        /**
         * Get a matcher for nodes in a tree. The returned predicate matches no nodes.
         *
         * @return a predicate that is always false
         */
        public override IntPredicateProxy getMatcher(NodeVectorTree tree)
        {
            return IntSetPredicate.ALWAYS_FALSE;
        }

        /**
         * Determines whether a node matches the AttributeTest
         *
         * @param node the node to be matched
         * @return true if the node matches the AttributeTest, otherwise false
         */
        public override bool test(NodeInfo node)
        {
            if (node.hasFingerprint())
            {
                return node.getNodeKind() == Type.ATTRIBUTE && node.getFingerprint() == declaration.getFingerprint() &&
                        SchemaElementTest.matchesAnnotation(requiredType, node.getSchemaType(), config.getTypeHierarchy());
            }
            else
            {
                return node.getNodeKind() == Type.ATTRIBUTE &&
                        node.getURI().Equals(declaration.getTargetNamespace()) &&
                        node.getLocalPart().Equals(declaration.getName()) &&
                        SchemaElementTest.matchesAnnotation(requiredType, node.getSchemaType(), config.getTypeHierarchy());
            }
        }

        /**
         * Get the default priority when this NodeTest is used as a Pattern
         *
         * @return the default priority
         */
        public override double getDefaultPriority()
        {
            // A priority of 0.25 makes schema-attribute patterns rank above name-only patterns when
            // used in template rules.
            return 0.25;
        }

        /**
         * Get the types of node to which this pattern applies. Used for optimisation.
         *
         * @return the primitive type identifier
         */
        public override int getPrimitiveType()
        {
            return Type.ATTRIBUTE;
        }

        /**
         * Get the set of matching node names
         *
         * @return a set holding the fingerprint of the declared attribute name
         */
        public override Optional<IntSet> getRequiredNodeNames()
        {
            return Optional<IntSet>.of(new IntSingletonSet(declaration.getFingerprint()));
        }

        /**
         * Get the content type allowed by this NodeTest (that is, the type annotation)
         *
         * @return the type annotation required by this node test
         */

        public override SchemaType getContentType()
        {
            return requiredType;
        }

        /**
         * Get a string representation of the node test, in a form similar to the XPath NodeTest syntax
         *
         * @return a string representation of the test.
         */

        public override string ToString()
        {
            return "schema-attribute(" + declaration.getComponentName().getEQName() + ')';
        }

        public override int GetHashCode()
        {
            // Equality is by declaration identity, so hashing on its fingerprint keeps the two
            // consistent.
            return declaration.getFingerprint();
        }

        public override bool Equals(Object other)
        {
            return other is SchemaAttributeTest &&
                    ((SchemaAttributeTest)other).declaration == declaration;
        }

        public override string getBasicAlphaCode()
        {
            return "NAS";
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
            // The prefix is left empty because StructuredQName equality ignores prefixes.
            StructuredQName nodeName = new StructuredQName("", node.getURI(), node.getLocalPart());
            if (!declaration.getComponentName().Equals(nodeName))
            {
                return Optional<string>.of("The supplied attribute has the wrong name");
            }
            if (!SchemaElementTest.matchesAnnotation(requiredType, node.getSchemaType(), config.getTypeHierarchy()))
            {
                // untypedAtomic means the attribute was never validated, which gets a clearer
                // message than a type mismatch.
                if (node.getSchemaType() == BuiltInAtomicType.UNTYPED_ATOMIC)
                {
                    return Optional<string>.of("The supplied attribute has not been schema-validated");
                }
                else
                {
                    return Optional<string>.of("The supplied attribute has a non-matching type annotation (" +
                            node.getSchemaType().getDisplayName() + ')');
                }
            }
            return Optional<string>.empty();
        }
    }
}
