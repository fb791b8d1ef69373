/*
 * Runs schema validation of XML documents from the command line. main creates an instance and
 * calls doValidate, which parses the arguments into CommandLineOptions and reads or creates an
 * EnterpriseConfiguration, wrapped in a Processor. It then loads XSD documents or one SCM
 * component file into the SchemaManager, builds one SchemaValidator, and applies it to the source
 * documents. Fields set while the options are read (showTime, useURLs, validationMode, allowExit)
 * are later read by processFile, quit and badUsage, so those helpers depend on doValidate having
 * set them first. doValidate returns 2 if any document could not be processed, else 1 if any was
 * invalid, else 0; fatal errors go through quit with code 2.
 */
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;

using Saxon.Api;
using Saxon.Eej.config;
using Saxon.Eej.om;
using Saxon.Eej.type;
using Saxon.Eej.value;
using Saxon.Eej.value.sort;

using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;

using Processor = Saxon.Hej.s9api.Processor;
using SchemaManager = Saxon.Hej.s9api.SchemaManager;
using SchemaValidator = Saxon.Hej.s9api.SchemaValidator;
using Serializer = Saxon.Hej.s9api.Serializer;


namespace Saxon.Eej
{

    public class Validate 
        
    {
        /// <summary>
        /// The process is ended only for a non-zero code while allowExit is still true; a zero
        /// result simply returns from main.
        /// </summary>
        public static void main(string[] args)
        {
            Validate app = new Validate();
            int code = app.doValidate(args);
            if (code != 0 && app.allowExit) Saxon.Ejava.lang.System.exit(code);
        }

        /// <summary>
        /// Built in doValidate from config once the configuration is settled; option application,
        /// schema loading and serializers all go through it.
        /// </summary>
        private Processor processor;
        /// <summary>
        /// Comes either from the -config file or from setConfiguration; it is null until doValidate
        /// reaches that point, which is why quit tests it before using its logger.
        /// </summary>
        private EnterpriseConfiguration config;
        /// <summary>
        /// True for -u:on; makes every schema and source name be resolved as a URI against the
        /// current directory instead of being opened as a file.
        /// </summary>
        private bool useURLs;
        /// <summary>
        /// Set by -t; turns on the TIMING feature and the extra progress, timing and memory
        /// messages.
        /// </summary>
        private bool showTime;
        /// <summary>
        /// Number of times processFile validates each source; nothing here changes it from 1.
        /// </summary>
        private int repeat = 1;
       
        /// <summary>
        /// One of the -val values "strict" or "lax"; it becomes the processor's schema validation
        /// mode and decides validator.setLax.
        /// </summary>
        private String validationMode = "strict";
        
        /// <summary>
        /// Name from -top in the Clark form that QName.FromClarkName reads, such as {uri}local;
        /// when set, the validator is told to require that outermost element.
        /// </summary>
        private String topLevelElementName = null;
        /// <summary>
        /// 11 when the XSD_VERSION property reads "1.1", otherwise 10.
        /// </summary>
        private int xsdLanguageVersion = 11;
        
        /// <summary>
        /// Cleared by -quit:off; when false, quit and badUsage throw an Exception carrying the
        /// message instead of ending the process, so a caller running in the same process can catch
        /// the failure.
        /// </summary>
        private bool allowExit = true;


