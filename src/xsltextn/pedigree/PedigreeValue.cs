namespace Saxon.Eej.xsltextn.pedigree
{
    /// <summary>
    /// A map or array that knows where it sits in the tree of maps and arrays it was reached
    /// through: its pedigree names the container and the key or index, and the chain of
    /// containers leads back to the origin (the root of the tree).
    /// </summary>
    public interface PedigreeValue : Saxon.Hej.om.Item
    {
        /// <summary>The position of this value in its container; PEDIGREE_ROOT for the root.</summary>
        Pedigree getPedigree();

        /// <summary>The root map or array of the tree, found by following the containers up.</summary>
        PedigreeValue getOrigin();
    }
}
