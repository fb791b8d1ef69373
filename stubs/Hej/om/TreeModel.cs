// Plain stand-in for the core engine's TreeModel: names a tree implementation and makes builders for it.
using Saxon.Hej.@event;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;

namespace Saxon.Hej.om
{
    /// <summary>A tree implementation: the tiny tree (compact, read-only) or the linked tree (updatable).</summary>
    public class TreeModel
    {
        public static readonly TreeModel TINY_TREE = new TreeModel("TinyTree", false);
        public static readonly TreeModel LINKED_TREE = new TreeModel("LinkedTree", true);

        private readonly string name;
        private readonly bool mutable;

        protected TreeModel(string name, bool mutable)
        {
            this.name = name;
            this.mutable = mutable;
        }

        /// <summary>True if trees of this model can be changed in place (by XQuery Update).</summary>
        public virtual bool isMutable()
        {
            return mutable;
        }

        /// <summary>A builder that constructs a tree of this model from receiver events.</summary>
        public virtual Builder makeBuilder(PipelineConfiguration pipe)
        {
            if (this == LINKED_TREE)
            {
                return new LinkedTreeBuilder(pipe);
            }
            return new TinyBuilder(pipe);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
