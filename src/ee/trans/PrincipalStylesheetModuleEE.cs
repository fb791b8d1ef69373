using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// Subclass of StylesheetModule, represents the principal stylesheet module of a package.
    /// In practice the same xsl:package element may appear in several different stylesheets,
    /// so when compiling the package it will appear as the principal stylesheet module. The
    /// Compilation object refers to a vector of PrincipalStylesheetModule objects, but all except
    /// one will be minor variations on the primary module.
    /// </summary>
    public class PrincipalStylesheetModuleEE : PrincipalStylesheetModule
    {
        /// <summary>
        /// Keyed by the initializer expression, so finding a match relies on that expression's
        /// Equals and GetHashCode. When two reusable variables share an equal body, the later one
        /// replaces the earlier entry.
        /// </summary>
        private readonly IDictionary<Expression, GlobalVariable> indexOfVariablesByInitializer = new Dictionary<Expression, GlobalVariable>();

        /// <summary>
        /// Constructor should only be called from StylesheetFactory
        /// </summary>
        public PrincipalStylesheetModuleEE(XSLPackage node) : base(node) { }

        /// <summary>
        /// Import schema components into the package. This is done early in the process if any of the
        /// components are referenced elsewhere (for example ca address="Q{uri}name" used in a rule index.
        /// The function does nothing if schema components are not required.
        /// </summary>

        protected internal override void importSchemata()
        {
            bool required = false;
            // A first pass checks whether any xsl:import-schema exists, so that the configuration
            // lock is taken only when schemas are actually needed.
            for (int i = topLevel.Count - 1; i >= 0; i--)
            {
                if (topLevel[i].getSourceElement() is XSLImportSchema)
                {
                    required = true;
                }
            }
            if (required)
            {
                // Schema loading and namespace sealing change the shared configuration, so
                // compilations that share it are serialised here.
                lock (getConfiguration())
                {
                    // All xsl:import-schema declarations are read first, in reverse order of
                    // declaration; xsl:item-type declarations are then indexed in a second pass,
                    // so that their schema type references can be resolved.
                    for (int i = topLevel.Count - 1; i >= 0; i--)
                    {
                        ComponentDeclaration decl = topLevel[i];
                        if (decl.getSourceElement() is XSLImportSchema)
                        {
                            ((XSLImportSchema)decl.getSourceElement()).readSchema();
                        }
                    }
                    for (int i = topLevel.Count - 1; i >= 0; i--)
                    {
                        ComponentDeclaration decl = topLevel[i];
                        if (decl.getSourceElement() is XSLItemType)
                        {
                            ((XSLItemType)decl.getSourceElement()).indexTypeAlias(decl, this);
                        }
                    }
                    Configuration config = getConfiguration();
                    // Once its schemas are loaded, each schema namespace used by the package is
                    // sealed in the configuration.
                    foreach (String ns in getStylesheetPackage().getSchemaNamespaces())
                    {
                        config.sealNamespace(ns);
                    }
                }

            }
        }
        
        
        /**
         * Check that an attribute set is streamable. Overridden for Saxon-EE
         *
         * @param aSet the attribute set to be checked for streamability
         * @throws XPathException Currently never thrown, but may be thrown in the future
         */

        protected internal override void checkStreamability(AttributeSet aSet)
        {
            IList<String> reasons = new List<String>();

            // Check for streaming failures
            Expression body = aSet.getBody();
            if (body != null)
            {
                // An attribute set is analysed with an unknown context item of any type.
                ContextItemStaticInfoEE cisInfo = (ContextItemStaticInfoEE)
                    getConfiguration().makeContextItemStaticInfo(AnyItemType.getInstance(), true);
                cisInfo.setContainer(aSet);
                PostureAndSweep streamability = Streamability.getStreamability(body, cisInfo, reasons);
                // Only a grounded posture passes. Any other posture produces XTSE3430, with each
                // collected reason on its own indented line.
                if (streamability.getPosture() != Posture.GROUNDED)
                {
                    String msg = "Attribute set " + aSet.getObjectName().getDisplayName() +
                                      " is declared streamable but is not actually streamable. ";
                    foreach (String reason in reasons)
                    {
                        msg += "\n    " + reason;
                    }
                    XPathException de = new XPathException(msg, "XTSE3430");
                    de.setLocator(aSet);
                    compileError(de);
                }
            }
        }

            
        /// <summary>
        /// Test whether a global variable can be reused
        /// </summary>
        /// <param name="variable">the variable to be tested</param>
        /// <returns>true if the variable can be reused in another package, because its value will
        /// be the same</returns>

        private static bool isVariableReusable(GlobalVariable variable)
        {
            Expression body = variable.getBody();
            // Reusable only when the variable has a body, is not assignable, is not a parameter,
            // and its body does not have dependency bit 2048. Only variables like this are indexed
            // for sharing.
            return body != null &&
                   !variable.isAssignable() &&
                   !(variable is GlobalParam) &&
                   (body.getDependencies() & 2048) == 0;
        }

        /**
         * Register a variable as a global variable defined in the stylesheet. This
         * method is called for every xsl:variable element in the stylesheet
         *
         * @param variable   the variable to be registered
         */

        public override void addGlobalVariable(GlobalVariable variable)
        {
            base.addGlobalVariable(variable);
            if (isVariableReusable(variable))
            {
                // Indexes the variable by its select expression so that getEquivalentVariable can
                // find an identical one. It is registered with the base class first in every case.
                MapUtils.Put(indexOfVariablesByInitializer, variable.getBody(), variable);
            }
        }

        /// <summary>
        /// Locate an equivalent global variable to this one, that is, a global variable
        /// whose select expression is identical to this one. Return null if there is none.
        /// Only searches variables in this package.
        /// </summary>
        /// <param name="select">the select expression of the variable</param>
        /// <returns>an equivalent variable if one exists, or null otherwise</returns>

        public override GlobalVariable getEquivalentVariable(Expression select)
        {
            // Returns null when no reusable variable in this package has an equal select
            // expression.
            return MapUtils.Get(indexOfVariablesByInitializer, select);
        }

    }
}