        /// <summary>
        /// Fallback used by doValidate only when no -config file supplied a configuration.
        /// </summary>
        protected internal void setConfiguration()
        {
            config = new EnterpriseConfiguration();
        }

        
        /// <summary>
        /// Declares every option this command accepts, each with a numeric code, help text and, for
        /// some, a list of permitted values; doValidate uses it to parse the arguments and badUsage
        /// calls it on a fresh instance to print the option list.
        /// </summary>
        internal void setPermittedOptions(CommandLineOptions options)
        {
            options.addRecognizedOption("config",  258,
                                        "Use specified configuration file");
            options.addRecognizedOption("dtd",  4,
                                        "Validate using DTD");
            options.setPermittedValues("dtd", new String[]{"on", "off", "recover"}, "on");
            options.addRecognizedOption("export",  258,
                                        "Schema output file in SCM format");
            options.addRecognizedOption("limits",  10,
                                        "Limits for correct processing of minOccurs and maxOccurs");
            options.addRecognizedOption("opt",  261,
                                        "Use optimization level 0..10");
            options.addRecognizedOption("quit",  1,
                                        "Quit the application on error (default on)");
            options.addRecognizedOption("report",  259,
                                        "Report XML file name for validation error reporting");
            // doValidate splits this value on the platform path separator.
            options.addRecognizedOption("s",  263,
                                        "List of source files to be validated");
            options.addRecognizedOption("scmin",  258,
                                        "Schema input file in SCM format");
            options.addRecognizedOption("scmout",  258,
                                        "Retained synonym of -export");
            options.addRecognizedOption("stats",  258,
                                        "Statistics output file");
            options.addRecognizedOption("t",  1,
                                        "Display version and timing information, and names of schema documents loaded");
            options.addRecognizedOption("top",  6,
                                        "QName of required outermost element node");
            options.addRecognizedOption("u",  1,
                                        "Interpret filename arguments as URIs");
            options.setPermittedValues("u", new String[]{"on", "off"}, "on");
            options.addRecognizedOption("val",  260,
                                        "Apply strict or lax validation");
            options.setPermittedValues("val", new String[]{"strict", "lax"}, "strict");
            // doValidate splits this value on semicolons, unlike -s.
            options.addRecognizedOption("xsd",  263,
                                        "List of schema documents to be preloaded");
            options.addRecognizedOption("xsdversion",  260,
                                        "Indicate whether XSD 1.1 is supported");
            options.setPermittedValues("xsdversion", new String[]{"1.0", "1.1"}, null);
            options.addRecognizedOption("xsiloc",  1,
                                        "Load schemas named in xsi:schemaLocation (default on)");

            // Asking for help makes doValidate print the usage text and return 0.
            options.addRecognizedOption("?",  512, "Display command line help text");
        }
        
        
        /// <summary>
        /// The three counters are only updated on the path that handles zero or one source
        /// document: validationCount for valid, failureCount for invalid, unreadCount for documents
        /// that failed for another reason.
        /// </summary>
        public int doValidate(String[] args) {
            IList<String> sourceFilenames = new List<String>();
            IList<String> schemaFilenames = new List<String>();
            String scmSource;
            String scmTarget = null;
            int validationCount = 0;
            int failureCount = 0;
            int unreadCount = 0;
            
            CommandLineOptions options = new CommandLineOptions();
            setPermittedOptions(options);
           // In a fresh instance config is still null here, so a parse error is written by quit to
           // standard error and ends the run with code 2.
           try {
                options.setActualOptions(args);
            } catch (XPathException err) {
                return quit(err.Message, 2);
            }
           
            String configFileName = options.getOptionValue("config");
            // The configuration file must produce an EnterpriseConfiguration; any other
            // configuration class is rejected with code 2 instead of being used.
            if (configFileName != null) {
                try {
                    var fileConfig = Configuration.readConfiguration(new Saxon.Ejavax.xml.transform.stream.StreamSource(configFileName));
                    if (!(fileConfig is EnterpriseConfiguration)) {
                        return quit("Configuration produced from the configuration file is an instance of " +
                                            fileConfig.GetType()?.ToString() +
                                            " (not EnterpriseConfiguration): check the value of configuration/@edition", 2);
                    }
                    config = (EnterpriseConfiguration) fileConfig;
                } catch (XPathException err) {
                    return quit(err.Message, 2);
                }
            }

            // The default configuration is created only when no configuration file supplied one.
            if (config == null) {
                setConfiguration();
            }

            processor = new Processor(config);

            try {

                // Options common to all commands are applied to the processor before this
                // command's own options are read below.
                options.applyToConfiguration(processor);


                // Any value other than off, including no -quit at all, keeps exiting enabled.
                allowExit = !"off".Equals(options.getOptionValue("quit"));

                String ss = options.getOptionValue("?");
                if (ss != null) {
                    // An empty message makes badUsage print the help and exit with 0, or throw
                    // when exiting is disabled.
                    badUsage("");
                    return 0;
                }

                ss = options.getOptionValue("limits");
                if (ss != null) {
                    // The value must be min,max with a non-empty min: -limits:100,1000 gives min
                    // 100 and max 1000, while ",1000" (comma at index 0) or "100" (IndexOf gives
                    // -1) fails the comma < 1 test.
                    int comma = ss.IndexOf(',');
                    if (comma < 1) {
                        badUsage("format: -limits:min,max");
                        return 2;
                    }
                    try {
                        int min = Utils.ParseInt(ss.Substring(0, comma));
                        int max = Utils.ParseInt(ss.Substring(comma + 1));
                        config.setOccurrenceLimits(min, max);
                    } catch (NumberFormatException) {
                        // A part that is not an integer prints the usage text, which with exiting
                        // enabled ends the process with code 2.
                        badUsage("format: -limits:min,max where min and max are integers");
                    }
                }

                
                scmSource = options.getOptionValue("scmin");
                // -export takes precedence; -scmout is only consulted when -export is absent.
                scmTarget = options.getOptionValue("export");
                if (scmTarget == null) {
                    scmTarget = options.getOptionValue("scmout");
                }

                ss = options.getOptionValue("s");
                if (ss != null) {
                    // For example, a:b:c on a system whose path separator is ':' gives three
                    // source names, added in that order.
                    Saxon.Ejava.util.StringTokenizer st = new Saxon.Ejava.util.StringTokenizer(ss, ""+Path.PathSeparator);
                    while (st.hasMoreTokens()) {
                        sourceFilenames.Add(st.nextToken());
                    }
                }

                ss = options.getOptionValue("t");
                if (ss != null) {
                    processor.setConfigurationProperty<bool>(Saxon.Hej.lib.Feature<bool>.TIMING, true);
                    showTime = true;
                }


                topLevelElementName = options.getOptionValue("top");

                // Only the exact value on enables URI mode.
                useURLs = "on".Equals(options.getOptionValue("u"));

                ss = options.getOptionValue("val");
                if (ss != null) {
                    validationMode = ss;
                }

                ss = options.getOptionValue("xsd");
                if (ss != null) {
                    Saxon.Ejava.util.StringTokenizer st = new Saxon.Ejava.util.StringTokenizer(ss, ";");
                    while (st.hasMoreTokens()) {
                        schemaFilenames.Add(st.nextToken());
                    }
                }

                // The XSD version is read back from the processor after the options were applied,
                // and any value other than "1.1" maps to 10.
                var xsdVersion = processor.getConfigurationProperty<string>(Saxon.Hej.lib.Feature<string>.XSD_VERSION);
                xsdLanguageVersion = xsdVersion == "1.1" ? 11 : 10;

                // Positional arguments are appended after any -s names, so both ways of naming
                // sources can be mixed.
                ListUtils.AddAll(sourceFilenames, options.getPositionalOptions());
                // Hook for subclass options, called after the standard options are read.
                applyLocalOptions(options, config);

                // Schemas come either from XSD documents or from one SCM file, not both, and at
                // least one schema source or source document must be named.
                if (schemaFilenames.Count != 0 && scmSource != null) {
                    badUsage("Cannot mix xsd and scm input");
                    return 2;
                }
                if (schemaFilenames.Count == 0 && scmSource == null && sourceFilenames.Count == 0) {
                    badUsage("No action requested");
                    return 2;
                }


                if (showTime) {
                    config.getLogger().info(config.getProductTitle());
                    config.getLogger().info(Saxon.Hej.Version.platform.getPlatformVersion());
                }
                // The validation mode is set on the processor before the validator is created from
                // its schema manager.
                config.displayLicenseMessage();
                processor.setConfigurationProperty<string>(Saxon.Hej.lib.Feature<string>.SCHEMA_VALIDATION_MODE, validationMode);
                // Start of the schema-loading time reported under -t.
                long t0 = now();
                SchemaManager sMan = processor.getSchemaManager();

                foreach (String file in schemaFilenames) {

                    Saxon.Ejavax.xml.transform.Source schemaSource;
                    // A schema name is resolved through the configuration's resource resolver when
                    // -u is on or the name already looks like a URI; "-" reads the schema from
                    // standard input; any other name must be an existing file, whose file URI
                    // becomes the system id.
                    if (useURLs || CommandLineOptions.isImplicitURI(file)) {
                        JJ_ResourceRequest req = new JJ_ResourceRequest();
                        req.relativeUri = file;
                        // The user.dir property is the current directory, and its file URI is the
                        // base against which the relative name is resolved, so "s.xsd" becomes a
                        // URI under that directory.
                        Uri bu = new Saxon.Ejava.io.File(Saxon.Ejava.lang.System.getProperty("user.dir")).toURI();
                        req.baseUri = bu.ToString();
                        req.uri = new Uri(bu, file).ToString();
                        req.nature = JJ_ResourceRequest.XSD_NATURE;
                        req.purpose = "schema validation";
                        schemaSource = req.resolve(config.getResourceResolver());
                    } else if (file.Equals("-")) {
                        schemaSource = new Saxon.Ejavax.xml.transform.stream.StreamSource(Console.In);
                    } else {
                        Saxon.Ejava.io.File f = new Saxon.Ejava.io.File(file);
                            
                        if (!f.exists()) {
                            return quit("Schema file " + f + " does not exist", 2);
                        }
                        schemaSource = new Saxon.Ejavax.xml.transform.stream.StreamSource(f.toURI().ToString());
                    }

                    // The resolver may return null, which stops the run with code 2.
                    if (schemaSource == null) {
                        return quit("URIResolver for schema file must return a Source", 2);
                    }
                    try {
                        // A SchemaException wrapped in the API exception is rethrown unwrapped so
                        // the SchemaException handler at the end reports it as a schema failure;
                        // any other cause is rethrown as it is.
                        sMan.load(schemaSource);
                    } catch (SaxonApiException e) {
                        if (e.InnerException is SchemaException) {
                            throw (SchemaException) e.InnerException;
                        }
                        throw;
                    }
                }

                // The SCM file is always opened as a local file, never through URI resolution.
                if (scmSource != null) {
                    Saxon.Ejavax.xml.transform.Source src = new Saxon.Ejavax.xml.transform.stream.StreamSource(new Saxon.Ejava.io.File(scmSource));
                    sMan.importComponents(src);
                }
                
                if (showTime) {
                    // Timing is printed only when XSD documents were compiled; t1 - t0 is in
                    // nanoseconds, so dividing by 1,000,000 gives milliseconds, e.g. 2,500,000,000
                    // ns prints 2500ms.
                    if (schemaFilenames.Count != 0) {
                        long t1 = now();
                        config.getLogger().info("Schema checking successful. Time: " + ((t1 - t0) / 1000000) + "ms.");
                        config.getLogger().info(Timer.showMemoryUsed());
                    }
                }

                
                // One validator is built after all schemas are loaded and is used for every source
                // document.
                SchemaValidator validator = sMan.newSchemaValidator();

                validator.setLax("lax".Equals(validationMode));
                
                if (topLevelElementName != null) {
                    validator.setDocumentElementName(QName.FromClarkName(topLevelElementName));
                }

                // Parameter values given on the command line are passed on to the validator.
                if (options.definesParameterValues()) {
                    options.setParams(processor, (name, val) => {
                        validator.setParameter(name, val);
                    });
                }

                Serializer statsSerializer = null;
                ss = options.getOptionValue("stats");
                // With -stats, the validator collects statistics, later written as indented XML to
                // the named file.
                if (ss != null) {
                    validator.setCollectStatistics(true);
                    Saxon.Ejava.io.File sf = new Saxon.Ejava.io.File(ss);
                    statsSerializer = processor.newSerializer(sf);
                    statsSerializer.setOutputProperty(Serializer.Property.METHOD, "xml");
                    statsSerializer.setOutputProperty(Serializer.Property.INDENT, "yes");
                }

                ss = options.getOptionValue("report");
                // With -report, validity is reported as indented XML to the named file; the
                // handler the validator then holds is cast to InvalidityReportGenerator and given
                // the raw -xsd value and -xsdversion; without -report, errors go to a
                // StandardInvalidityHandler.
                if (ss != null) {
                    var reportFile = ss;
                    Serializer rep = processor.newSerializer();
                    rep.setOutputProperty(Serializer.Property.INDENT, "yes");
                    rep.setOutputFile(new Saxon.Ejava.io.File(reportFile));
                    validator.setValidityReporting(rep);
                    var ih = (InvalidityReportGenerator)validator.getInvalidityHandler();
                    ss = options.getOptionValue("xsd");
                    if (ss != null) {
                        ih.setSchemaName(ss);
                    }
                    ss = options.getOptionValue("xsdversion");
                    if (ss != null) {
                        ih.setXsdVersion(ss);
                    }
                } else {
                    validator.setInvalidityHandler(new StandardInvalidityHandler(config));
                }

                // Several sources are validated together by one validateMultiple call, which does
                // not touch the counters; otherwise the loop handles zero or one source and counts
                // its outcome.
                if (sourceFilenames.Count > 1) {
                    IList<Saxon.Ejavax.xml.transform.Source> sourceList = new List<Saxon.Ejavax.xml.transform.Source>(sourceFilenames.Count);
                    foreach (var f in sourceFilenames) {
                        // Every source is resolved before validation starts, so a missing file
                        // raises XPathException from loadDocument and ends the run through the
                        // handler below.
                        var s = loadDocument(f, useURLs, config);
                        sourceList.Add(s);
                    }
                    validator.validateMultiple(sourceList);
                } else {
                    foreach (String sourceFilename in sourceFilenames) {
                        try {
                            Saxon.Ejavax.xml.transform.Source source = loadDocument(sourceFilename, useURLs, config);
                           
                            processFile(source, validator );
                            if (showTime) {
                                config.getLogger().info("Validation successful");
                            }
                            validationCount++;
                            
                        } catch (SaxonApiException e) {
                            // A ValidationException cause counts the document as invalid; any
                            // other API error is logged with the file name and counts it as
                            // unreadable.
                            if (e.InnerException is ValidationException) {
                                if (showTime) {
                                    config.getLogger().warning("Validation complete: errors found");
                                } else {
                                    config.getLogger().warning("Validation of file " + sourceFilename + " completed: errors found");
                                }
                                failureCount++;
                            } else {
                                config.getLogger().error("Failed to process file " + sourceFilename + ": " + e.Message);
                                unreadCount++;
                            }
                        }
                    }
                    if (showTime && validationCount + failureCount > 1) {
                        config.getLogger().info("" + validationCount + " valid document" + (validationCount == 1 ? "" : "s") +
                                                        "; " + failureCount + " invalid document" + (failureCount == 1 ? "" : "s") +
                                                        (unreadCount == 0 ? "" : "; " + unreadCount + " unreadable or ill-formed document" + (unreadCount == 1 ? "" : "s")));
                    }
                }

                // Statistics are written only after all validation has finished.
                if (statsSerializer != null) {
                    validator.reportValidationStatistics(statsSerializer);
                }
                Instrumentation.report();

                // The schema components held by the schema manager are exported last, as indented
                // XML, to the -export or -scmout file.
                if (scmTarget != null) {
                    Saxon.Ejava.io.File exportFile = new Saxon.Ejava.io.File(scmTarget);
                    Serializer exporter = processor.newSerializer(exportFile);
                    exporter.setOutputProperty(Serializer.Property.METHOD, "xml");
                    exporter.setOutputProperty(Serializer.Property.INDENT, "yes");
                    sMan.exportComponents(exporter);
                    if (showTime) {
                        config.getLogger().info("Schema component model written to " + exportFile.getAbsolutePath());
                    }
                }
            } catch (SchemaException err) {
                return quit("Schema processing failed: " + err.Message, 2);
            } catch (ValidationException err) {
                config.reportFatalError(err);
                return quit("Validation of source document failed", 2);
            } catch (XPathException err) {
                config.reportFatalError(err);
                return quit("Processing failed", 2);
            } catch (TransformerFactoryConfigurationError err) {
                return quit("Validation failed: " + err.Message, 2);
            } catch (Exception err) {
                // Each handler ends the run with code 2 through quit; this final one also prints
                // the whole exception to standard error first.
                Console.Error.WriteLine(err);
                return quit("Fatal error during validation: " + err.Message, 2);
            }
            // Unreadable documents outrank invalid ones: one of each returns 2, and only invalid
            // documents return 1.
            if (unreadCount > 0) {
                return 2;
            }
            if (failureCount > 0) {
                return 1;
            }
            return 0;
        }
        
        
        
