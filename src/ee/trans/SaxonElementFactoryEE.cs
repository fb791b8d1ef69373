using Saxon.Eej.ee.xtupdate;
using Saxon.Eej.xsltextn.style;
using Saxon.Hej.style;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Factory class to create an element of the Saxon extension element namespace
    /// </summary>
    /// <remarks>This is the Enterprise Edition version, which masks the implementation class of a number of Saxon
    /// extension instructions.</remarks>
    public class SaxonElementFactoryEE : SaxonElementFactory
    {
        /// <summary>
        /// Factory method to get a system-supplied extension element given the localname.
        /// Masks the extension element implementation classes from the public.
        /// </summary>
        public override System.Type getExtensionClass(string localname)
        {
            // Maps local names in the Saxon extension namespace to the classes that implement
            // them. Comparison is ordinal and case-sensitive. An unrecognised name gives null,
            // which tells the caller this factory has no such element.
            if (localname.Equals("array"))
            {
                return typeof(XSLArray);
            }
            if (localname.Equals("array-member"))
            {
                return typeof(XSLArrayMember);
            }
            if (localname.Equals("assign"))
            {
                return typeof(SaxonAssign);
            }
            if (localname.Equals("change"))
            {
                return typeof(SaxonChange);
            }
            if (localname.Equals("deep-update"))
            {
                return typeof(SaxonDeepUpdate);
            }
            if (localname.Equals("delete"))
            {
                return typeof(SaxonDelete);
            }
            if (localname.Equals("do"))
            {
                return typeof(SaxonDo);
            }
            if (localname.Equals("doctype"))
            {
                return typeof(SaxonDoctype);
            }
            if (localname.Equals("entity-ref"))
            {
                return typeof(SaxonEntityRef);
            }
            if (localname.Equals("import-query"))
            {
                return typeof(SaxonImportQuery);
            }
            if (localname.Equals("insert"))
            {
                return typeof(SaxonInsert);
            }
            if (localname.Equals("item-type"))
            {
                return typeof(XSLItemType);
            }
            if (localname.Equals("rename"))
            {
                return typeof(SaxonRename);
            }
            if (localname.Equals("replace"))
            {
                return typeof(SaxonReplace);
            }
            if (localname.Equals("tabulate-maps"))
            {
                return typeof(SaxonTabulateMaps);
            }
            if (localname.Equals("update"))
            {
                return typeof(SaxonUpdate);
            }
            if (localname.Equals("while"))
            {
                return typeof(SaxonWhile);
            }
            return null;
        }
    }
}
