// Plain stand-in for the core engine's MutableDocumentInfo interface: a tree whose indexes must be rebuilt after an update.
namespace Saxon.Hej.om
{
    public interface MutableDocumentInfo
    {
        /// <summary>Discards ID and key indexes after the tree has been changed.</summary>
        void resetIndexes();
    }
}
