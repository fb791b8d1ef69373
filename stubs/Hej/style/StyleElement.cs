// Plain stand-in for the core engine's StyleElement (base of stylesheet elements): only the members that src/ uses.
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;

namespace Saxon.Hej.style
{
    /// <summary>
    /// An element of a stylesheet tree. Subclasses read their attributes (prepareAttributes), check their
    /// context (validate) and compile themselves (compile). Checks on the element's place and contents are
    /// done here; parsing XPath in attributes and compiling instructions need the full engine.
    /// </summary>
    public abstract class StyleElement : ElementImpl
    {
        /// <summary>Read and check the attributes of the element.</summary>
        protected internal virtual void prepareAttributes()
        {
        }

        /// <summary>Check that the element is valid in its context.</summary>
        public virtual void validate(ComponentDeclaration decl)
        {
        }

        /// <summary>Compile the element to an expression; null when it yields no run-time code.</summary>
        public virtual Expression compile(Compilation compilation, ComponentDeclaration decl)
        {
            return null;
        }

        /// <summary>Whether the element is an instruction (allowed in a sequence constructor).</summary>
        public virtual bool isInstruction()
        {
            return false;
        }

        /// <summary>Whether the element may contain a sequence constructor.</summary>
        protected internal virtual bool mayContainSequenceConstructor()
        {
            return false;
        }

        /// <summary>Register a top-level declaration in the indexes of the principal module.</summary>
        public virtual void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
        }

        /// <summary>Report a static error in the stylesheet.</summary>
        public void compileError(XPathException error)
        {
            if (error.getLocator() == null)
            {
                error.setLocator(this);
            }
            throw error;
        }

        public void compileError(string message)
        {
            compileError(message, "XTSE0010");
        }

        public void compileError(string message, string errorCode)
        {
            XPathException err = new XPathException(message, errorCode);
            err.setIsStaticError(true);
            compileError(err);
        }

        /// <summary>Report a warning about the stylesheet.</summary>
        public void compileWarning(string message, string errorCode)
        {
            getConfiguration().getLogger().warning(errorCode + ": " + message + " (" + getSystemId() + "#" + getLineNumber() + ")");
        }

        /// <summary>Report an attribute that the element does not allow (attributes in other namespaces are allowed).</summary>
        protected void checkUnknownAttribute(NodeName nc)
        {
            if (nc.getURI().Length == 0)
            {
                compileError("Attribute " + nc.getDisplayName() + " is not allowed on element " + getDisplayName(), "XTSE0090");
            }
        }

        /// <summary>Report that a required attribute is missing.</summary>
        protected void reportAbsence(string attribute)
        {
            compileError("Element " + getDisplayName() + " must have a " + attribute + " attribute", "XTSE0010");
        }

        /// <summary>Check that the element has no children.</summary>
        protected void checkEmpty()
        {
            if (hasChildNodes())
            {
                compileError("Element " + getDisplayName() + " must be empty", "XTSE0260");
            }
        }

        /// <summary>Check that the element is a top-level declaration (its parent is the stylesheet element, or xsl:override when allowed).</summary>
        protected void checkTopLevel(string errorCode, bool allowOverride)
        {
            NodeInfo parent = getParent();
            string local = parent == null || parent.getNodeKind() != Saxon.Hej.type.Type.ELEMENT ? "" : parent.getLocalPart();
            bool topLevel = local == "stylesheet" || local == "transform" || local == "package" || (allowOverride && local == "override");
            if (!topLevel)
            {
                compileError("Element " + getDisplayName() + " must be top-level", errorCode ?? "XTSE0010");
            }
        }

        /// <summary>Compile an XPath expression written in an attribute.</summary>
        public Expression makeExpression(string expression, AttributeInfo att)
        {
            throw new NotSupportedException("XPath compilation of a stylesheet attribute: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Compile an attribute value template.</summary>
        public Expression makeAttributeValueTemplate(string expression, AttributeInfo att)
        {
            throw new NotSupportedException("attribute value template compilation: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Type-check an expression compiled from the named attribute.</summary>
        public Expression typeCheck(string name, Expression exp)
        {
            throw new NotSupportedException("type checking of stylesheet expressions: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Compile the children of this element as a sequence constructor.</summary>
        public Expression compileSequenceConstructor(Compilation compilation, ComponentDeclaration decl, bool includeParams)
        {
            throw new NotSupportedException("compiling a sequence constructor: needs the full engine, which this stand-in does not contain");
        }

        /// <summary>Find the declaration of a variable visible from this element.</summary>
        public SourceBinding bindVariable(StructuredQName qName)
        {
            throw new NotSupportedException("variable binding in a stylesheet: needs the full engine, which this stand-in does not contain");
        }

        public RetainedStaticContext makeRetainedStaticContext()
        {
            throw new NotSupportedException("static context of a stylesheet element: needs the full engine, which this stand-in does not contain");
        }

        public StaticContext getStaticContext()
        {
            throw new NotSupportedException("static context of a stylesheet element: needs the full engine, which this stand-in does not contain");
        }

        public Compilation getCompilation()
        {
            throw new NotSupportedException("compilation context of a stylesheet element: needs the full engine, which this stand-in does not contain");
        }

        public PrincipalStylesheetModule getPrincipalStylesheetModule()
        {
            return getCompilation().getPrincipalStylesheetModule();
        }

        public StylesheetPackage getContainingPackage()
        {
            return getPrincipalStylesheetModule().getStylesheetPackage();
        }

        public StylesheetPackage getPackageData()
        {
            return getCompilation().getPackageData();
        }
    }
}
