/*
 * Filters a stream of document events down to the nodes a path map needs and passes only those to
 * the next receiver. On each start tag, the element is tested against the arcs leaving the
 * path-map nodes that are active at the parent's depth, and the resulting node set is pushed for
 * the element's children. A per-element flag tells endElement whether the matching end tag must be
 * forwarded. When a matched target is atomized or returnable, copyAllLevel records that depth, and
 * the whole subtree below it is forwarded without testing until that element ends. Text, comments
 * and processing instructions are forwarded when any active arc accepts their kind, and node
 * counts are logged at endDocument if timing is on.
 */
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using System;
using System.Collections.Generic;
using PathMapNodeSet = Saxon.Hej.expr.parser.PathMap.PathMapNodeSet;
using PathMapNode = Saxon.Hej.expr.parser.PathMap.PathMapNode;
using PathMapArc = Saxon.Hej.expr.parser.PathMap.PathMapArc;
using PathMapRoot = Saxon.Hej.expr.parser.PathMap.PathMapRoot;

namespace Saxon.Eej.ee.stream
{
    public class Projector : Saxon.Hej.@event.ProxyReceiver
    {
        /// <summary>
        /// Pushed for elements inside a copy-all subtree so that the pops in endElement stay
        /// balanced with the pushes; it holds no path-map nodes.
        /// </summary>
        private static readonly PathMapNodeSet DUMMY_PATHMAP_NODESET = new PathMapNodeSet();
        /// <summary>
        /// The top entry holds the path-map nodes active at the current depth. The constructor
        /// seeds it with the root, so it always has one more entry than there are open elements.
        /// </summary>
        private readonly Stack<PathMapNodeSet> pathPositionStack = new Stack<PathMapNodeSet>();
        /// <summary>
        /// One flag per open element, pushed in startElement and popped in endElement, recording
        /// whether its start tag was forwarded.
        /// </summary>
        private readonly IndexedStack<bool> isCopiedStack = new IndexedStack<bool>();
        private int level = 0;
        /// <summary>
        /// Depth of the element whose matched target needs its whole subtree; int.MaxValue means no
        /// such subtree is open. Example: a match at depth 3 sets it to 3, so elements at depth 4
        /// or deeper, and text at depth 3 or deeper, are copied without testing.
        /// </summary>
        private int copyAllLevel = int.MaxValue;
        private int inputNodes = 0;
        private int outputNodes = 0;
        private bool displayStatistics = false;
        private readonly NamespaceBinding[] nsStack = new NamespaceBinding[20];
        /// <summary>
        /// nsCountStack[i] counts the nsStack entries declared on the open element at index i;
        /// endElement drops that many from nsStackTop.
        /// </summary>
        private readonly int[] nsCountStack = new int[20];
        private int nsStackTop = 0;

        public Projector(PathMapRoot pathMapRoot, Saxon.Hej.@event.Receiver next)
            : base(next)
        {
            pathPositionStack.Push(new PathMapNodeSet(pathMapRoot));
        }

        public override void setPipelineConfiguration(Saxon.Hej.@event.PipelineConfiguration pipe)
        {
            base.setPipelineConfiguration(pipe);
            displayStatistics = pipe.getConfiguration().isTiming();
        }

        public override void startElement(NodeName elemName, Saxon.Hej.type.SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties)
        {
            level++;
            inputNodes++;
            bool isCopied = false;
            // The test is strictly greater, because the element that set copyAllLevel went through
            // normal matching.
            if (level > copyAllLevel)
            {
                base.startElement(elemName, type, attributes, namespaces, location, properties);
                isCopied = true;
                // Keeps the path stack depth in step with level even though no matching happens
                // here.
                pathPositionStack.Push(DUMMY_PATHMAP_NODESET);
            }
            else
            {
                PathMapNodeSet active = pathPositionStack.Peek();
                PathMapNodeSet newNodeSet = new PathMapNodeSet();
                bool matches = false;
                foreach (PathMapNode pmn in active)
                {
                    foreach (PathMapArc arc in pmn.getArcs())
                    {
                        if (arc.getNodeTest().matches(Saxon.Hej.type.Type.ELEMENT, elemName, type))
                        {
                            matches = true;
                            PathMapNode target = arc.getTarget();
                            newNodeSet.Add(target);
                            // A target that is atomized or returnable needs its full content, so
                            // every descendant is copied from here on.
                            if (target.isAtomized() || target.isReturnable())
                            {
                                copyAllLevel = level;
                            }
                        }
                        // For arcs with axis code 4, the source node stays active for this
                        // element's children whether or not the element matched, so the same arc
                        // is tried again deeper down.
                        if (arc.getAxis() == 4)
                        {
                            newNodeSet.Add(pmn);
                        }
                    }
                }
                // The set is pushed even when it is empty, so an unmatched branch leaves no arcs
                // for its descendants to match.
                pathPositionStack.Push(newNodeSet);
                // An unmatched element is not forwarded but still occupies a level, so any matched
                // children appear under the nearest forwarded ancestor.
                if (matches)
                {
                    base.startElement(elemName, type, attributes, namespaces, location, properties);
                    isCopied = true;
                }
            }

            if (isCopied)
            {
                outputNodes++;
                // find in-scope namespaces that were declared on ancestors that were not copied.
                // A stack of namespaces is kept, with a count of the entries declared on each element.
                int nsDiff = 0;
                for (int i = level - 2; i >= 0; i--)
                {
                    if (isCopiedStack.get(i))
                    {
                        break;
                    }
                    nsDiff += nsCountStack[i];
                }

                for (int i = nsStackTop - nsDiff; i < nsStackTop; i++)
                {
                    bool duplicated = false;
                    for (int j = i + 1; j < nsStackTop; j++)
                    {
                        if (nsStack[j].getPrefix().Equals(nsStack[i].getPrefix()))
                        {
                            duplicated = true;
                            break;
                        }
                    }

                    if (!duplicated)
                    {
                        throw new UnsupportedOperationException("to be re-implemented");
                    }
                }
            }

            // The flag is pushed only after the ancestor scan, so indexes up to level-2 refer to
            // ancestors alone.
            isCopiedStack.push(isCopied);
        }

