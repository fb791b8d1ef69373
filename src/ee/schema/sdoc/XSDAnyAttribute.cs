/*
 * Builds an AttributeWildcard from the attributes of an xs:anyAttribute element, following the
 * same steps as the element wildcard but with no occurrence limits. prepareAttributes fills in the
 * namespace constraints and the processContents mode; validate reports notNamespace when the
 * compiler is not set to XSD 1.1.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.attr;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.sdoc 
{
	/// <summary>
	/// An XSD anyAttribute wildcard in the schema
	/// </summary>
	public class XSDAnyAttribute : AnnotationParent
	{
        private AttributeWildcard wildcard;

		public XSDAnyAttribute()
		{
		}

		protected internal override void prepareAttributes()
		{
			wildcard = new AttributeWildcard(getSchema().getConfiguration());
			wildcard.setLocator(this);
			AttributeMap atts = attributes();
			// There is no minOccurs or maxOccurs here, since an attribute wildcard has no
			// occurrence attributes.
			string[] allowed = { "id", "namespace", "notNamespace", "notQName", "processContents" };
			allowAttributes(atts, allowed);
			checkMutuallyExclusiveAttributes("namespace", "notNamespace");

			string pname = atts.getValue("", "namespace");
			if (pname != null)
			{
				processAllowedNamespaces(pname, wildcard.getWildcard());
			}

			pname = atts.getValue("", "notNamespace");
			if (pname != null)
			{
				processDisallowedNamespaces(pname, wildcard.getWildcard());
			}

			pname = atts.getValue("", "notQName");
			if (pname != null)
			{
				processDisallowedQNames(pname, wildcard.getWildcard());
			}

			pname = atts.getValue("", "processContents");
			if (pname != null)
			{
				// Reuses the element-wildcard check, so the same three values are accepted, and
				// anything else is reported without changing the mode.
				if (XSDAny.isProcessName(pname))
				{
					wildcard.getWildcard().setProcessContents(pname);
				}
				else
				{
					invalidAttributeValue("processContents", pname, null);
				}
			}

			processId();
		}

		/// <summary>
		/// One-off validation of the element, run once after the element is built.
		/// </summary>
		/// <exception cref="XPathException"></exception>
		/// <param name="compiler"> the Compiler object </param>
		public override void validate(SchemaCompiler compiler)
		{
			base.validate(compiler);
			if (getAttributeValue("", "notNamespace")!=null &&
					compiler.getLanguageVersion()!=SchemaCompiler.LANGUAGE_XSD_VERSION_11)
			{
				error("The notNamespace attribute requires XSD 1.1 to be enabled");
			}
		}

		public AttributeWildcard getWildcard()
		{
			return wildcard;
		}
	}
}