        /// <summary>
        /// Empty here; a subclass can override it to read options it added.
        /// </summary>
        internal void applyLocalOptions(CommandLineOptions options, Configuration config) {}

        /// <summary>
        /// Logs the message as a warning, or writes it to standard error when there is no
        /// configuration or logger yet, then ends the process with code, or throws an Exception
        /// carrying the message when allowExit is false.
        /// </summary>
        protected internal int quit(String message, int code)  {
            if (config != null && config.getLogger() != null) {
                config.getLogger().warning(message);
            } else {
                Console.Error.WriteLine(message);
            }
            if (allowExit) {
                Saxon.Ejava.lang.System.exit(code);
            } else {
                throw new Exception(message);
            }
            return code;
        }


        /// <summary>
        /// Turns a source name into a Source in the same three ways as schema names in doValidate:
        /// resolution through the configuration's resource resolver, standard input for "-", or an
        /// existing file; being static, it uses only the configuration passed in.
        /// </summary>
        public static Saxon.Ejavax.xml.transform.Source loadDocument(String sourceFileName, bool useURLs, Configuration config) {
            Saxon.Ejavax.xml.transform.Source source;
            if (useURLs || CommandLineOptions.isImplicitURI(sourceFileName)) {
                JJ_ResourceRequest req = new JJ_ResourceRequest();
                req.relativeUri = sourceFileName;
                Uri bu = new Saxon.Ejava.io.File(Saxon.Ejava.lang.System.getProperty("user.dir")).toURI();
                req.baseUri = bu.ToString();
                req.uri = new Uri(bu, sourceFileName).ToString();
                req.nature = "https://www.iana.org/assignments/media-types/application/xml";
                req.purpose = "source document";
                source = req.resolve(config.getResourceResolver());
            } else if (sourceFileName.Equals("-")) {
                source = new Saxon.Ejavax.xml.transform.stream.StreamSource(Console.In);
            } else {
                Saxon.Ejava.io.File file = new Saxon.Ejava.io.File(sourceFileName);
                    
                if (!file.exists()) {
                    // A missing file raises XPathException instead of calling quit, leaving the
                    // caller to decide how to report it.
                    throw new XPathException("Source file " + file + " does not exist");
                }
                source = new Saxon.Ejavax.xml.transform.stream.StreamSource(file.toURI().ToString());
            }
            return source;
        }
        
