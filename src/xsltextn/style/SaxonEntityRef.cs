/*
 * Compiles the saxon:entity-ref extension instruction, which writes an entity reference into the
 * output. prepareAttributes reads the required name attribute, trimmed of whitespace; validate
 * requires the element to be empty and checks the licence; compile builds the reference text from
 * the name and emits it through a ValueOf instruction.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>An saxon:entity-ref element in the stylesheet.<br /></summary>
	public class SaxonEntityRef : StyleElement
	{
		/// <summary>
		/// Trimmed value of the name attribute; null when the attribute is absent, which
		/// prepareAttributes reports.
		/// </summary>
		internal string nameAttribute;

		public override bool isInstruction()
		{
			return true;
		}

		protected internal override void prepareAttributes() {

            foreach (AttributeInfo att in attributes()) {
                NodeName attName = att.getNodeName();
                string attValue = att.getValue();
                if (attName.getDisplayName().Equals("name")) {
                    // Surrounding whitespace is dropped, so " nbsp " becomes "nbsp".
                    nameAttribute = Whitespace.trim(attValue);
                } else {
                    checkUnknownAttribute(attName);
                }
            }
            if (nameAttribute == null) {
                reportAbsence("name");
            }
        }


        public override void validate(ComponentDeclaration decl) {
            // The element must have no content.
            checkEmpty();
            getConfiguration().checkLicensedFeature(Configuration.avoidIntegrityChecks ?
                Configuration.LicenseFeature.PROFESSIONAL_EDITION :
                Configuration.LicenseFeature.ENTERPRISE_XSLT,
                "saxon:entity-ref", getPackageData().getLocalLicenseId());
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // Gives "&name;", e.g. "&nbsp;", written out as text by ValueOf so the entity
            // reference appears in the output.
            Expression select = new StringLiteral("&" + nameAttribute + ";");
            // as a piece of fake text
            return new ValueOf(select, true, false);
        }
    }
}
