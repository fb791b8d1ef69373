using System;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Ejava.lang;


namespace Saxon.Eej.ee.s9api {

	/// <summary>
	/// The SchemaManager implementation gives access to XSD schema processing for a
	/// <code>Processor</code>. It can be used to load schemas into the configuration,
	/// to import and export compiled schema components, and to create schema validators.
	/// </summary>
	internal class SchemaManagerImpl : SchemaManager
	{
		private readonly Processor processor;
		private ErrorReporter errorReporter;

		public SchemaManagerImpl(Processor processor)
		{
			this.processor = processor;
			errorReporter = processor.getUnderlyingConfiguration().makeErrorReporter();

			// Error codes are switched off only for the standard reporter. Other reporters are
			// left unchanged.
			if (errorReporter is StandardErrorReporter) {
				((StandardErrorReporter)errorReporter).setOutputErrorCodes(false);
			}
		}

		public override void setXsdVersion(string version)
		{
			// Only "1.0" and "1.1" are accepted. Any other string throws, and no configuration
			// change is made.
			if (version.Equals("1.0") || version.Equals("1.1")) {
				processor.setConfigurationProperty(Feature<string>.XSD_VERSION, version);
			} else {
				throw new IllegalArgumentException("XsdVersion");
			}
		}

		public override string getXsdVersion()
		{
			int val = processor.getUnderlyingConfiguration().getXsdVersion();
			// The configuration stores the version as an integer. 10 maps to "1.0", and every
			// other value is reported as "1.1".
			if (val == 10) {
				return "1.0";
			} else {
				return "1.1";
			}
		}

		public override void setErrorReporter(ErrorReporter reporter)
		{
			this.errorReporter = reporter;
		}

		public override ErrorReporter getErrorReporter()
		{
			return errorReporter;
		}

		/// <summary>
		/// The cast assumes the processor's configuration is an EnterpriseConfiguration. Any other
		/// configuration throws InvalidCastException.
		/// </summary>
		public override void setSchemaURIResolver(SchemaURIResolver resolver)
		{
			((EnterpriseConfiguration)processor.getUnderlyingConfiguration()).setSchemaURIResolver(resolver);
		}

		public override SchemaURIResolver getSchemaURIResolver()
		{
			return ((EnterpriseConfiguration)processor.getUnderlyingConfiguration()).getSchemaURIResolver();
		}

		/// <summary>
		/// Load a schema document, and add the components within it to the
		/// configuration.
		/// </summary>
		/// <param name="source">A Source object identifying the schema document to be loaded.
		/// If it is a stream source with only a system identifier, the resource resolver
		/// of the configuration is first asked to resolve it.</param>
		///
		public override void load(Source source)
		{
			try {
				// Only a stream source with neither a stream nor a reader, but with a system ID,
				// is offered to the resource resolver. If the resolver returns null, the original
				// source is kept.
				if (source is StreamSource && ((StreamSource)source).getInputStream() == null &&
				        ((StreamSource)source).getReader() == null && source.getSystemId() != null) {
					var request = new JJ_ResourceRequest{
						uri = source.getSystemId(),
						nature = JJ_ResourceRequest.XSD_NATURE
					};
					var source2 = processor.getUnderlyingConfiguration().getResourceResolver().resolve(request);
					if (source2 != null) {
						source = source2;
					}
				}

				processor.getUnderlyingConfiguration().addSchemaSource(source, errorReporter);
			} catch (XPathException e) {
				throw new Saxon.Api.SaxonApiException(e);
			}
		}

		/// <summary>
		/// Import precompiled schema components and add them to the configuration.
		/// </summary>
		/// <param name="source">The source of the exported schema components.</param>
		public override void importComponents(Source source)
		{
			try {
				processor.getUnderlyingConfiguration().importComponents(source);
			} catch (XPathException e) {
				throw new Saxon.Api.SaxonApiException(e);
			}
		}

		/// <summary>
		/// Export the schema components of the configuration to an SCM file
		/// </summary>
		/// <param name="destination">The destination for the exported components.</param>
		///
		public override void exportComponents(Destination destination)
		{
			try {
				var config = processor.getUnderlyingConfiguration();
				// An export fails while unresolved component references are allowed, and no output
				// is produced.
				if ((config.getConfigurationProperty(Feature<bool>.ALLOW_UNRESOLVED_SCHEMA_COMPONENTS))) {
					throw new Saxon.Api.SaxonApiException("Exporting to an SCM file is not possible when unresolved references " +
							"to schema components have been permitted");
				}
				Receiver out1 = destination.getReceiver(config.makePipelineConfiguration(), config.obtainDefaultSerializationProperties());
				config.exportComponents(out1);
			} catch (XPathException e) {
				throw new Saxon.Api.SaxonApiException(e);
			}
		}

		/// <summary>
		/// Create and return a <code>SchemaValidator</code>, which can be used for validating
		/// instance documents against the content of this schema manager.
		/// </summary>
		/// <returns> a new instance of SchemaValidator </returns>
		///

		public override SchemaValidator newSchemaValidator()
		{
			return new SchemaValidatorImpl(processor);
		}

	}
}
