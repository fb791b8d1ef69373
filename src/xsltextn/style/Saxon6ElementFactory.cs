using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Eej.xsltextn.instruct;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>A class for creating instances of Saxon extension elements.<br />
	/// ExtensionElementFactory for Saxon 6.4 elements (see deprecated saxon:output extension
	/// element in older releases)</summary>
	public class Saxon6ElementFactory : ExtensionElementFactory
	{
		/// <summary>
		/// Only "output" is mapped; every other name returns null, meaning no extension class.
		/// </summary>
		public System.Type getExtensionClass(string localname)
		{
			if (localname.Equals("output"))
			{
				return typeof(Saxon.Hej.style.XSLResultDocument);
			}
			return null;
		}
	}
	
}
