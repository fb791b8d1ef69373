/*
 * Compiles the saxon:doctype extension instruction, whose value comes from its content, not from
 * attributes. Every attribute is handed to checkUnknownAttribute, validate only checks the
 * licence, and compile wraps the compiled content in a Doctype instruction.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>The saxon:doctype instruction</summary>
	public class SaxonDoctype : StyleElement
	{
        public override bool isInstruction() {
            return true;
        }


        protected internal override bool mayContainSequenceConstructor() {
            return true;
        }

        protected internal override void prepareAttributes() {

            foreach (AttributeInfo att in attributes() ) {
                NodeName attName = att.getNodeName();
                string f = attName.getDisplayName();
                checkUnknownAttribute(attName);
            }
        }

        public override void validate(ComponentDeclaration decl) {
            getConfiguration().checkLicensedFeature(Configuration.avoidIntegrityChecks ?
                Configuration.LicenseFeature.PROFESSIONAL_EDITION :
                Configuration.LicenseFeature.ENTERPRISE_XSLT,
                "saxon:doctype", getPackageData().getLocalLicenseId());
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)  {
            Expression cont = compileSequenceConstructor(exec, decl, true);
            // Empty content yields null here, so an empty-sequence literal gives Doctype an
            // expression in every case.
            if (cont == null) {
                cont = Literal.makeEmptySequence();
            }
            return new Doctype(cont);
        }

	}
	
}
