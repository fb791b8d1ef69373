/*
 * A style element for a looping instruction with a test attribute and a body. compile pairs the
 * checked test expression with the compiled body in a While instruction.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.style;
using Saxon.Hej.om;
using Saxon.Hej.value;
using Saxon.Impl.Publican.Lib;

namespace Saxon.Eej.xsltextn.style
{
	public class SaxonWhile : StyleElement
	{

    private Expression test;

    public override bool isInstruction() { return true; }

    protected internal override bool mayContainSequenceConstructor() {
        return true;
    }

    protected internal override void prepareAttributes() {

        // The test attribute is parsed by the same helper that xsl:if uses.
        test = XSLIf.prepareTestAttribute(this);
        if (test == null) {
            reportAbsence("test");
        }
    }

    public override void validate(ComponentDeclaration decl) {
        getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:while", getPackageData().getLocalLicenseId());
        test = typeCheck("test", test);
    }

    public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        Expression action = compileSequenceConstructor(exec, decl, true);
        // An empty body becomes an empty-sequence literal, so While always receives a non-null
        // action.
        if (action == null) {
            action = Literal.makeEmptySequence();
        }
        return new Saxon.Eej.xsltextn.instruct.While(test, action);
    }


  }
}