        public override void characters(UnicodeString chars, Location locationId, int properties)
        {
            inputNodes++;
            // The test is greater-or-equal, so text directly inside the copy-all element is copied
            // too.
            if (level >= copyAllLevel)
            {
                base.characters(chars, locationId, properties);
                outputNodes++;
                return;
            }
            PathMapNodeSet active = pathPositionStack.Peek();
            // The text is forwarded at most once: the return after the first accepting arc stops
            // duplicate output.
            foreach (PathMapNode pmn in active)
            {
                foreach (PathMapArc arc in pmn.getArcs())
                {
                    if (arc.getNodeTest().matches(Saxon.Hej.type.Type.TEXT, null, null))
                    {
                        base.characters(chars, locationId, properties);
                        outputNodes++;
                        return;
                    }
                }
            }
        }

        public override void comment(UnicodeString chars, Location locationId, int properties)
        {
            inputNodes++;
            if (level >= copyAllLevel)
            {
                base.comment(chars, locationId, properties);
                outputNodes++;
                return;
            }
            PathMapNodeSet active = pathPositionStack.Peek();
            foreach (PathMapNode pmn in active)
            {
                foreach (PathMapArc arc in pmn.getArcs())
                {
                    if (arc.getNodeTest().matches(Saxon.Hej.type.Type.COMMENT, null, null))
                    {
                        base.comment(chars, locationId, properties);
                        outputNodes++;
                        return;
                    }
                }
            }
        }

        public override void processingInstruction(String target, UnicodeString data, Location locationId, int properties)
        {
            inputNodes++;
            if (level >= copyAllLevel)
            {
                base.processingInstruction(target, data, locationId, properties);
                outputNodes++;
                return;
            }
            PathMapNodeSet active = pathPositionStack.Peek();
            foreach (PathMapNode pmn in active)
            {
                foreach (PathMapArc arc in pmn.getArcs())
                {
                    // The PI target is wrapped as a no-namespace name so that a name test can
                    // compare it with the target.
                    if (arc.getNodeTest().matches(Saxon.Hej.type.Type.PROCESSING_INSTRUCTION, new NoNamespaceName(target), null))
                    {
                        base.processingInstruction(target, data, locationId, properties);
                        outputNodes++;
                        return;
                    }
                }
            }
        }

        public override void endElement()
        {
            // This pop pairs with the push in startElement, and pathPositionStack is popped with
            // it, so both stacks shrink together.
            if (isCopiedStack.pop())
            {
                base.endElement();
            }
            pathPositionStack.Pop();
            level--;
            // Leaving the element that set copyAllLevel resets it, which restores normal matching.
            // Example: with copyAllLevel 3, closing the depth-3 element makes level 2, so the
            // value is reset.
            if (level < copyAllLevel)
            {
                copyAllLevel = int.MaxValue;
            }
            // After the decrement, level equals the closed element's index in nsCountStack.
            nsStackTop -= nsCountStack[level];
            nsCountStack[level] = 0;
        }

        public override void endDocument()
        {
            if (displayStatistics)
            {
                // Statistics are written before endDocument is forwarded, while this receiver's
                // system ID and counts are still available.
                outputStatistics(getConfiguration().getLogger());
            }
            base.endDocument();
        }

        public void outputStatistics(Saxon.Hej.lib.Logger @out)
        {
            @out.info("Document projection for " + getSystemId());
            // The reduction uses integer arithmetic: 200 input nodes and 50 output nodes give
            // 100*50/200 = 25, so the reduction is 75%.
            @out.info("-- Input nodes " + inputNodes + "; output nodes " + outputNodes + "; reduction = " + (100 - (100 * outputNodes / inputNodes)) + "%");
        }
    }
}
