/*
 * Finds and loads schema documents. getSource and getSources resolve schemaLocation URIs through
 * the compiler's own resolver first, and fall back to a standard resolver when that gives nothing.
 * buildSchemaDocument sends the source through a valve. The valve either passes events along a
 * chain that strips comments, applies version control and strips whitespace into a linked tree
 * built by SchemaNodeFactory, or diverts them to a tiny tree builder. read builds the document,
 * returns the diverted compiled form as it is, and otherwise requires an xs:schema root. It then
 * processes the root's attributes, validates the subtree, marks the document as read and fails if
 * any errors were counted.
 */
using System;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Saxon.Hej.pattern;
using Sender = Saxon.Hej.@event.Sender;
using Stripper = Saxon.Hej.@event.Stripper;
using Loc = Saxon.Hej.expr.parser.Loc;
using Configuration = Saxon.Hej.Configuration;
using Type = Saxon.Hej.type.Type;
using UnsupportedOperationException = Saxon.Ejava.lang.UnsupportedOperationException;
using Saxon.Eej.ee.config;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// A private constructor on an abstract class leaves only the static methods usable.
    /// </summary>
    public abstract class SchemaReader
    {

        private SchemaReader()
        {
        }

        /// <summary>
        /// The standard resolver is used when there is no user resolver, when it returns null, or
        /// when it returns a single null entry. The result is null when the array is empty or its
        /// first entry is null. If the user resolver returns [s1, s2], an
        /// UnsupportedOperationException is thrown, and this exception is not wrapped.
        /// </summary>
        public static Source? getSource(string baseURI, string relativeURI, SchemaCompiler compiler, string targetNamespace)
        {
            try
            {
                String[] relative = new String[] { relativeURI };
                Source?[] sources = null;
                SchemaURIResolver? resolver = compiler.getSchemaURIResolver();
                if (resolver != null)
                {
                    sources = resolver.resolve(targetNamespace, baseURI, relative);
                }
                if (sources == null || (sources.Length == 1 && sources[0] == null))
                {
                    resolver = new StandardSchemaResolver(compiler.getConfiguration());
                    sources = resolver.resolve(targetNamespace, baseURI, relative);
                }
                if (sources.Length == 0 || sources[0] == null)
                {
                    return null;
                }
                else if (sources.Length == 1)
                {
                    return sources[0];
                }
                else
                {
                    throw new UnsupportedOperationException(
                            "SchemaURIResolver is currently restricted to return one source for each schemaLocation");
                }
            }
            catch (XPathException err)
            {
                throw new SchemaException(err);
            }
        }

        /// <summary>
        /// Unlike getSource, the fallback happens only when the user resolver is absent or returns
        /// null. The array is returned as resolved, with one entry per relative URI, and nulls are
        /// not filtered out.
        /// </summary>
        public static Source[] getSources(string baseURI, string[] relativeURIs, SchemaCompiler compiler, string targetNamespace)
        {
            try
            {
                Source?[]? sources = compiler.getSchemaURIResolver()?.resolve(targetNamespace, baseURI, relativeURIs);
                if (sources == null)
                {
                    sources = new StandardSchemaResolver(compiler.getConfiguration())
                    .resolve(targetNamespace, baseURI, relativeURIs);
                }
                return sources;
            }
            catch (XPathException err)
            {
                throw new SchemaException(err);
            }
        }

        public static SchemaDocument read(Source source, SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement? referrer)
        {

            bool timing = pipe.getConfiguration().isTiming();
            string name = source.getSystemId();
            // The placeholder name is used only in log messages. The error locator, setBeingRead
            // and markAsRead still receive the raw system id.
            if (name == null)
            {
                name = "(unknown URI)";
            }
            if (timing)
            {
                pipe.getConfiguration().getLogger().info("Loading schema document " + name);
            }
            SchemaDocument schemaDoc = buildSchemaDocument(source, compiler, pipe, referrer);
            // This is the first element child of the document node. buildSchemaDocument has
            // already thrown if there is none.
            NodeInfo topElement = schemaDoc.getDocument().getRootNode()
                .iterateAxis(AxisInfo.CHILD, NodeKindTest.makeNodeKindTest(Type.ELEMENT)).next();
            // A document in the compiled-schema namespace is returned without attribute
            // processing, validation or registration with the compiler.
            if (topElement.getURI().Equals("http://ns.weldelia.com/schema-component-model"))
            {
                if (timing)
                {
                    pipe.getConfiguration().getLogger().info("Loaded compiled schema document " + name);
                }
                return schemaDoc;
            }
            // For example, a top-level xs:element, or an UnknownElement made for an unrecognised
            // name, is reported to the pipeline's error reporter and then thrown.
            if (!(topElement is XSDSchema))
            {
                SchemaException err = new SchemaException("Outermost element of schema document must be xs:schema");
                Loc loc = new Loc(source.getSystemId(), topElement == null ? 1 : topElement.getLineNumber(), -1);
                err.setLocator(loc);
                pipe.getErrorReporter().report(new XmlProcessingException(err));
                throw err;
            }
            // The compiler receives the pipeline and the document being read before the root's
            // attributes are processed and its subtree validated. The document is marked as read
            // with its XSDSchema even when errors were found.
            compiler.setPipelineConfiguration(pipe);
            compiler.setBeingRead(source.getSystemId());
            ((XSDSchema)topElement).processAllAttributes();
            ((XSDSchema)topElement).validateSubtree(compiler);
            compiler.markAsRead(source.getSystemId(), (XSDSchema)topElement);

            // Errors are counted rather than thrown during validation. One error gives "One error
            // was found…", and three give "3 errors were found…".
            int errors = ((XSDSchema)topElement).getErrorCount();
            if (errors > 0)
            {
                throw new SchemaException((errors == 1 ? "One error was" : errors + " errors were") + " found while processing the schema");
            }
            if (timing)
            {
                pipe.getConfiguration().getLogger().info("Finished loading schema document " + source.getSystemId());
            }

            return schemaDoc;


        }

        /// <summary>
        /// Returns a SchemaDocument wrapping either the tiny tree, when the valve diverted the
        /// events, or the linked tree built with a fresh SchemaNodeFactory.
        /// </summary>
        public static SchemaDocument buildSchemaDocument(Source source, SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement? referrer)
        {

            SchemaNodeFactory nodeFactory = new SchemaNodeFactory(compiler, pipe, referrer);
            LinkedTreeBuilder builder = new LinkedTreeBuilder(pipe);
            builder.setSystemId(source.getSystemId());
            builder.setNodeFactory(nodeFactory);
            builder.setLineNumbering(true);

            // Strip away comments and whitespace text nodes.
            // The comment stripping is for efficiency; the white space stripping is because
            // XML Schema is defined to ignore whitespace-only text nodes as if they are
            // insignificant (though XSD-M changes this).
            Stripper stripper = new Stripper(AllElementsSpaceStrippingRule.getInstance(), builder);
            // Events pass through the comment stripper first, then the version-control filter,
            // then whitespace stripping, and finally reach the linked-tree builder.
            CommentStripper commentStripper = new CommentStripper(
                    new VersionControlFilter(compiler, stripper));

            TinyBuilder treeBuilder;

            Valve valve;

            TreeInfo? info;

            // When the source is already a node, the builder takes the node's base URI if it
            // differs from the system id. A LocationCopier is registered so that each copied
            // element node is passed to notifyElementNode.
            if (source is NodeInfo)
            {
                string baseURI = ((NodeInfo)source).getBaseURI();
                if (!baseURI.Equals(source.getSystemId()))
                {
                    builder.setSystemId(baseURI);
                }
                LocationCopier copier = new LocationCopier(((NodeInfo)source).getNodeKind() == Type.DOCUMENT, baseURI);
                pipe.setCopyInformee(element => copier.notifyElementNode(element));
            }

            treeBuilder = new TinyBuilder(pipe);

            treeBuilder.setSystemId(source.getSystemId());
            // The valve sends events to treeBuilder when it diverts them, and to the
            // comment-stripping chain otherwise. wasDiverted later reports which route was taken.
            valve = new Valve("http://ns.weldelia.com/schema-component-model", commentStripper, treeBuilder);
            Configuration config = pipe.getConfiguration();
            // The parse options are a copy, so the configuration's own options stay unchanged.
            // PRESERVE mode stops the schema document itself from being schema-validated while it
            // is parsed.
            ParseOptions options = new ParseOptions(config.getParseOptions());
            options.setSchemaValidationMode(Validation.PRESERVE);
            options.setErrorReporter(compiler.getErrorReporter());

            try
            {
                
                // The head of the linked-tree chain needs the pipeline configuration before any
                // events are sent.
                commentStripper.setPipelineConfiguration(pipe);
                sendSchemaSource(source, compiler, pipe, valve, config, options);
                if (valve.wasDiverted())
                {
                    info = treeBuilder.getTree();
                }
                else
                {
                    info = builder.getCurrentRoot().getTreeInfo();
                }
                // The tree is taken before reset, so resetting the builder does not lose it.
                builder.reset();
            }
            catch (XPathException err) {
                // The underlying cause decides the error. A SchemaException cause is rethrown
                // unchanged, any other cause is wrapped, and without a cause the XPathException
                // itself is wrapped.
                Exception? xerr = err.getException();
                if (xerr != null) {
                    if (isSAXException(xerr)) {
                        // it is an error in the XML, but not in the control instructions: do not prefix the message
                        throw new SchemaException("Failed to parse schema document");
                    }
                    if (xerr is SchemaException) {
                        throw (SchemaException) xerr;
                    }
                    throw new SchemaException(xerr);

                }
                throw new SchemaException(err);
            }
            finally {
                // Runs on success and on failure, closing the source only when the options ask for
                // it.
                if (options.isPleaseCloseAfterUse()) {
                    ParseOptions.close(source);
                }
            }

            // A document whose only content was stripped, for example comments, has no element
            // child and is rejected here.
            NodeInfo? root = info.getRootNode().iterateAxis(AxisInfo.CHILD, NodeKindTest.ELEMENT).next();
            if (root == null)
            {
                throw new SchemaException("Schema document is empty or absent");
            }

            return new SchemaDocument(info);
        }

        private static bool isSAXException(Exception e)
        {
            return false;
        }

        private static void sendSchemaSource(Source source, SchemaCompiler compiler, PipelineConfiguration pipe, Valve valve, Configuration config, ParseOptions options)
        {

            // Sender.send parses the source, or copies it when it is a node, into the valve using
            // the prepared options.
            Sender.send(source, valve, options);
        }



    }


}
