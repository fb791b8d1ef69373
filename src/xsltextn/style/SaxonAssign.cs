/*
 * Compiles the saxon:assign extension instruction, which gives a new value to a global variable
 * declared as assignable. prepareAttributes accepts only the select attribute. validate builds the
 * Assign instruction, checks the licence, warns when multithreading is allowed, then finds the
 * variable's declaration and reports a compile error unless it exists, is global and is
 * assignable. compile sets the instruction's value from select or from the element's content, so
 * validate must have run first.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Eej.xsltextn.instruct;
namespace Saxon.Eej.xsltextn.style
{
	/// <summary>An xsl:assign element in the stylesheet.<br /></summary>
	public class SaxonAssign : XSLGeneralVariable
	{
        /// <summary>
        /// Created in validate and returned by compile.
        /// </summary>
        private Assign instruction;

		public SaxonAssign()
		{
		}

		private static readonly SourceBinding.BindingProperty allowedAttributes = SourceBinding.BindingProperty.SELECT;

        protected internal override void prepareAttributes()
        {
            sourceBinding.prepareAttributes(allowedAttributes);

        }

        public override bool isInstruction()
        {
            return true;
        }

        public override void validate(ComponentDeclaration decl)
        {
            base.validate(decl);
            // The instruction starts with the empty sequence "()" as its value; compile sets the
            // real one.
            instruction = new Assign(makeExpression("()", null));
            getConfiguration().checkLicensedFeature(Configuration.avoidIntegrityChecks ?
                Configuration.LicenseFeature.PROFESSIONAL_EDITION :
                Configuration.LicenseFeature.ENTERPRISE_XSLT,
                "saxon:assign", getPackageData().getLocalLicenseId());

            if (getConfiguration().getBooleanProperty(Feature<bool>.ALLOW_MULTITHREADING))
            {
                compileWarning("saxon:assign should not be used in a configuration that allows multi-threading: see FeatureKeys.ALLOW_MULTITHREADING",
                    "SXWN9016");
            }

            StructuredQName variableName = getSourceBinding().getVariableQName();
            SourceBinding declaration;
            try
            {
                // An undeclared variable becomes the static error XPST0008, turned into a compile
                // error by the catch below.
                declaration = bindVariable(variableName);
                if (declaration == null)
                {
                    XPathException err = new XPathException("Variable " + variableName.getDisplayName() + " has not been declared");
                    err.setErrorCode("XPST0008");
                    err.setIsStaticError(true);
                    throw err;
                }
                declaration.registerReference(instruction);
            }
            catch (XPathException e)
            {
                compileError(e.Message);
                return;
            }

            if (!declaration.hasProperty(SourceBinding.BindingProperty.GLOBAL))
            {
                compileError("Variable " + variableName.getDisplayName() + " is not global");
                return;
            }

            if (!declaration.hasProperty(SourceBinding.BindingProperty.ASSIGNABLE))
            {
                compileError("Variable " + variableName.getDisplayName() + " is not marked as assignable");
            }

            // The declaration is known to be global by this point; fixup runs only when the
            // referenced variable has already been compiled.
            XSLGlobalVariable reffedVariable = (XSLGlobalVariable)declaration.getSourceElement();
            if (reffedVariable.getCompiledVariable() != null)
            {
                instruction.fixup(reffedVariable.getCompiledVariable());
            }
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // A select attribute takes precedence; without one, the element's content is compiled
            // as the new value.
            if (sourceBinding.getSelectExpression() != null)
            {
                instruction.setSelectExpr(sourceBinding.getSelectExpression());
            }
            else
            {
                instruction.setSelectExpr(compileSequenceConstructor(exec, decl, false));
            }

            return instruction;
        }
	}
	
}