        /// <summary>
        /// Validates the source repeat times; with -t it also logs the source's system id, the
        /// total elapsed milliseconds and the memory used. A validation error is not caught here,
        /// so it reaches doValidate, which counts it.
        /// </summary>
        internal void processFile(Saxon.Ejavax.xml.transform.Source source, SchemaValidator validator ) {
            if (showTime) {
                config.getLogger().info("Processing " + source.getSystemId());
            }
            
            long t0 = now();
            for (int r = 0; r < repeat; r++) {
                validator.validate(source);
            }

            if (showTime) {
                long t1 = now();
                config.getLogger().info("Validation time: " + (((t1 - t0) / 1000000)) + "ms.");
                config.getLogger().info(Timer.showMemoryUsed());
            }
        }
        

        /// <summary>
        /// Nanosecond timestamp; callers divide differences by 1,000,000 to report milliseconds.
        /// </summary>
        protected internal static long now() {
            return Saxon.Ejava.lang.System.nanoTime();
        }
        
        /// <summary>
        /// Needs config to be set, since every line goes to its logger. Prints the error message if
        /// any, the product title unless -t already printed it, the command format and the option
        /// list from a fresh setPermittedOptions call, then exits with 0 for an empty message or 2
        /// otherwise, or throws when exiting is disabled.
        /// </summary>
        protected internal void badUsage(String message) {
            if (!"".Equals(message)) {
                config.getLogger().error(message);
            }
            if (!showTime) {
                config.getLogger().info(config.getProductTitle());
            }
            config.getLogger().info("Usage: see http://www.weldelia.com/documentation/index.html#!schema-processing/commandline");
            config.getLogger().info("Format: " + CommandLineOptions.getCommandName(this) + " options");
            CommandLineOptions options = new CommandLineOptions();
            setPermittedOptions(options);
            config.getLogger().info("Options available:" + options.displayPermittedOptions());
            config.getLogger().info("Use -XYZ:? for details of option XYZ");
            if (allowExit) {
                if ("".Equals(message)) {
                    Saxon.Ejava.lang.System.exit(0);
                } else {
                    Saxon.Ejava.lang.System.exit(2);
                }
            } else {
                throw new Exception(message);
            }
        }

    }

}
