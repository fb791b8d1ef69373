using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;
using Saxon.Impl.Helpers;
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.sdoc
{
    /// <summary>
    /// A xs:schema element in an XML Schema component. This is used to represent all xs:schema elements in an
    /// XML Schema document; whereas the SchemaElement class is used to represent the xs:schema element for a
    /// new target namespace in a no-single-namespace schema
    /// </summary>
    public class XSDSchema : SchemaElement
    {

        private SingleNamespaceSchema schema;
        private SchemaCompiler compiler;
        private int errorCount;
        private Executable executable;

        /// <summary>
        /// Null for the top-level document. Otherwise it decides whether a target namespace must
        /// match the referrer's, or whether an absent one is inherited as a chameleon.
        /// </summary>
        private SchemaElement referrer;      // the xs:include or xs:redefine element that brought us here, if not the top-level

        private string attributeFormDefault;                          // null means not specified until validation time
        private int blockDefault;
        private string elementFormDefault;
        private int finalDefault;
        private string targetNamespace;                               // null means not specified until validation time
        private bool chameleon;
        private ISet<string> importedNamespaces;

        private Wildcard openContentWildcard;
        private string openContentMode;
        private bool openContentAppliesToEmpty;
        private readonly Dictionary<StructuredQName, GlobalParam> @params = new Dictionary<StructuredQName, GlobalParam>();
        private StructuredQName defaultAttributeGroup;
        private AttributeGroupReference defaultAttributeGroupReference;
        /// <summary>
        /// "##local" is the default. Any other value is rejected under XSD 1.0 in validate.
        /// </summary>
        private string xpathDefaultNamespace = "##local";
        private readonly ISet<string> saxonExtensionEnabled = new HashSet<string>();

        /// <summary>
        /// No-arg constructor
        /// </summary>

        public XSDSchema() : base()
        {
        }

        /**
         * Get the compiled representation of the schema
         * @return the resulting schema implementation object
         */

        public override SingleNamespaceSchema getSchema()
        {
            return this.schema;
        }

        /// <summary>
        /// Get the underlying executable 
        /// </summary>
        /// <returns></returns>
        public Executable getExecutable()
        {
            return executable;
        }


        /// <summary>
        /// Get the enabled supplementary Saxon extensions
        /// </summary>
        /// <returns></returns>
        public ISet<string> getAllowedExtensions()
        {
            return saxonExtensionEnabled;
        }

        /// <summary>
        /// Set the SchemaTree to which this XSDSchema belongs
        /// </summary>
        /// <param name="schema">the schema</param>
        public void setSchema(SingleNamespaceSchema schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Set the SchemaCompiler used to build this XSDSchema
        /// </summary>
        /// <param name="manager">the schema compiler (used to process import and include)</param>
        public void setSchemaCompiler(SchemaCompiler manager)
        {
            compiler = manager;
        }

        /// <summary>
        /// Get the SchemaCompiler used to build this XSDSchema
        /// </summary>

        public SchemaCompiler getSchemaCompiler()
        {
            return compiler;
        }

        /// <summary>
        /// Set the element that caused this schema document to be read, for example
        /// the xs:include declaration that brought this XSDSchema into being
        /// </summary>
        /// <param name="referrer">the XSDSchema element that caused this one to be needed</param>
        public void setReferrer(SchemaElement referrer)
        {
            this.referrer = referrer;
        }

        /// <summary>
        /// Ask whether this is a chameleon schema
        /// </summary>
        /// <returns>true if this is a chameleon schema. This means a schema that was included
        /// or redefined by a schema document with a different target namespace, and that did
        /// not (itself) specify a target namespace and hence adopted the target namespace
        /// of its actual parent.</returns>

        public bool isChameleon()
        {
            return chameleon;
        }

        /// <summary>
        /// Child-order table for xs:schema. States 0 and 2 accept the leading section: includes,
        /// imports, redefines and overrides go to state 2, defaultOpenContent goes to state 3, and
        /// a component goes to state 1. States 1, 3, 4 and 5 accept only components and
        /// annotations, so nothing from the leading section can appear after a component.
        /// Annotations loop in 1→4 and 3→5.
        /// </summary>
        static private readonly int[] state0terms = {
    StandardNames.XS_OVERRIDE,
    StandardNames.XS_IMPORT,
    StandardNames.XS_DEFAULT_OPEN_CONTENT,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_ANNOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_INCLUDE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ELEMENT,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_GROUP,
    StandardNames.XS_REDEFINE
};
        /// <summary>
        /// The targets are matched by position to state0terms. For example, the third entry, 3, is
        /// the target for XS_DEFAULT_OPEN_CONTENT.
        /// </summary>
        static private readonly int[] state0targets = { 2, 2, 3, 1, 2, 1, 1, 2, 1, 1, 1, 1, 2 };

        static private readonly int[] state1terms = {
    StandardNames.XS_ELEMENT,
    StandardNames.XS_GROUP,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_ANNOTATION
};
        static private readonly int[] state1targets = { 1, 1, 1, 1, 1, 1, 1, 4 };

        static private readonly int[] state2terms = {
    StandardNames.XS_OVERRIDE,
    StandardNames.XS_IMPORT,
    StandardNames.XS_DEFAULT_OPEN_CONTENT,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_ANNOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_INCLUDE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ELEMENT,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_GROUP,
    StandardNames.XS_REDEFINE
};
        static private readonly int[] state2targets = { 2, 2, 3, 1, 2, 1, 1, 2, 1, 1, 1, 1, 2 };

        static private readonly int[] state3terms = {
    StandardNames.XS_ELEMENT,
    StandardNames.XS_GROUP,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_ANNOTATION
};
        /// <summary>
        /// An annotation that directly follows defaultOpenContent goes to state 5. Any component
        /// from there goes back to state 1.
        /// </summary>
        static private readonly int[] state3targets = { 1, 1, 1, 1, 1, 1, 1, 5 };

        static private readonly int[] state4terms = {
    StandardNames.XS_ELEMENT,
    StandardNames.XS_GROUP,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_ANNOTATION
};
        static private readonly int[] state4targets = { 1, 1, 1, 1, 1, 1, 1, 4 };

        static private readonly int[] state5terms = {
    StandardNames.XS_ELEMENT,
    StandardNames.XS_GROUP,
    StandardNames.XS_SIMPLE_TYPE,
    StandardNames.XS_COMPLEX_TYPE,
    StandardNames.XS_NOTATION,
    StandardNames.XS_ATTRIBUTE_GROUP,
    StandardNames.XS_ATTRIBUTE,
    StandardNames.XS_ANNOTATION
};
        static private readonly int[] state5targets = { 1, 1, 1, 1, 1, 1, 1, 5 };

        static private readonly int[][] stateTerms =
            { state0terms, state1terms, state2terms, state3terms, state4terms, state5terms };
        static private readonly int[][] stateTargets =
            { state0targets, state1targets, state2targets, state3targets, state4targets, state5targets };

        protected internal override void prepareAttributes()
        {
            Configuration config = getConfiguration();
            executable = new Executable(config);
            AttributeMap atts = attributes();
            string[] attNames = { "attributeFormDefault", "blockDefault", "defaultAttributes", "elementFormDefault",
                    "finalDefault", "id", "targetNamespace",
                    "version", "xpathDefaultNamespace" };
            allowAttributes(atts, attNames);

            // we do the target namespace first, because the namespace fixup mechanism depends on it
            string tns = atts.getValue("", "targetNamespace");
            // targetNamespace="" is reported as an error and then treated as if the attribute were
            // absent.
            if (tns != null && tns.Length == 0)
            {
                error("The zero-length string is not a legal namespace URI");
                tns = null;
            }

            if (tns != null)
            {
                // An included or redefined document may state a namespace only if it is the same
                // as its parent's. xs:override is not listed here, because XSDOverride does its
                // own namespace check.
                if ((referrer is XSDInclude)
                        || (referrer is XSDRedefine))
                {
                    if (!referrer.getXSDSchema().getTargetNamespace().Equals(tns))
                    {
                        error("The target namespace of the included schema must be the same as the target namespace of the including schema");
                        // Returns before any other attribute is read, so the form, block and final
                        // defaults keep their unset values for this document.
                        return;
                    }
                }

                this.schema.setTargetNamespace(tns);
                ((EnterpriseConfiguration)config).addSurrogateSchema(tns);
                targetNamespace = tns;
            }
            else if (referrer is XSDInclude || referrer is XSDRedefine || referrer is XSDOverride)
            {
                targetNamespace = referrer.getXSDSchema().getTargetNamespace();
                this.chameleon = true;
            }
            else {
                // For a top-level document with no namespace, "" is stored. Because this is not
                // null, getTargetNamespace does not read the attribute again.
                targetNamespace = "";
                ((EnterpriseConfiguration)config).addSurrogateSchema("");
            }

            // Extension names come from a whitespace-separated list in an attribute in the Saxon
            // namespace; a name given twice collapses in the set.
            string values = atts.getValue("http://saxon.sf.net/", "extensions");
            if (values != null)
            {
                Saxon.Ejava.util.StringTokenizer st = new Saxon.Ejava.util.StringTokenizer(values, " \t\n\r");
                while (st.hasMoreTokens())
                {
                    string name = st.nextToken();
                    saxonExtensionEnabled.Add(name);
                }
            }

            processId();

            string fv = atts.getValue("", "attributeFormDefault");
            if (fv != null)
            {
                if (fv.Equals("qualified") || fv.Equals("unqualified"))
                {
                    setAttributeFormDefault(fv);
                }
                else
                {
                    invalidAttributeValue("attributeFormDefault", fv, "Must be 'qualified' or 'unqualified'");
                }
            }

            fv = atts.getValue("", "defaultAttributes");
            if (fv != null)
            {
                try
                {
                    // First attempt at resolving defaultAttributes; validate resolves it again
                    // later, with a different mode argument.
                    defaultAttributeGroup = getComponentName(fv, 3);
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                }
            }

            fv = atts.getValue("", "elementFormDefault");
            if (fv != null)
            {
                if (fv.Equals("qualified") || fv.Equals("unqualified"))
                {
                    setElementFormDefault(fv);
                }
                else
                {
                    invalidAttributeValue("elementFormDefault", fv, "Must be 'qualified' or 'unqualified'");
                }
            }

            fv = atts.getValue("", "blockDefault");
            if (fv != null)
            {
                // The last argument to parseFinalOrBlock is passed through as shown; blockDefault
                // and finalDefault use different values.
                int b2 = parseFinalOrBlock("blockDefault", fv, 19);
                setBlockDefault(b2);
            }

            fv = atts.getValue("", "finalDefault");
            if (fv != null)
            {
                int f2 = parseFinalOrBlock("finalDefault", fv, 15);
                setFinalDefault(f2);
            }

            fv = atts.getValue("", "xpathDefaultNamespace");
            if (fv != null)
            {
                xpathDefaultNamespace = fv;
            }


        }

        /// <summary>
        /// Determine if this schema document is permitted to import a given namespace
        /// </summary>
        /// <param name="uri">the namespace URI</param>
        /// <returns>true if this schema document is allowed to import components from the given namespace</returns>
        public bool isImportedNamespace(string uri)
        {
            // The set is built lazily on the first call. When implicit schema imports are enabled,
            // every namespace is allowed and the set is never built.
            if (importedNamespaces == null)
            {
                if (this.getConfiguration().getBooleanProperty(Saxon.Hej.lib.Feature<bool>.IMPLICIT_SCHEMA_IMPORTS))
                {
                    return true;
                }
                importedNamespaces = new HashSet<string>(10);
                foreach (NodeInfo child in children())
                {
                    if (child is XSDImport)
                    {
                        string ins = ((XSDImport)child).getTargetNamespace();
                        importedNamespaces.Add(ins);
                    }
                }
            }
            return importedNamespaces.Contains(uri);
        }

        public override void validate(SchemaCompiler compiler)
        {
            if (compiler.getLanguageVersion() == 10)
            {
                if (!xpathDefaultNamespace.Equals(NAMESPACE_LOCAL))
                {
                    error("The xpathDefaultNamespace attribute requires XSD 1.1 to be enabled");
                }
                if (defaultAttributeGroup != null)
                {
                    error("The defaultAttributes attribute requires XSD 1.1 to be enabled");
                }
            }
            checkContentModel(stateTerms, stateTargets, false);

            // The QName is resolved again at validation time, so a reference that failed the first
            // time is reported against the final state of the document.
            if (defaultAttributeGroup != null)
            {
                // Try again, in case an invalid QName was used in a forward reference
                string ref0 = getAttributeValue("", "defaultAttributes");
                try
                {
                    defaultAttributeGroup = getComponentName(ref0, 0);
                }
                catch (SchemaException err)
                {
                    error(err.Message);
                }
            }
        }

        protected internal override void validateChildren(SchemaCompiler compiler)
        {
            // process the xs:defaultOpenContent declaration
            foreach (NodeInfo child in children(NodeSelector.of(
                    (NodeInfo c) => { return c is XSDDefaultOpenContent; })))
            {
                ((SchemaElement)child).validateSubtree(compiler);
            }

            foreach (NodeInfo child in children())
            {
                if (child is SchemaElement && !(child is XSDDefaultOpenContent))
                {
                    ((SchemaElement)child).validateSubtree(compiler);
                }
            }
        }

        protected internal override bool isFinalState(int state)
        {
            // the xs:schema element itself is always optional
            return state == 0 || state == 1 || state == 2 || state == 3 || state == 4 || state == 5;
        }

        /// <summary>
        /// For each element, do further validation that was deferred until the schema was
        /// fully loaded. Also inserts the elements into the schema.
        /// </summary>
        /// <param name="compiler"></param>
        /// <exception cref="SchemaException"></exception>
        public override void postValidate(SchemaCompiler compiler)
        {
            // Merges this document's own components, in document order, with the schemas brought
            // in by include, import and redefine. A component whose name is already present is
            // reported as a duplicate.
            foreach (NodeInfo child in children())
            {
                switch (child.getFingerprint())
                {
                    case StandardNames.XS_ATTRIBUTE:
                        AttributeDecl ad = ((XSDAttribute)child).getAttributeDeclaration();
                        if (ad != null)
                        {
                            AttributeDecl existing = this.schema.getAttributeDecl(ad.getComponentName());
                            if (existing != null)
                            {
                                // The duplicate is reported but there is no continue, so the new
                                // declaration is still added, as happens for elements but not for
                                // groups or types.
                                duplicate("attribute declaration", ad.getDisplayName());
                            }
                            this.schema.addAttributeDecl(ad);
                        }
                        break;
                    case StandardNames.XS_ATTRIBUTE_GROUP:
                        AttributeGroupDecl agd = ((XSDAttributeGroup)child).getAttributeGroupDecl();
                        if (agd != null)
                        {
                            if (this.schema.getAttributeGroup(agd.getAttributeGroupName()) != null)
                            {
                                duplicate("attribute group", agd.getDisplayName());
                                continue;
                            }
                            this.schema.addAttributeGroup(agd);
                        }
                        break;
                    case StandardNames.XS_COMPLEX_TYPE:
                        UserComplexType ct = ((XSDComplexType)child).getComplexType();
                        int f = ct.getFingerprint();
                        // A name clash counts as a duplicate only when the fingerprint is above
                        // 1023, so types with lower fingerprints are always added.
                        if (this.schema.getSchemaType(ct.getTypeName()) != null &&
                                f > 1023)
                        {
                            duplicate("complex type", ct.getName());
                            continue;
                        }
                        this.schema.addType(ct);
                        break;
                    case StandardNames.XS_SIMPLE_TYPE:
                        SimpleTypeDefinition st;
                        try
                        {
                            st = ((XSDSimpleType)child).getSimpleTypeDefinition();
                        }
                        catch (SchemaException err)
                        {
                            // A simple-type failure stops postValidate, so no later child is
                            // merged.
                            error(err.Message);
                            return;
                        }
                        int f2 = st.getFingerprint();
                        if (this.schema.getSchemaType(st.getTypeName()) != null &&
                                f2 > 1023)
                        {
                            duplicate("simple type", st.getDisplayName());
                            continue;
                        }
                        this.schema.addType(st);
                        break;
                    case StandardNames.XS_ELEMENT:
                        ElementDecl ed = ((XSDElement)child).getElementDeclaration();
                        string name = ed.getName();
                        if (this.schema.getElementDecl(ed.getComponentName()) != null)
                        {
                            duplicate("element declaration", name);
                        }
                        // In the case of the same name being used for different element declarations,
                        // which to keep will be resolved in SchemaIndex#getElement
                        this.schema.addElementDecl(ed);
                        break;
                    case StandardNames.XS_GROUP:
                        ModelGroupDefinition md = ((XSDGroup)child).getGroupDeclaration();
                        string gname = md.getName();
                        // An xs:group without a name is skipped and never added.
                        if (gname == null)
                        {  // xs:group ref=?
                            continue;
                        }
                        if (this.schema.getGroup(md.getModelGroupName()) != null)
                        {
                            duplicate("group", gname);
                            continue;
                        }
                        this.schema.addGroup(md);
                        break;
                    case StandardNames.XS_NOTATION:
                        Notation no = ((XSDNotation)child).getNotation();
                        if (this.schema.getNotation(no.getNotationName()) != null)
                        {
                            duplicate("notation", no.getNotationName().getDisplayName());
                            continue;
                        }
                        this.schema.addNotation(no);
                        break;
                    case StandardNames.XS_INCLUDE:
                        PreparedSchema thisIncludeSchema = ((XSDInclude)child).getIncludedSchema();
                        if (thisIncludeSchema == null)
                        {
                            continue;
                        }
                        // Check for duplicates ...
                        if (compiler.getErrorCount() > 0)
                        {
                            ((XSDInclude)child).error("Errors were found in the included schema document");
                            continue;
                        }
                        thisIncludeSchema.copyTo(this.schema, compiler);
                        // Any error at all after the copy is attributed to this include, including
                        // errors that were present before.
                        if (compiler.getErrorCount() > 0)
                        {
                            ((XSDInclude)child).error("The included schema document resulted in conflicting components");
                        }
                        break;
                    case StandardNames.XS_IMPORT:
                        PreparedSchema thisImportSchema = ((XSDImport)child).getImportedSchema();
                        if (thisImportSchema == null)
                        {
                            continue;
                        }
                        // Check for duplicates ...
                        thisImportSchema.copyTo(this.schema, compiler);
                        if (compiler.getErrorCount() > 0)
                        {
                            ((XSDImport)child).error("The imported schema document resulted in conflicting components");
                        }
                        break;
                    case StandardNames.XS_REDEFINE:
                        PreparedSchema thisRedefineSchema = ((XSDRedefine)child).getRedefinedSchema();
                        if (thisRedefineSchema != null)
                        {
                            // Check for duplicates ...
                            thisRedefineSchema.copyTo(this.schema, compiler);
                            if (compiler.getErrorCount() > 0)
                            {
                                ((XSDRedefine)child).error("The redefined schema document resulted in conflicting components");
                            }
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Get the target namespace of the schema document
        /// </summary>
        /// <returns>targetNamespace the target namespace of the schema document, or a zero-length
        /// string if none is specified</returns>
        public string getTargetNamespace()
        {
            // Normally set in prepareAttributes. If it is still null, it is read from the
            // attribute, with an absent attribute giving "".
            if (targetNamespace == null)
            {
                string ns = getAttributeValue("", "targetNamespace");
                targetNamespace = ns == null ? "" : ns;
            }
            return targetNamespace;
        }

        /// <summary>
        /// Get the attributeFormDefault
        /// </summary>
        /// <returns>"qualified" or "unqualified" or null</returns>
        public string getAttributeFormDefault()
        {
            return attributeFormDefault;
        }

        /// <summary>
        /// Get the blockDefault property
        /// </summary>
        /// <returns>the default value of the block attribute for items in this schema</returns>
        public int getBlockDefault()
        {
            return blockDefault;
        }

        /// <summary>
        /// Get the elementFormDefault attribute
        /// </summary>
        /// <returns>"qualified" or "unqualified" or null</returns>
        public string getElementFormDefault()
        {
            return elementFormDefault;
        }

        /// <summary>
        /// Get the final property
        /// </summary>
        /// <returns>the final value for this schema</returns>
        public int getFinalDefault()
        {
            return finalDefault;
        }

        /// <summary>
        /// Get the default open content wildcard for this schema (XSD 1.1)
        /// </summary>
        /// <returns>the open content wildcard, or null if none is specified</returns>

        public Wildcard getDefaultOpenContentWildcard()
        {
            return openContentWildcard;
        }

        /// <summary>
        /// Get the default open content mode for this schema (XSD 1.1)
        /// </summary>
        /// <returns>the default open content "mode" - normally interleave</returns>

        public string getDefaultOpenContentMode()
        {
            return openContentMode;
        }

        /// <summary>
        /// Ask whether the default open content model is to be applied to empty complex types
        /// </summary>
        /// <returns>true if applies to empty complex types</returns>
        public bool defaultOpenContentAppliesToEmpty()
        {
            return openContentAppliesToEmpty;
        }

        /// <summary>
        /// Set the attributeFormDefault property
        /// </summary>
        /// <param name="attributeFormDefault">the attributeFormDefault to set</param>
        public void setAttributeFormDefault(string attributeFormDefault)
        {
            this.attributeFormDefault = attributeFormDefault;
        }

        /// <summary>
        /// Set the blockDefault property
        /// </summary>
        /// <param name="value">the blockDefault to set</param>
        public void setBlockDefault(int value)
        {
            this.blockDefault = value;
        }

        /// <summary>
        /// Set the elementFormDefault property
        /// </summary>
        /// <param name="elementFormDefault">the elementFormDefault to set</param>
        public void setElementFormDefault(string elementFormDefault)
        {
            this.elementFormDefault = elementFormDefault;
        }

        /// <summary>
        /// Set the finalDefault property
        /// </summary>
        /// <param name="value">the finalDefault to set</param>
        public void setFinalDefault(int value)
        {
            this.finalDefault = value;
        }

        /// <summary>
        /// Set the default open content properties
        /// </summary>
        /// <param name="wildcard">the open content wildcard</param>
        /// <param name="mode">the open content mode: "interleave" or "suffix"</param>
        /// <param name="appliesToEmpty">true if applies to empty content</param>

        public void setDefaultOpenContent(Wildcard wildcard, string mode, bool appliesToEmpty)
        {
            this.openContentWildcard = wildcard;
            this.openContentMode = mode;
            this.openContentAppliesToEmpty = appliesToEmpty;
        }

        /// <summary>
        /// Get the value of xpathDefaultNamespace.
        /// </summary>
        /// <returns>"##local" or "##defaultNamespace" or "##targetNamespace" or a
        /// namespace URI</returns>
        public string getXPathDefaultNamespace()
        {
            return xpathDefaultNamespace;
        }

        /**
         * Get the attribute group defined as the schema's default attributes.
         *
         * @return the AttributeGroup if found, otherwise null.
         */
        public AttributeGroupReference getDefaultAttributeGroupReference()
        {
            if (defaultAttributeGroupReference != null)
            {
                return defaultAttributeGroupReference;
            }

            if (defaultAttributeGroup == null)
            {
                return null;
            }

            defaultAttributeGroupReference = new AttributeGroupReference((EnterpriseConfiguration)getConfiguration(), defaultAttributeGroup);
            return defaultAttributeGroupReference;
        }

        /// <summary>
        /// Get the number of errors found in the schema
        /// </summary>
        /// <returns>the number of errors found</returns>
        public int getErrorCount()
        {
            return errorCount;
        }

        /// <summary>
        /// Say that another fatal error was found in this schema. 
        /// </summary>
        public void incrementErrorCount()
        {
            errorCount++;
        }

        /// <summary>
        /// Add a global parameter
        /// </summary>
        /// <param name="param">the param (as a GlobalParam object; it might be global or local)</param>
        public void addGlobalParam(GlobalParam param)
        {
            // Duplicates are detected through the return value of Put, which means the second
            // parameter has already replaced the first in the map when the error is reported.
            if (MapUtils.Put(@params, param.getVariableQName(), param) != null)
            {
                error("Duplicate declaration of parameter " + param.getVariableQName().getEQName());
                return;
            }
        }

        /// <summary>
        /// Get the value of a global parameter
        /// </summary>
        /// <param name="name">the name of the required parameter</param>
        /// <returns>the XPath expression to which the parameter is bound if there is such a parameter,
        /// or null if not</returns>
        public GlobalParam getGlobalParam(StructuredQName name)
        {
            return MapUtils.Get(@params, name);
        }

        /// <summary>
        /// Get all the global parameters in the schema
        /// </summary>
        /// <returns>the set of parameters defined globally in the schema</returns>
        public ICollection<GlobalParam> getGlobalParams()
        {
            return @params.Values;
        }
    }

}
