// Plain stand-in for the core engine's AbsolutePath: the path from the root to a node, built by walking its ancestors.
using System.Collections.Generic;
using System.Text;
using Saxon.Hej.type;

namespace Saxon.Hej.om
{
    /// <summary>A path such as /Q{}a[1]/Q{}b[2]/@c identifying a node within its tree.</summary>
    public class AbsolutePath
    {
        /// <summary>One step of the path: node kind, name (null for unnamed kinds) and 1-based index among like siblings.</summary>
        public sealed class PathElement
        {
            public readonly int nodeKind;
            public readonly StructuredQName name;
            public readonly int index;

            public PathElement(int nodeKind, StructuredQName name, int index)
            {
                this.nodeKind = nodeKind;
                this.name = name;
                this.index = index;
            }
        }

        private readonly List<PathElement> path;

        public AbsolutePath(IList<PathElement> path)
        {
            this.path = new List<PathElement>(path);
        }

        /// <summary>The path to a node; null for a null node.</summary>
        public static AbsolutePath pathToNode(NodeInfo node)
        {
            if (node == null)
            {
                return null;
            }
            List<PathElement> steps = new List<PathElement>();
            while (node != null && node.getNodeKind() != Type.DOCUMENT)
            {
                int kind = node.getNodeKind();
                StructuredQName name = node.getLocalPart().Length == 0 ? null
                    : new StructuredQName(node.getPrefix(), node.getURI(), node.getLocalPart());
                int index = 1;
                if (kind != Type.ATTRIBUTE && kind != Type.NAMESPACE)
                {
                    NodeInfo sib;
                    var prec = node.iterateAxis(AxisInfo.PRECEDING_SIBLING);
                    while ((sib = prec.next()) != null)
                    {
                        if (sib.getNodeKind() == kind && sib.getLocalPart() == node.getLocalPart() && sib.getURI() == node.getURI())
                        {
                            index++;
                        }
                    }
                }
                steps.Insert(0, new PathElement(kind, name, index));
                node = node.getParent();
            }
            return new AbsolutePath(steps);
        }

        /// <summary>The path with names written as Q{uri}local.</summary>
        public string getPathUsingUris()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PathElement step in path)
            {
                sb.Append('/');
                switch (step.nodeKind)
                {
                    case Type.ATTRIBUTE:
                        sb.Append('@').Append(step.name.getEQName());
                        break;
                    case Type.NAMESPACE:
                        sb.Append("namespace::").Append(step.name == null ? "" : step.name.getLocalPart());
                        break;
                    case Type.TEXT:
                        sb.Append("text()[").Append(step.index).Append(']');
                        break;
                    case Type.COMMENT:
                        sb.Append("comment()[").Append(step.index).Append(']');
                        break;
                    case Type.PROCESSING_INSTRUCTION:
                        sb.Append("processing-instruction(").Append(step.name == null ? "" : step.name.getLocalPart())
                            .Append(")[").Append(step.index).Append(']');
                        break;
                    default:
                        sb.Append(step.name.getEQName()).Append('[').Append(step.index).Append(']');
                        break;
                }
            }
            return sb.Length == 0 ? "/" : sb.ToString();
        }

        public override string ToString()
        {
            return getPathUsingUris();
        }
    }
}
