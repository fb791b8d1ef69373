// Plain stand-in for the core engine's SequenceCollector: only the members that src/ calls.
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Hej.@event
{
    /// <summary>Collects the items written to it in a list.</summary>
    public class SequenceCollector : SequenceWriter
    {
        private List<Item> list = new List<Item>();

        public SequenceCollector(PipelineConfiguration pipe) : base(pipe) { }

        public override void write(Item item) { list.Add(item); }

        public virtual IList<Item> getList() { return list; }

        /// <summary>The items collected, as a sequence.</summary>
        public virtual GroundedValue getSequence() { return Saxon.Hej.value.SequenceExtent.makeSequenceExtent(list); }

        /// <summary>The first item collected, or null if there is none.</summary>
        public virtual Item getFirstItem() { return list.Count == 0 ? null : list[0]; }
    }
}
