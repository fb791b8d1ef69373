/*
 * Compiles an XSLT stylesheet, found as a platform resource, once at construction, then runs it
 * over schema document input so that the output is built as a linked tree whose elements come from
 * a SchemaNodeFactory. The compiled stylesheet is held in one field and reused by each transform
 * call, and each call gets its own controller. Compile and transform failures both surface as
 * SchemaException.
 */
using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej;
using Saxon.Hej.@event;

namespace Saxon.Eej.ee.schema.sdoc;

public class SchemaDocumentTransformer {

    private PreparedStylesheet pss;

    public SchemaDocumentTransformer(Configuration config, string filename) {
        compileStylesheet(config, filename);
    }

    private void compileStylesheet(Configuration config, string filename)  {
        try {
            Stream source = Version.platform.locateResource(filename, new List<string>());
            StreamSource ss = new StreamSource(source, filename);
            CompilerInfo info = config.getDefaultXsltCompilerInfo();
            // If compilation throws, the SchemaException leaves the constructor, so no instance
            // exists without a compiled stylesheet.
            pss = Compilation.compileSingletonPackage(config, info, ss);
        } catch (XPathException e) {
            throw new SchemaException(e);
        }
    }

    public TreeInfo transform(SchemaCompiler compiler, PipelineConfiguration pipe, SchemaElement referrer, NodeInfo input, GlobalParameterSet @params) {
        try {
            XsltController controller = pss.newController();
            controller.initializeController(@params);
            LinkedTreeBuilder builder = new LinkedTreeBuilder(pipe);
            // The factory makes the builder create schema element nodes bound to this compiler and
            // referrer, not plain linked-tree elements.
            builder.setNodeFactory(new SchemaNodeFactory(compiler, pipe, referrer));
            controller.setBaseOutputURI(input.getSystemId());
            controller.setGlobalContextItem(input);
            // Results pass through TreeReceiver into the builder, whose root node is returned
            // next.
            controller.applyTemplates(input, new TreeReceiver(builder));
            return builder.getCurrentRoot().getTreeInfo();
        } catch (TransformerException e) {
            throw new SchemaException(e);
        }
    }
}
