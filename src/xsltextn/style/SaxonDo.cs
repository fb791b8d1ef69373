/*
 * Compiles the saxon:do extension instruction: its required action attribute is parsed as an
 * expression, type-checked in validate after the licence check, and wrapped in a DoInstr by
 * compile. The element may not contain a sequence constructor.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Eej.xsltextn.instruct;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>The saxon:do instruction</summary>
	public class SaxonDo : StyleElement
	{
		private Expression action;


		public override bool isInstruction() {
            return true;
        }

        protected internal override bool mayContainSequenceConstructor() {
            return false;
        }

        protected internal override void prepareAttributes() {


            // Stays null unless an action attribute is present.
            string actionS = null;

            foreach (AttributeInfo att in attributes()) {
                NodeName attName = att.getNodeName();
                string attValue = att.getValue();
                // A missing action attribute is reported after the attributes have been read.
                if (attName.getDisplayName().Equals("action")) {
                    actionS = attValue;
                    action = makeExpression(actionS, att);
                } else {
                    checkUnknownAttribute(attName);
                }
            }
            if (actionS == null) {
                reportAbsence("action");
            }
        }

        public override void validate(ComponentDeclaration decl) {
            getConfiguration().checkLicensedFeature(Configuration.avoidIntegrityChecks ?
                Configuration.LicenseFeature.PROFESSIONAL_EDITION :
                Configuration.LicenseFeature.ENTERPRISE_XSLT,
                "saxon:while", getPackageData().getLocalLicenseId());
            // The type-checked expression replaces the parsed one and is what compile wraps.
            action = typeCheck("action", action);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            return new DoInstr(action);
        }
	}
	
}
