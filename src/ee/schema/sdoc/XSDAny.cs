/*
 * Builds an ElementWildcard from the attributes of an xs:any element. prepareAttributes fills in
 * the wildcard's namespace constraints, occurrence limits and processContents mode, reporting bad
 * values as it goes. validate, which has the compiler, rejects the notNamespace and notQName
 * attributes unless the language version is XSD 1.1. isProcessName is shared with the attribute
 * wildcard class.
 */
using Saxon.Hej.om;
using Saxon.Hej.tree.attr;
using Saxon.Hej.type;


namespace Saxon.Eej.ee.schema.sdoc
{
	/// <summary>
	/// An XSD any wildcard in the schema
	/// </summary>
	public class XSDAny : AnnotationParent 
	{
		private ElementWildcard wildcard;

		public XSDAny()
		{ }

		protected internal override void prepareAttributes()
		{
			wildcard = new ElementWildcard(getSchema().getConfiguration());
			wildcard.setLocator(this);

			AttributeMap atts = attributes();
			string pname;

			// Inside open content the occurrence attributes are not allowed, so the permitted list
			// depends on the parent element.
			if (getParent() is XSDDefaultOpenContent || getParent() is XSDOpenContent)
			{
				string[] allowed = { "id", "namespace", "notNamespace", "notQName", "processContents" };
				allowAttributes(atts, allowed);
			}
			else
			{
				string[] allowed = { "id", "maxOccurs", "minOccurs", "namespace", "notNamespace", "notQName", "processContents" };
				allowAttributes(atts, allowed);
			}
			// namespace and notNamespace cannot appear together; each one present is applied to
			// the same underlying wildcard.
			checkMutuallyExclusiveAttributes("namespace", "notNamespace");

			pname = atts.getValue("", "namespace");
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

			pname = atts.getValue("", "maxOccurs");
			if (pname != null)
			{
				int max = processMaxOccurs(pname);
				wildcard.setMaxOccurs(max);
			}

			pname = atts.getValue("", "minOccurs");
			if (pname != null)
			{
				int min = processMinOccurs(pname);
				wildcard.setMinOccurs(min);
			}

			// A maxOccurs of -1 skips the comparison; otherwise minOccurs="3" with maxOccurs="2"
			// is reported. For an absent attribute, the compared value is the one the wildcard
			// already holds.
			int aMax = wildcard.getMaxOccurs();
			if (aMax != -1 && wildcard.getMinOccurs() > aMax)
			{
				error("maxOccurs must not be less than minOccurs");
			}

			pname = atts.getValue("", "processContents");
			if (pname != null)
			{
				// The mode must be exactly lax, skip or strict; an invalid value is reported and
				// the wildcard keeps its existing mode.
				if (isProcessName(pname))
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
			if (getAttributeValue("", "notQName")!=null &&
				compiler.getLanguageVersion()!=SchemaCompiler.LANGUAGE_XSD_VERSION_11)
			{
				error("The notQName attribute requires XSD 1.1 to be enabled");
			}
		}

        public ElementWildcard getElementWildcard() 
		{
			return wildcard;
		}

		/// <summary>
		/// Case-sensitive match against the three allowed processContents values; XSDAnyAttribute
		/// calls it too.
		/// </summary>
		protected internal static bool isProcessName(string name) 
		{
			return "lax".Equals(name) || "skip".Equals(name) || "strict".Equals(name);
		}
	}
}
