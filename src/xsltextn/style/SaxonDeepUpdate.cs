/*
 * Compiles the saxon:deep-update extension instruction from its three required attributes, root,
 * select and action, each parsed as an XPath expression. prepareAttributes parses them and reports
 * any missing one; validate checks the licence and type-checks each expression; compile passes
 * them in that order to a DeepUpdate instruction. The element may not contain a sequence
 * constructor.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Eej.xsltextn.instruct;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>The saxon:deep-update instruction</summary>
	public class SaxonDeepUpdate : StyleElement
	{
		private Expression root;

		private Expression select;

		private Expression action;

		public override bool isInstruction()
		{
			return true;
		}

		protected internal override bool mayContainSequenceConstructor()
		{
			return false;
		}

		protected internal override void prepareAttributes()
		{
            // Attributes are matched by display name; any other name goes to
            // checkUnknownAttribute.
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                string f = attName.getDisplayName();
                string avalue = att.getValue();
                switch (f)
                {
                    case "root":
                        root = makeExpression(avalue, att);
                        break;
                    case "select":
                        select = makeExpression(avalue, att);
                        break;
                    case "action":
                        action = makeExpression(avalue, att);
                        break;
                    default:
                        checkUnknownAttribute(attName);
                        break;
                }
            }

            // Absence is reported only after all attributes are read, so every missing one is
            // named.
            if (root == null)
            {
                reportAbsence("root");
            }
            if (select == null)
            {
                reportAbsence("select");
            }
            if (action == null)
            {
                reportAbsence("action");
            }

        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(Configuration.avoidIntegrityChecks ?
                Configuration.LicenseFeature.PROFESSIONAL_EDITION :
                Configuration.LicenseFeature.ENTERPRISE_XSLT,
                "saxon:deep-update", getPackageData().getLocalLicenseId());

            // Each expression is replaced by its type-checked form, which is what compile
            // receives.
            root = typeCheck("root", root);
            select = typeCheck("select", select);
            action = typeCheck("action", action);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            return new DeepUpdate(root, select, action);
        }
	}
	
}
