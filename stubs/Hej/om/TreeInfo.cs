// Plain stand-in for the core engine's TreeInfo interface: only the members that src/ calls.
using System.Collections.Generic;

namespace Saxon.Hej.om
{
    /// <summary>Information about a tree (document) as a whole.</summary>
    public interface TreeInfo
    {
        NodeInfo getRootNode();

        Configuration getConfiguration();

        long getDocumentNumber();

        /// <summary>The element with this ID value, or null.</summary>
        NodeInfo selectID(string id, bool getParent);

        /// <summary>The names of the unparsed entities declared in the document's DTD. This default is for
        /// trees that keep no record of them (so there are none to report); trees that do, override it.</summary>
        IEnumerator<string> getUnparsedEntityNames() => new List<string>().GetEnumerator();
    }
}
