using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.style;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.xsltextn.style
{
	/// <summary>
	/// Compiles the top-level saxon:import-query declaration, making the public global variables
	/// and functions of an XQuery library module visible to the stylesheet. It produces no run-time
	/// code of its own.
	/// </summary>
	public class SaxonImportQuery : StyleElement
	{

    private string href;
    private string moduleURI;

    protected internal override void prepareAttributes() {
        // Returns early if either field is already set, so a second call leaves the attributes as
        // first parsed and reports nothing twice.
        if (href != null || moduleURI != null) {
            return; // prepareAttributes may be called twice for global elements.
        }


        foreach (AttributeInfo att in attributes()) {
            NodeName f = att.getNodeName();
            string local = f.getDisplayName();
            string value = att.getValue();
            if (local.Equals("href")) {
                href = Whitespace.trim(value);
            } else if (local.Equals("namespace")) {
                moduleURI = Whitespace.trim(value);
            } else {
                checkUnknownAttribute(f);
                // Setting the namespace to an empty string here stops the missing-namespace error
                // from also being reported when an unknown attribute has already caused one.
                moduleURI = ""; // dummy value to avoid a validation error being reported
            }
        }
        if (moduleURI == null) {
            reportAbsence("namespace");
        }
    }

    /**
     * Index the saxon:import-query declaration (when the containing package is compiled)
     *
     * @param decl the saxon:import-query declaration being indexed
     * @param top the outermost XSLT element of this XSLT module
     */

    public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top) {
        prepareAttributes();
        // A null namespace means prepareAttributes has already reported the absence, so indexing
        // stops without a second error.
        if (moduleURI == null) {
            // an error, but has already been reported
            return;
        }

        try {
            PrincipalStylesheetModule psm = getPrincipalStylesheetModule();
            // A package that uses this declaration cannot be exported, because the imported query
            // module is not part of the stylesheet's export format.
            psm.getStylesheetPackage().markNonExportable("Uses saxon:import-query", "SXST0069");
            // Query libraries supplied to the compiler are checked first; the href is consulted
            // only when no supplied library has this namespace.
            QueryModule queryModule = getQueryLibrary(moduleURI);
            if (queryModule == null) {
                if (href == null) {
                    compileError("Cannot locate query module for namespace " + moduleURI, "XQST0059");
                    return;
                }
                queryModule = loadModule();
            }

            foreach (GlobalVariable var in queryModule.getPackageData().getGlobalVariableList()) {
                // Only non-private variables are checked for clashes with existing stylesheet
                // globals. Private ones are added as hidden, so a clash is never reported for
                // them.
                if (!var.isPrivate() &&
                    psm.getGlobalVariableBinding(var.getVariableQName()) != null) {
                    throw new XPathException("Duplicate global variable declaration " + var.getVariableQName().getDisplayName(), "XQST0049");
                }
                psm.addGlobalVariable(var, var.isPrivate() ? Visibility.HIDDEN : Visibility.PRIVATE);
            }

            foreach (XQueryFunction queryFunction in queryModule.getGlobalFunctionLibrary().getFunctionDefinitions()) {
                // Only public functions whose name is in the module's own namespace are exposed;
                // functions the module itself imports from other namespaces are skipped.
                if (queryFunction.getFunctionName().hasURI(moduleURI) && !queryFunction.isPrivate()) {
                    psm.declareXQueryFunction(queryFunction);
                    UserFunction uf = queryFunction.getUserFunction();
                    StylesheetPackage sheet = psm.getStylesheetPackage();
                    Component uc = uf.makeDeclaringComponent(Visibility.PRIVATE, sheet);
                    // A function compiled outside any package is given this stylesheet package,
                    // and keeps any package it already has.
                    if (uf.getPackageData() == null) {
                        uf.setPackageData(sheet);
                    }
                    // Registering the component under the function's identification key makes
                    // calls from the stylesheet resolve to it.
                    MapUtils.Put(sheet.getComponentIndex(), queryFunction.getIdentificationKey(), uc);
                }
            }

        } catch (XPathException err) {
            compileError(err);
        }

    }


    /**
     * Validate this element
     *
     * @param decl the declaration to be validated
     */

    public override void validate(ComponentDeclaration decl) {
        checkEmpty();
        checkTopLevel("XTSE0010", false);
        getConfiguration().checkLicensedFeature(Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:import-query", getPackageData().getLocalLicenseId());
    }

    /// <summary>
    /// Returns the first supplied library whose module namespace equals ns exactly, or null when
    /// none match or no libraries were supplied.
    /// </summary>
    private QueryLibrary getQueryLibrary(string ns) {
        IEnumerable<QueryLibrary> libIter = getCompilation().getCompilerInfo().getQueryLibraries();
        if (libIter != null) {
            foreach (QueryLibrary lib in libIter) {
                if (lib.getModuleNamespace().Equals(ns)) {
                    return lib;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Compiles a one-line main query that imports the module and returns the empty sequence, then
    /// takes the library module from its main module.
    /// </summary>
    private QueryModule loadModule() {
        // It's not in the set of query libraries passed to the stylesheet compiler, so we need to go find it
        // and compile it.
        StaticQueryContext sqc = getConfiguration().newStaticQueryContext();
        sqc.setBaseURI(getBaseURI());
        sqc.setErrorReporter(getCompilation().getCompilerInfo().getErrorReporter());
        // Both URIs are escaped so that quotes or ampersands in the attribute values cannot end
        // the string literal early.
        string query = "import module namespace m = \"" + escapeStringLiteral(moduleURI) + "\" at \"" + escapeStringLiteral(href) + "\"; ()";
        XQueryExpression qe = sqc.compileQuery(query);
        return qe.getMainModule();
    }

    private static string escapeStringLiteral(string value) {
        // Ampersands are replaced first; replacing quotes first would turn the new "&quot;" into
        // "&amp;quot;".
        return value.Replace("&", "&amp;").Replace("\"", "&quot;");
    }



        /**
         * Compile method (does nothing in the case of top-level elements)
         *
         * @param exec represents the Executable
         * @param decl the containing declaration
         */

        public override Expression compile(Compilation exec, ComponentDeclaration decl) {
        return null;
    }


	}
}
