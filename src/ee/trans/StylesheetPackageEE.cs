/*
 * Extends the package with extra runtime state: a switch that turns off streaming for every mode
 * and accumulator, a just-in-time compilation flag, and a recorded reason why the package may not
 * be exported. The public export first checks the license, then sets up fresh component and
 * package ID maps with this package as id 0, then calls the private export with topLevel true. The
 * private export writes a package element holding metadata attributes. Each used package not yet
 * numbered is written recursively as a nested package element. The element then holds the schema
 * namespaces, the selected components, the hidden and overridden components, keys, accumulators,
 * output definitions, character maps, space-stripping rules and decimal formats, in that order.
 */
using Saxon.Eej.ee.extfn.js;
using Saxon.Eej.ee.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.accum;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using Saxon.Hej.om;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.trans
{
    /// <summary>
    /// A StylesheetPackage is an XSLT package: it provides the run-time support for packages
    /// as defined in the XSLT 3.0 Recommendation
    /// </summary>
    public class StylesheetPackageEE : StylesheetPackage
    {
        // Subclass provides Saxon-EE functionality

        private bool fallbackToNonStreaming = false;

        /// <summary>
        ///  Tracks whether or not JiT compilation is enabled.
        /// </summary>
        private bool justInTimeCompilation = false;

        /// <summary>
        /// When set, any attempt to export this package fails with an XPathException that carries
        /// this message and the matching error code.
        /// </summary>
        private String errorMessageOnExport = null;
        private string errorCodeOnExport = null;

        /// <summary>
        /// Create a StylesheetPackage
        /// </summary>
        /// <param name="config">the Configuration</param>

        public StylesheetPackageEE(Configuration config) : base(config)
        {
        }

        /// <summary>
        /// Turns streaming off for every named mode, for the unnamed mode and for all accumulators,
        /// then records the change so isFallbackToNonStreaming reports true.
        /// </summary>
        public override void setFallbackToNonStreaming()
        {
            foreach (Mode mode in getRuleManager().getAllNamedModes())
            {
                mode.setStreamable(false);
            }
            getRuleManager().getUnnamedMode().setStreamable(false);
            foreach (Accumulator accumulator in getAccumulatorRegistry().getAllAccumulators())
            {
                accumulator.setDeclaredStreamable(false);
            }
            this.fallbackToNonStreaming = true;
        }

        public override Boolean isFallbackToNonStreaming()
        {
            return fallbackToNonStreaming;
        }

        public override Boolean isJustInTimeCompilation()
        {
            return justInTimeCompilation;
        }

        public override void setJustInTimeCompilation(Boolean justInTimeCompilation)
        {
            this.justInTimeCompilation = justInTimeCompilation;
        }

        /// <summary>
        /// Recording a message makes the package non-exportable; the message and code are only
        /// checked when the private export starts.
        /// </summary>
        public override void markNonExportable(String message, String errorCode)
        {
            errorMessageOnExport = message;
            errorCodeOnExport = errorCode;
        }

        public override void export(ExpressionPresenter presenter)
        {
            // Export is refused unless the configuration reports licensed feature 2.
            if (!this.config.isLicensedFeature(2))
            {
                throw new XPathException("Exporting a package requires a Saxon-EE license");
            }

            presenter.setDefaultNamespace(NamespaceConstant.SAXON_XSLT_EXPORT);
            ExpressionPresenter.ExportOptions opts = (ExpressionPresenter.ExportOptions) presenter.getOptions();
            // New maps are created for each export call, so IDs are numbered afresh each time;
            // this package is put in first with id 0, which the private export needs when it looks
            // up its own id.
            opts.componentMap = new Dictionary<Component, int>();
            opts.packageMap = new Dictionary<StylesheetPackage, int>();
            MapUtils.Put(opts.packageMap, this, 0);

            // Passing true makes the private export add the timestamp, namespace declarations,
            // license attributes and global context requirement, which used packages do not
            // receive.
            export(presenter, true);

            // The presenter is closed only after the whole tree, including every nested used
            // package, has been written.
            presenter.close();
        }

        protected internal override void addIxslFunctionLibrary(FunctionLibraryList functionLibrary)
        {
            functionLibrary.addFunctionLibrary(IXSLFunctionSet.getInstance());
            functionLibrary.addFunctionLibrary(new JSFunctionLibrary());
        }

        /// <summary>
        /// Export the package.
        /// </summary>
        /// <param name="presenter">Defines the destination and format of the XML instance.</param>
        /// <param name="topLevel">Whehter this is the top-level package (because exporting encapsulates used packages)</param>
        ///
        private void export(ExpressionPresenter presenter, bool topLevel)
        {
            // Checked before any output, so a non-exportable package writes nothing, including
            // when it is reached as a used package.
            if (errorMessageOnExport != null)
            {
                XPathException err = new XPathException("Stylesheet package cannot be exported: " + errorMessageOnExport, errorCodeOnExport);
                throw err;
            }

            ExpressionPresenter.ExportOptions options = (ExpressionPresenter.ExportOptions) presenter.getOptions();
            IDictionary<Component, int> componentIdMap = options.componentMap;
            IDictionary<StylesheetPackage, int> packageIdMap = options.packageMap;

            presenter.startElement("package");
            // This lookup succeeds because every caller puts the package into the map before
            // calling: the public export at id 0, and the loop over used packages below.
            int packageId = MapUtils.Get(packageIdMap, this);

            if (topLevel)
            {
                presenter.emitAttribute("when", DateTimeValue.now().getStringValue());
                presenter.@namespace("fn", NamespaceConstant.FN);
                presenter.@namespace("xs", NamespaceConstant.SCHEMA);
                presenter.@namespace("vv", NamespaceConstant.SAXON_GENERATED_VARIABLE);
                presenter.@namespace("java-type", NamespaceConstant.SAXON_JAVA_TYPE);
                String dmk = getConfiguration().getLicenseFeature("DMK");
                if (dmk != null)
                {
                    presenter.emitAttribute("dmk", dmk);
                }
                String expiry = getConfiguration().getLicenseFeature("Expiration");
                // An expiry of "never" is left out; any other value is written as it stands.
                if (expiry != null && !expiry.Equals("never"))
                {
                    presenter.emitAttribute("expiry", expiry);
                }
            }


            // The numeric package id from the package map, such as 0 for the top-level package.
            presenter.emitAttribute("id", packageId.ToString() ?? "");
            presenter.emitAttribute("name", getPackageName());
            presenter.emitAttribute("version", getHostLanguageVersion().ToString() ?? "");
            // The default mode is written only when it is set and is not the unnamed mode.
            if (getDefaultMode() != null && !getDefaultMode().getStructuredQName().Equals(Mode.UNNAMED_MODE_NAME))
            {
                presenter.emitAttribute("defaultMode", getDefaultMode().getStructuredQName());
            }
            if (isDeclaredModes())
            {
                presenter.emitAttribute("declaredModes", "1");
            }
            if (isStripsTypeAnnotations())
            {
                presenter.emitAttribute("stripType", "1");
            }
            if (getPackageVersion() != null)
            {
                presenter.emitAttribute("packageVersion", getPackageVersion().ToString());
            }
            if (isSchemaAware())
            {
                presenter.emitAttribute("schemaAware", "1");
            }
            presenter.emitAttribute("saxonProduct", Saxon.Hej.Version.getProductName() + "-" + this.config.getEditionCode());
            presenter.emitAttribute("saxonVersion", Saxon.Hej.Version.getProductVersion());
            presenter.emitAttribute("buildDateTime", DateTimeValue.now().getStringValue());
            presenter.emitAttribute("target", ((ExpressionPresenter.ExportOptions)presenter.getOptions()).target);
            presenter.emitAttribute("targetVersion", ((ExpressionPresenter.ExportOptions)presenter.getOptions()).targetVersion.ToString() ?? "");
            presenter.emitAttribute("relocatable", (isRelocatable() ? "true" : "false"));
            presenter.emitAttribute("implicit", (isImplicitPackage() ? "true" : "false"));

            // Export the package dependencies - actually, export all the packages used
            // directly or indirectly by this one

            foreach (StylesheetPackage used in getUsedPackages())
            {
                // A new package gets the current map size as its id; starting from this package
                // alone, the first used package gets 1 and the next 2. A package reached again
                // through another path is already in the map and is not written twice.
                if (!packageIdMap.ContainsKey(used))
                {
                    MapUtils.Put(packageIdMap, used, packageIdMap.Count);
                    ((StylesheetPackageEE) used).export(presenter, false);
                }
            }

            if (topLevel)
            {
                // The global context requirement is written only for the top-level package.
                GlobalContextRequirement gcr = globalContextRequirement;
                if (gcr != null)
                {
                    gcr.export(presenter);
                }
            }

            exportSchemaNamespaces(presenter);

            // Export the components

            foreach (Component c in getComponentIndex().Values)
            {
                // Components from the component index are written only when needToExport allows
                // it.
                if (needToExport(c))
                {
                    c.export(presenter, componentIdMap, packageIdMap);
                }
            }
            
            // Local copies of hidden components
            // We don't know where all these components are used, because we don't scan
            // used packages to look for such references. Therefore we export all
            // the local copies, even though some are unused, and even though some
            // duplicate existing copies made by virtue of their use in imported
            // packages

            foreach (Component hidden in hiddenComponents)
            {
                // Every local copy of a hidden component is written if needToExport accepts it,
                // whether or not anything refers to it.
                if (needToExport(hidden))
                {
                    hidden.export(presenter, componentIdMap, packageIdMap);
                }
            }

            // Overridden components are written inside their own overridden element and are not
            // filtered by needToExport.
            presenter.startElement("overridden");
            foreach (Component c in overriddenComponents.Values)
            {
                c.export(presenter, componentIdMap, packageIdMap);
            }
            presenter.endElement();

            // Keys, accumulators, outputs, character maps, stripping rules and decimal formats
            // follow the components, so they can use the component IDs already assigned in
            // componentIdMap.
            keyManager.exportKeys(presenter, componentIdMap);

            exportAccumulators(presenter, componentIdMap);

            exportOutputProperties(presenter);

            exportCharacterMaps(presenter);

            // Space-stripping rules are written only when the package has them.
            if (stripperRules != null)
            {
                stripperRules.export(presenter);
            }
            exportDecimalFormats(presenter);
            // Closes the package element; nested used packages were written inside it.
            presenter.endElement();
        }

        /// <summary>
        /// Say whether a component should be exported. This depends on its visibility and on
        /// the result of the getFallbackProtocol() method on its interface.
        /// </summary>
        /// <param name="c">the component to be tested</param>
        /// <returns>true if the component is to be exported</returns>
        private bool needToExport(Component c)
        {
            // A hidden component is exported only if it has a base component that is itself
            // exportable; the check repeats down the chain of base components and fails at the
            // first hidden one with none.
            if (c.getVisibility() == Visibility.HIDDEN)
            {
                return c.getBaseComponent() != null && needToExport(c.getBaseComponent());
            }
            // A component whose symbolic name has an override is always exported.
            if (overriddenComponents.ContainsKey(c.getActor().getSymbolicName()))
            {
                return true;
            }
            // Any non-private component is exported; a private one only if its actor reports that
            // it can be exported.
            return c.getVisibility() != Visibility.PRIVATE || c.getActor().isExportable();
        }


        /// <summary>
        /// Export the names of schema components referenced in the package
        /// </summary>
        /// <param name="presenter">the destination for the export</param>

        private void exportSchemaNamespaces(ExpressionPresenter presenter)
        {
            // Writes one empty schema element for each namespace in the schema index, with the
            // namespace in its ns attribute.
            foreach (string ns in schemaIndex)
            {
                presenter.startElement("schema");
                presenter.emitAttribute("ns", ns);
                presenter.endElement();
            }
        }

        /// <summary>
        /// The default output definition is written first as an unnamed output element, then each
        /// named output definition with its name.
        /// </summary>
        private void exportOutputProperties(ExpressionPresenter presenter)
        {
            presenter.startElement("output");
            exportOutputDefinition(defaultOutputProperties, presenter);
            presenter.endElement();
            foreach (KeyValuePair<StructuredQName, Saxon.Ejava.util.Properties> o in namedOutputProperties)
            {
                StructuredQName name = o.Key;
                presenter.startElement("output");
                presenter.emitAttribute("name", name);
                exportOutputDefinition(o.Value, presenter);
                presenter.endElement();
            }
        }

        private void exportCharacterMaps(ExpressionPresenter presenter)
        {
            foreach (CharacterMap map in getCharacterMapIndex())
            {
                map.export(presenter);
            }
        }

        private void exportOutputDefinition(Saxon.Ejava.util.Properties properties, ExpressionPresenter presenter)
        {
            foreach (String property in properties.stringPropertyNames())
            {
                presenter.startElement("property");
                // Names in the form {uri}local are given a Q prefix, so "{u}x" is written as
                // "Q{u}x"; names without a namespace are unchanged.
                String pname = property.StartsWith("{") ? "Q" + property : property;
                presenter.emitAttribute("name", pname);
                String value = properties.getProperty(property);
                if (pname.Equals("use-character-maps"))
                {
                    // Every brace in the list of character map names gets the same prefix, so
                    // "{u}a {u}b" becomes "Q{u}a Q{u}b".
                    value = value.Replace("{", "Q{");
                }
                presenter.emitAttribute("value", value);
                presenter.endElement();
            }
        }

        private void exportDecimalFormats(ExpressionPresenter presenter)
        {
            DecimalFormatManager manager = getDecimalFormatManager();
            // The default decimal format is exported with a null name, followed by each named
            // format.
            manager.getDefaultDecimalFormat().export(null, presenter);
            foreach (StructuredQName name in manager.getDecimalFormatNames())
            {
                manager.getNamedDecimalFormat(name).export(name, presenter);
            }
        }

        /// <summary>
        /// Export information about the accumulators in a package
        /// </summary>
        /// <param name="presenter">the output destination</param>
        /// <param name="componentIdMap">a mapping from Accumulator to accumulator number</param>
        private void exportAccumulators(ExpressionPresenter presenter, IDictionary<Component, int> componentIdMap)
        {
            
            // Each accumulator writes itself and uses componentIdMap to refer to components by
            // their assigned IDs.
            foreach (Accumulator accumulator in getAccumulatorRegistry().getAllAccumulators())
            {
                accumulator.export(presenter, componentIdMap);
            }
        }

    }
}
