using System.Collections.Generic;
using HostLanguage = Saxon.Api.HostLanguage;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;

using Type = Saxon.Hej.type.Type;

namespace Saxon.Eej.ee.validate
{
    /// <summary>
    /// Validates a tree that has been changed in place (by the updates of an XQuery Update pending
    /// update list) and gives its nodes the type annotations that the validation yields, without
    /// building a new tree. The tree is sent, without its old type annotations, through the
    /// configuration's validation pipeline; the validated events come back in the same order as
    /// the elements of the tree, so each element and its attributes take the types carried by the
    /// matching event. Attributes that the validation adds (defaulted attributes) are added to the
    /// element. The tree is changed only when the whole validation has succeeded: an invalid tree
    /// raises the validation error and keeps its annotations as they were.
    /// </summary>
    public class InSituValidator
    {
        private readonly MutableNodeInfo tree;
        private readonly int validationMode;

        /// <summary>
        /// Creates a validator for one tree.
        /// </summary>
        /// <param name="tree">the root of the tree: a document node, or a parentless element</param>
        /// <param name="validationMode">the validation mode, Validation.STRICT or Validation.LAX</param>
        public InSituValidator(MutableNodeInfo tree, int validationMode)
        {
            this.tree = tree;
            this.validationMode = validationMode;
        }

        /// <summary>
        /// Validates the tree and, if it is valid, updates its type annotations. A tree whose root
        /// is neither a document nor an element (a text node, comment, ...) has nothing to validate.
        /// </summary>
        /// <exception cref="XPathException">if the tree is invalid</exception>
        public void validate()
        {
            int kind = tree.getNodeKind();
            if (kind != Type.DOCUMENT && kind != Type.ELEMENT)
            {
                return;
            }
            Configuration config = tree.getConfiguration();
            PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.setHostLanguage(HostLanguage.XQUERY);
            ParseOptions options = new ParseOptions(pipe.getParseOptions());
            options.setSchemaValidationMode(validationMode);
            pipe.setParseOptions(options);

            Annotator annotator = new Annotator(pipe, tree);
            Receiver validator;
            if (kind == Type.DOCUMENT)
            {
                validator = config.getDocumentValidator(annotator, tree.getBaseURI(), options, Loc.NONE);
            }
            else
            {
                options.setTopLevelElement(NameOfNode.makeName(tree).getStructuredQName());
                validator = config.getElementValidator(annotator, options, Loc.NONE);
            }
            validator.setPipelineConfiguration(pipe);
            validator.setSystemId(tree.getBaseURI());

            // Copied without type annotations, so the validation sees the content afresh.
            validator.open();
            tree.copy(validator, CopyOptions.ALL_NAMESPACES, Loc.NONE);
            validator.close();

            annotator.apply();
        }

        /// <summary>
        /// The end of the validation pipeline: it pairs each validated start tag with the next
        /// element of the tree in document order and records the annotations to be given; apply
        /// then makes the changes.
        /// </summary>
        private sealed class Annotator : Sink
        {
            private readonly AxisIterator elements;
            private readonly List<System.Action> changes = new List<System.Action>();

            public Annotator(PipelineConfiguration pipe, NodeInfo root) : base(pipe)
            {
                int axis = root.getNodeKind() == Type.ELEMENT ? AxisInfo.DESCENDANT_OR_SELF : AxisInfo.DESCENDANT;
                elements = root.iterateAxis(axis, NodeKindTest.ELEMENT);
            }

            public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
                                              NamespaceMap namespaces, Location location, int properties)
            {
                NodeInfo next = elements.next();
                if (next == null || !sameName(next, elemName))
                {
                    throw new XPathException("In-situ validation lost its place in the tree at element " +
                                             elemName.getDisplayName());
                }
                MutableNodeInfo element = (MutableNodeInfo)next;
                SchemaType elementType = type;
                changes.Add(() => element.setTypeAnnotation(elementType));
                foreach (AttributeInfo att in attributes)
                {
                    NodeName attName = att.getNodeName();
                    SimpleType attType = att.getType();
                    MutableNodeInfo attNode = findAttribute(element, attName);
                    if (attNode != null)
                    {
                        changes.Add(() => attNode.setTypeAnnotation(attType));
                    }
                    else
                    {
                        string value = att.getValue();
                        int attProperties = att.getProperties();
                        changes.Add(() => element.addAttribute(attName, attType, value, attProperties, false));
                    }
                }
            }

            private static MutableNodeInfo findAttribute(NodeInfo element, NodeName name)
            {
                AxisIterator atts = element.iterateAxis(AxisInfo.ATTRIBUTE);
                NodeInfo att;
                while ((att = atts.next()) != null)
                {
                    if (sameName(att, name))
                    {
                        return (MutableNodeInfo)att;
                    }
                }
                return null;
            }

            private static bool sameName(NodeInfo node, NodeName name)
            {
                return node.getLocalPart() == name.getLocalPart() && (node.getURI() ?? "") == (name.getURI() ?? "");
            }

            public override bool usesTypeAnnotations()
            {
                return true;
            }

            /// <summary>Gives the tree the recorded annotations and defaulted attributes.</summary>
            public void apply()
            {
                foreach (System.Action change in changes)
                {
                    change();
                }
            }
        }
    }
}
