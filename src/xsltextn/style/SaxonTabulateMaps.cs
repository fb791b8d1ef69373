/*
 * A style element for an instruction that takes required root and select attributes and has no
 * content. prepareAttributes parses the attributes into expressions. validate then checks the
 * licence, type-checks both expressions and marks the package as not exportable. compile builds a
 * TabulateMaps instruction from the two checked expressions.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Hej.om;
using Saxon.Impl.Publican.Lib;

namespace Saxon.Eej.xsltextn.style
{
	public class SaxonTabulateMaps : StyleElement
	{

    private Expression root;
    private Expression select;

    public override bool isInstruction() { return true; }

    protected internal override bool mayContainSequenceConstructor() {
        return false;
    }

    /// <summary>
    /// Each recognized attribute is compiled as an expression. Any other attribute goes to
    /// checkUnknownAttribute, and a missing one is reported while its field stays null.
    /// </summary>
    protected internal override void prepareAttributes() {

        foreach (AttributeInfo att in attributes()) {
            NodeName f = att.getNodeName();
            string local = f.getDisplayName();
            String value = att.getValue();
            switch (local) {
                case "root":
                    root = makeExpression(value, att);
                    break;
                case "select":
                    select = makeExpression(value, att);
                    break;
                default:
                    checkUnknownAttribute(f);
                    break;
            }
        }
        if (root == null) {
            reportAbsence("root");
        }
        if (select == null) {
            reportAbsence("select");
        }
    }

    public override void validate(ComponentDeclaration decl) {
        getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:tabulate", getPackageData().getLocalLicenseId());
        // typeCheck may return a different expression, so the fields are replaced with the checked
        // forms before compile uses them.
        root = typeCheck("root", root);
        select = typeCheck("select", select);
        // After this, the containing package cannot be exported.
        getContainingPackage().markNonExportable("Contains saxon:tabulate-maps instruction", "SXST0071");

    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        return new Eej.xsltextn.instruct.TabulateMaps(root, select);
    }


  }
}
