// Plain stand-in for the core engine's StyleNodeFactory (maker of stylesheet tree nodes): only the members that src/ uses.
using System;
using Saxon.Hej.@event;
using Saxon.Hej.expr.accum;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;

namespace Saxon.Hej.style
{
    /// <summary>
    /// Makes the nodes of a stylesheet tree: each XSLT element becomes an instance of its element class.
    /// Which class stands for which XSLT element belongs to the full engine.
    /// </summary>
    public class StyleNodeFactory : NodeFactory
    {
        protected Configuration config;
        protected Compilation compilation;

        public StyleNodeFactory(Configuration config, Compilation compilation)
        {
            this.config = config;
            this.compilation = compilation;
        }

        public virtual ElementImpl makeElementNode(NodeInfo parent, NodeName elemName, SchemaType elemType, bool isNilled,
                                                   AttributeMap attlist, NamespaceMap namespaces, PipelineConfiguration pipe,
                                                   Location locationId, int sequence)
        {
            throw new NotSupportedException("stylesheet element " + elemName.getDisplayName() + ": needs the full engine, which this stand-in does not contain");
        }

        public virtual TextImpl makeTextNode(NodeInfo parent, UnicodeString content)
        {
            return new TextImpl(content);
        }

        /// <summary>Make the registry of accumulators for the stylesheet.</summary>
        public virtual AccumulatorRegistry makeAccumulatorManager()
        {
            return new AccumulatorRegistry();
        }

        /// <summary>Make the principal module for a package element.</summary>
        public virtual PrincipalStylesheetModule newPrincipalModule(XSLPackage node)
        {
            return new PrincipalStylesheetModule(node);
        }
    }
}
