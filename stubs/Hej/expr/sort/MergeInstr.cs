// Plain stand-in for the core engine's MergeInstr class: only the members that src/ uses.
using System;
using System.Collections.Generic;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.type;
using Saxon.Hej.expr.accum;

namespace Saxon.Hej.expr.sort
{
    /// <summary>Stand-in for xsl:merge: its merge sources and the merge action.</summary>
    public class MergeInstr : Instruction
    {
        /// <summary>Stand-in for one xsl:merge-source: what to read, how, and which items to merge.</summary>
        public class MergeSource
        {
            private Expression forEachItem;
            private Expression forEachSource;
            private Expression rowSelect;
            public int validation;
            public SchemaType schemaType;
            public ISet<Accumulator> accumulators;
            public string baseURI;
            public Location location;
            public bool streamable;
            public object invertedAction;

            public Expression getForEachItem()
            {
                return forEachItem;
            }

            public Expression getForEachSource()
            {
                return forEachSource;
            }

            public Expression getRowSelect()
            {
                return rowSelect;
            }

            public void setRowSelect(Expression rowSelect)
            {
                this.rowSelect = rowSelect;
            }
        }

        /// <summary>Stand-in for the function that adds the merge keys to each item of a merge source.</summary>
        public class MergeKeyMappingFunction
        {
            private readonly XPathContext baseContext;
            private readonly MergeSource ms;

            public MergeKeyMappingFunction(XPathContext baseContext, MergeSource ms)
            {
                this.baseContext = baseContext;
                this.ms = ms;
            }

            public SequenceIterator map(XPathContext context)
            {
                throw new NotSupportedException("MergeInstr.MergeKeyMappingFunction: needs the full engine, which this stand-in does not contain");
            }
        }

        private readonly MergeSource[] mergeSources;

        public MergeSource[] getMergeSources()
        {
            return mergeSources;
        }

        public override string getExpressionName()
        {
            return "merge";
        }
    }
}
