/*
 * Maps the local name of an extension element to the class that compiles it, testing each known
 * name in turn; any other name returns null. Some names map to general style classes and the rest
 * to the classes in this namespace.
 */
using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Eej.xsltextn.instruct;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>A class for creating instances of Saxon extension elements.<br />
	/// ExtensionElementFactory for Saxon 9.5 elements (including the deprecated saxon:array)
	/// </summary>
	public class SaxonElementFactory : ExtensionElementFactory
	{
		/// <summary>
		/// Virtual, so a subclass can handle further names and fall back to this method for these.
		/// </summary>
		public virtual System.Type getExtensionClass(string localname)
		{
			if (localname.Equals("array"))
			{
				return typeof(Saxon.Hej.style.XSLArray);
			}
			if (localname.Equals("array-member"))
			{
				return typeof(Saxon.Hej.style.XSLArrayMember);
			}
			if (localname.Equals("assign"))
			{
				return typeof(SaxonAssign);
			}
			if (localname.Equals("deep-update"))
			{
				return typeof(SaxonDeepUpdate);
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
			if (localname.Equals("item-type"))
			{
				return typeof(Saxon.Hej.style.XSLItemType);
			}
			if (localname.Equals("tabulate-maps"))
			{
				return typeof(SaxonTabulateMaps);
			}
			if (localname.Equals("while"))
			{
				return typeof(SaxonWhile);
			}
			return null;
		}
	}
	
}
