// Plain stand-in for the core engine's PathMap class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.pattern;

namespace Saxon.Hej.expr.parser
{
    /// <summary>Stand-in for a map of the paths an expression navigates from its roots (used for
    /// document projection). The nodes, arcs and node sets keep what they are given; building the
    /// map from an expression is left to the full engine.</summary>
    public class PathMap
    {
        /// <summary>A node of the map: the nodes reached by a path, with the arcs leading on from them.</summary>
        public class PathMapNode
        {
            private readonly List<PathMapArc> arcs = new List<PathMapArc>();
            private bool returnable;
            private bool atomized;

            public PathMapArc[] getArcs()
            {
                return arcs.ToArray();
            }

            public bool isReturnable()
            {
                return returnable;
            }

            public bool isAtomized()
            {
                return atomized;
            }
        }

        /// <summary>A root of the map: the node where a path starts.</summary>
        public class PathMapRoot : PathMapNode
        {
            private readonly Expression rootExpression;
            private bool unknownDependencies;

            public Expression getRootExpression()
            {
                return rootExpression;
            }

            public bool hasUnknownDependencies()
            {
                return unknownDependencies;
            }
        }

        /// <summary>An arc of the map: a step along an axis (an AxisInfo code) with a node test.</summary>
        public class PathMapArc
        {
            private readonly int axis;
            private readonly NodeTest test;
            private readonly PathMapNode target;

            public int getAxis()
            {
                return axis;
            }

            public NodeTest getNodeTest()
            {
                return test;
            }

            public PathMapNode getTarget()
            {
                return target;
            }
        }

        /// <summary>A set of nodes of the map.</summary>
        public class PathMapNodeSet : HashSet<PathMapNode>
        {
            public PathMapNodeSet()
            {
            }

            public PathMapNodeSet(PathMapNode singleton)
            {
                Add(singleton);
            }
        }

        private readonly List<PathMapRoot> roots = new List<PathMapRoot>();

        /// <summary>Builds the path map of an expression: needs the full engine.</summary>
        public PathMap(Expression exp)
        {
            throw new NotSupportedException("PathMap: building the path map of an expression needs the full engine, which this stand-in does not contain");
        }

        /// <summary>The root for the context document, or null if the expression does not navigate from it.</summary>
        public PathMapRoot getContextDocumentRoot()
        {
            foreach (PathMapRoot r in roots)
            {
                if (r.getRootExpression() is RootExpression || r.getRootExpression() is ContextItemExpression)
                {
                    return r;
                }
            }
            return null;
        }
    }
}
