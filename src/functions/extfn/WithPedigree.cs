/*
 * Wraps a map or array item in a pedigree map or array item and returns that wrapper; any other
 * item, or an empty argument, is returned unchanged.
 */
using Saxon.Eej.xsltextn.pedigree;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.functions;

namespace Saxon.Eej.functions.extfn
{
	public class WithPedigree : SystemFunction
	{

		public override Item call(XPathContext context, Sequence[] arguments)
		{
			Item item = arguments[0].head();
			Item newItem = makeRootWithPedigree(item);
			if (newItem != null)
			{
				return newItem;
			}
			else {
				return item;
			}
		}

		public static Function makeRootWithPedigree(Item root)
		{
			// Stays null for anything but a map or array, so call falls back to returning the
			// original item.
			Function newItem = null;
			if (root is MapItem)
			{
				newItem = new PedigreeMapItem((MapItem)root);
			}
			else if (root is ArrayItem)
			{
				newItem = new PedigreeArrayItem((ArrayItem)root);
			}
			return newItem;
		}
	}

}
