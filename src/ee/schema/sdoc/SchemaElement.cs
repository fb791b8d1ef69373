using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.linked;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.functions.registry;
using Saxon.Hej.str;
using Saxon.Hej.expr.instruct;
using String = System.String;

namespace Saxon.Eej.ee.schema.sdoc;

/// 
/// Abstract superclass for all other elements in the schema document
/// 
public abstract class SchemaElement : ElementImpl {
    /// 
    /// Option to use the in-scope setting for the default xmlns namespace
    /// 
    public const int USE_DEFAULT_NS = 0;
    /// 
    /// Option to require that a name has no prefix; it is taken to be in the schema
    /// target namespace.
    /// 
    public const int REQUIRE_TARGET_NS = 1;
    /// 
    /// Option to require that a name has no prefix; it is taken to be in no namespace.
    /// 
    public const int REQUIRE_NULL_NS = 2;
    /// 
    /// Option to attempt to use the current binding of the default xmlns namespace, but
    /// if this is not imported then assume the target namespace - useful for global
    /// elements.
    /// 
    public const int USE_DEFAULT_NS_WITHOUT_IMPORT = 3;
    ///
    /// Allow wildcards in a namespace attribute
    /// 
    protected internal const String NAMESPACE_ANY = "##any";
    /// 
    /// Allow wildcards in a namespace attribute to match no namespace
    /// 
    protected internal const String NAMESPACE_LOCAL = "##local";
    /// 
    /// Allow wildcards in a namespace attribute to match any namespace except the
    /// target namespace and no-namespace
    /// 
    protected internal const String NAMESPACE_OTHER = "##other";
    /// 
    /// Allow wildcards in a namespace attribute to match the schema target namespace
    /// 
    protected internal const String NAMESPACE_TARGET = "##targetNamespace";

    private SchemaNodeFactory factory;

    public SchemaElement() : base() {
    }

    /// 
    /// Validate and prepare the attributes of this element
    /// 
    /// if for example some attributes are disallowed in certain contexts
    protected internal abstract void prepareAttributes();

    /// 
    /// Determine whether this element is at the top level of the schema
    /// 
    /// <code>true</code> if the element is at the top level
    protected internal bool isTopLevel() {
        NodeInfo parent = (NodeImpl)getParent();
        return parent is XSDSchema || parent is XSDRedefine || parent is XSDOverride;
    }

    /// 
    /// Set the schema node factory. This is the factory used to create the tree of schema elements when
    /// reading an XSD document
    /// 
    /// the schema node factory
    public void setSchemaNodeFactory(SchemaNodeFactory factory) {
        this.factory = factory;
    }

    /// 
    /// Get the schema node factory. This is the factory used to create the tree of schema elements when
    /// reading an XSD document
    /// 
    /// the schema node factory
    public SchemaNodeFactory getSchemaNodeFactory() {
        return factory;
    }

    /// 
    /// Validate and prepare all the attributes on the element
    /// 
    /// if an error is found (this is a fatal error)
    public virtual void processAllAttributes() {
        prepareAttributes();
        // Attributes are prepared depth-first in document order, this element before its children.
        // Children that are not schema elements are skipped.
        foreach (NodeInfo kid in children(NodeSelector.of(x => x is SchemaElement))) {
            ((SchemaElement) kid).processAllAttributes();
        }
    }

    /// 
    /// Verify that all attributes used on the element are allowed
    /// 
    /// the attributes
    /// the attributes that are allowed; must be in alphabetical order
    /// if some attributes are not allowed for this element.
    public void allowAttributes(AttributeMap atts, String[] allowed) {
        // Only no-namespace attributes are checked against the list. Attributes in any namespace
        // other than the XML Schema namespace are accepted without a check.
        foreach (AttributeInfo att in atts) {
            NodeName attRef = att.getNodeName();
            if (attRef.hasURI("")) {
                // binarySearch needs allowed to be sorted in ordinal order. With an unsorted
                // array, a permitted attribute can be rejected.
                if (Arrays.binarySearch(allowed, attRef.getLocalPart()) < 0) {
                    error("Attribute " + Err.wrap(attRef.getLocalPart(), Err.ATTRIBUTE) +
                          " is not allowed on element " + Err.wrap(getDisplayName(), Err.ELEMENT));
                }
            } else if (attRef.hasURI(NamespaceConstant.SCHEMA)) {
                error("Attributes in the XML Schema namespace are not allowed");
            }
        }
    }

    /// 
    /// Throw an error if an attribute is required for this element
    /// 
    /// the attributes
    /// the name of the required attribute
    /// if the required attribute is missing.
    public void requireAttribute(AttributeMap atts, String required) {
        // Only a missing attribute (null) counts as absent, so an empty value satisfies the
        // requirement.
        if (atts.getValue("", required) == null) {
            missingAttribute(required);
        }
    }

    /// 
    /// Recursive walk through the schema document performing any second-level validation that is needed.
    /// 
    /// the schema compiler
    /// if a reportable schema error is found
    public virtual void validateSubtree(SchemaCompiler compiler) {
        // Order matters: text check, then this element, then its children, then postValidate,
        // which can rely on the children having been validated.
        checkNoTextNodes();
        this.validate(compiler);
        validateChildren(compiler);
        postValidate(compiler);
    }

    private void checkNoTextNodes() {
        // Character data is reported against the nearest preceding schema-element sibling, or this
        // element if there is none, so the location points close to the text.
        SchemaElement lastGoodElement = this;
        AxisIterator kids = children();
        while (true) {
            NodeInfo kid = (NodeInfo) kids.next();
            if (kid == null) {
                break;
            }
            if (kid is SchemaElement element) {
                lastGoodElement = element;
            }
            if (kid.getNodeKind() == Type.TEXT) {
                lastGoodElement.error("Character data is not allowed as a child of " + Err.wrap(getDisplayName()));
            }
        }
    }

    /// 
    /// Validate all the children of this element
    /// 
    /// the schema compiler
    /// if the XSD has any schema errors
    protected internal virtual void validateChildren(SchemaCompiler compiler) {
        foreach (NodeInfo kid in children(NodeSelector.of(x => x is SchemaElement))) {
            ((SchemaElement) kid).validateSubtree(compiler);
        }
    }

    /// 
    /// Validate an element (as distinct from validation of its descendants)
    /// 
    /// the schema compiler
    /// if the XSD has any schema errors
    public virtual void validate(SchemaCompiler compiler) {

    }

    /// 
    /// Do any additional validation that is dependent on the contents of child elements.
    /// 
    /// the schema compiler
    /// if the XSD has any schema errors
    public virtual void postValidate(SchemaCompiler compiler) {

    }

    /// 
    /// Get the containing XSDSchema element
    /// 
    /// the containing XSDSchema element
    public XSDSchema getXSDSchema() {
        // Starts at this node, so an XSDSchema returns itself. Reaching the root without one
        // throws.
        NodeInfo node = this;
        do {
            if (node is XSDSchema) {
                return (XSDSchema) node;
            }
            node = node.getParent();
        } while (node != null);
        throw new SchemaException("Node does not have an xs:schema ancestor");
    }

    /// 
    /// Get the schema that this element belongs to
    /// 
    /// the containing SchemaElement element
    public virtual SingleNamespaceSchema getSchema() {
        return getXSDSchema().getSchema();
    }

    /// 
    /// Get the containing complexType, for use (chiefly) when constraining a
    /// content model to be deterministic.
    /// 
    /// the nearest enclosing complexType element
    /// if there is no xs:complexType ancestor element
    protected internal UserComplexType getContainingComplexType() {
        // The search starts at the parent and climbs until it finds an xs:complexType element. It
        // throws if it runs out of ancestors.
        NodeInfo top = (NodeImpl) getParent();

        while (true) {
            if (top is XSDComplexType complexType) {
                return complexType.getComplexType();
            }
            if (top == null) {
                throw new SchemaException("Found " + Err.wrap(getDisplayName(), Err.ELEMENT) + " with no xs:complexType ancestor");
            }
            top = top.getParent();
        }
    }

    /// 
    /// Get the containing simpleType, for use when handling union types
    /// 
    /// the nearest enclosing simpleType element
    /// if there is no xs:simpleType ancestor element
    protected internal SimpleTypeDefinition getContainingSimpleType() {
        NodeInfo top = (NodeImpl) getParent();

        while (true) {
            if (top is XSDSimpleType simpleType) {
                return simpleType.getSimpleTypeDefinition();
            }
            if (top == null) {
                throw new SchemaException("Found " + Err.wrap(getDisplayName()) + " with no xs:simpleType ancestor");
            }
            top = top.getParent();
        }
    }

    /// 
    /// Create a namespace resolver for use when parsing XDM instance documents containing QNames.
    /// 
    /// the namespace resolver
    protected internal NamespaceResolver makeNamespaceContext() {
        return getAllNamespaces();
    }

    /// 
    /// Check whether a type is permitted to be used in a specification
    /// 
    /// the fingerprint of the name of the built-in type being checked
    /// the name to be used in a diagnostic message if the type is rejected
    /// the role in which the type is being used, to be used in a diagnostic message.
    public void checkPermittedType(int fp, String name, String role) {
        // These fingerprints fall into three groups: those that only draw a warning under XSD 1.0,
        // those that are always an error in this role, and those that are an error only under XSD
        // 1.0.
        if (fp == 634 || fp == 633) {
            if (getConfiguration().getXsdVersion() == Configuration.XSD10) {
                warning("Type " + name + " is recognized by Saxon but is not interoperable");
            }
        } else if (fp == StandardNames.XS_DATE_TIME_STAMP) {
            if (getConfiguration().getXsdVersion() == Configuration.XSD10) {
                error("Type xs:dateTimeStamp requires XSD 1.1 support to be enabled");
            }
        } else if (fp == 631 || fp == 630) {
            error("Type " + name + " cannot be used as " + role);
        } else if (fp == 632) {
            if (getConfiguration().getXsdVersion() == Configuration.XSD10) {
                error("Type xs:anyAtomicType requires XSD 1.1 support to be enabled");
            }
        }
    }

    /// 
    /// Parse a boolean attribute, accepting "true", "false", "1", or "0".
    /// 
    /// the name of the attribute (used in error messages).
    /// the value of the attribute
    /// The boolean value of the attribute (note, this has to be returned - it's not
    /// guaranteed to be set as an attribute on the element).
    /// If the attribute is invalid.
    public bool parseBooleanAttribute(String name, String value) {
        // The value is trimmed first, so " 1 " is true. The comparison is case-sensitive, so
        // "TRUE" is rejected.
        value = Whitespace.trim(value);
        if (value.Equals("true") || value.Equals("1")) {
            return true;
        }

        if (value.Equals("false") || value.Equals("0")) {
            return false;
        }

        // false is returned only if the error reporter lets processing continue after the report.
        invalidAttributeValue(name, value, "Must be true(1) or false(0)");
        return false;
    }

    /// 
    /// Report a schema error
    /// 
    /// the message for the schema validation exception
    protected internal void error(String err) {
        // The error count goes up even when no reporter is configured. In that case the string
        // form only counts the error and does not throw.
        ErrorReporter reporter = getSchemaNodeFactory().getPipelineConfiguration().getErrorReporter();
        try {
            getXSDSchema().incrementErrorCount();
        } catch (SchemaException exc) {
            throw new IllegalStateException("Schema document contains no xs:schema element. Problem occurred while reporting error: "
                                       + exc.Message);
        }
        XmlProcessingIncident se = new XmlProcessingIncident(err, "SXSQ0001", this);
        reporter?.report(se);
        // A reporter can ask for processing to stop by setting a termination message. That message
        // is turned into a SchemaException here.
        if (se.getTerminationMessage() != null) {
            throw new SchemaException(se.getTerminationMessage());
        }
    }

    /// 
    /// Report a schema exception
    /// 
    /// the schema validation exception
    protected internal void error(SchemaException exception) {
        ErrorReporter reporter = getSchemaNodeFactory().getPipelineConfiguration().getErrorReporter();
        try {
            getXSDSchema().incrementErrorCount();
        } catch (SchemaException e) {
            throw new IllegalStateException("Schema document contains no xs:schema element. Problem occurred while reporting error: "
                                       + exception.Message);
        }
        // With no reporter, the supplied exception itself is thrown, unlike the string form of
        // error.
        if (reporter != null) {
            XmlProcessingException se = new XmlProcessingException(exception);
            reporter.report(se);
            if (se.getTerminationMessage() != null) {
                throw new SchemaException(se.getTerminationMessage());
            }
        } else {
            throw exception;
        }
    }

    /// 
    /// Report a schema warning
    /// 
    /// the message for the schema validation warning
    protected internal void warning(String err) {

        // Unlike error, a warning does not change the error count, and this call needs a reporter
        // to be present.
        XmlProcessingIncident se = (XmlProcessingIncident) new XmlProcessingIncident(err, "SXWN9018", this).asWarning();
        getSchemaNodeFactory().getPipelineConfiguration().getErrorReporter().report(se);
        if (se.getTerminationMessage() != null) {
            throw new SchemaException(se.getTerminationMessage());
        }
    }

    /// 
    /// Allocate a type code to a type, as a name fingerprint
    /// 
    /// the local name of the type (including the correct prefix)
    /// USE_DEFAULT_NS if the prefix denotes the default namespace (as defined in the
    /// ancestors in the tree); REQUIRE_TARGET_NS if the prefix must denote the target namespace of
    /// the schema.
    /// the fingerprint identifying the QName within the target namespace of the schema
    /// if no prefix is given and there
    /// is no default namespace defined; if the resulting URI is the schema namespace; if the prefix is not
    /// declared; if the namespace prefix does not denote the target namespace
    protected internal int getFingerprint(String name, int option = USE_DEFAULT_NS) {
        StructuredQName namecode = getComponentName(name, option);
        return getNamePool().allocateFingerprint(namecode.getURI(), namecode.getLocalPart());
    }

    /// 
    /// Get the NameCode for a type, as part of a name
    /// 
    /// the local name of the type (including the correct prefix)
    /// USE_DEFAULT_NS if the prefix denotes the default namespace (as defined in the
    /// ancestors in the tree); REQUIRE_TARGET_NS if the prefix must denote the target namespace of
    /// the schema.
    /// the displayname and fingerprint identifying the QName within the target namespace of the
    /// schema
    /// if no prefix is given and there
    /// is no default namespace defined; if the resulting URI is the schema namespace; if the prefix is not
    /// declared; if the namespace prefix does not denote the target namespace
    protected internal StructuredQName getComponentName(String name, int option = USE_DEFAULT_NS) {
        try {
            XSDSchema catalog = getXSDSchema();
            String[] parts = NameChecker.getQNameParts(Whitespace.trim(name));
            String uri = null;
            if (parts[0].Length == 0) {
                if (option == USE_DEFAULT_NS || option == USE_DEFAULT_NS_WITHOUT_IMPORT) {
                    uri = getURIForPrefix(parts[0], true);
                    // In a chameleon schema an unprefixed name that resolves to no namespace is
                    // placed in the including schema's target namespace.
                    if ("".Equals(uri) && catalog.isChameleon()) {
                        uri = catalog.getTargetNamespace();
                    }
                } else if (option == REQUIRE_TARGET_NS) {
                    // Presence of a targetNamespace attribute on a local element or attribute declaration overrides
                    // the rule that a name must be qualified to be in a non-null namespace (and, it seems, the
                    // rule that names in the XSI namespace must not be used)
                    uri = getAttributeValue("", "targetNamespace");
                    // A local targetNamespace attribute takes precedence over the schema's target
                    // namespace.
                    if (uri == null) {
                        uri = catalog.getTargetNamespace();
                    }
                } else if (option == REQUIRE_NULL_NS) {
                    uri = "";
                }
            } else {
                // REQUIRE_TARGET_NS and REQUIRE_NULL_NS accept only unprefixed names.
                if (option == REQUIRE_TARGET_NS || option == REQUIRE_NULL_NS) {
                    throw new SchemaException("No namespace prefix is allowed in this name " + Err.wrap(name));
                }
                // Saxon 9.1 supports namespace-prefixed names in XSD. Use XSDL spec 4.2.1 to validate them.
                // URI can't be null, otherwise we wouldn't have a prefix
                uri = getURIForPrefix(parts[0], true);
            }
            // An undeclared prefix gives a null URI here.
            if (uri == null) {
                throw new SchemaException("Undeclared namespace prefix in " + Err.wrap(name));
            }
            // Section 4.2.1 of the spec requires checking that the namespace has been imported;
            // names in the XSI or XML Schema namespaces are also permitted
            if (option == USE_DEFAULT_NS && !catalog.getTargetNamespace().Equals(uri) && !catalog.isImportedNamespace(uri) &&
                !uri.Equals(NamespaceConstant.SCHEMA) && !uri.Equals(NamespaceConstant.SCHEMA_INSTANCE)) {
                throw new SchemaException("Cannot reference schema components in " +
                                          (uri.Equals("") ? "the null namespace" : "namespace " + uri) + " as it has not been imported");
            }
            // The prefix is kept as written, so it can appear in displayed names.
            return new StructuredQName(parts[0], uri, parts[1]);
        } catch (QNameException e) {
            throw new SchemaException(e.Message);
        }
    }

    /// 
    /// Check the content model of the element in XSDL;
    /// (1) element must have zero or one child, and it must be an annotation
    /// (2) no character data is allowed
    /// 
    protected internal void checkOnlyChildIsAnnotation() {
        bool done = false;
        // All children are visited, including text. illegalElement ignores text nodes, which
        // checkNoTextNodes has already reported.
        foreach (NodeInfo child in children()) {
            if (child.getFingerprint() == StandardNames.XS_ANNOTATION) {
                if (done) {
                    duplicateElement("annotation");
                }
                done = true;
            } else {
                illegalElement(child);
            }
        }
    }

    /// 
    /// Diagnose an element that is invalid
    /// 
    /// the unexpected child element
    /// diagnostic message depending on the context in which the child element is used
    protected internal void illegalElement(NodeInfo child) {
        // When the child is a schema element other than xs:schema, the error is raised on the
        // child so the location points at it.
        if (child.getNodeKind() != Type.TEXT) {
            if (child is XSDSchema) {
                error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                      " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
            } else if (child is SchemaElement schemaChild) {
                schemaChild.error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                                  " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
            } else {
                error("Element " + Err.wrap(child.getDisplayName(), Err.ELEMENT) +
                      " is not allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
            }
        }
    }

    /// 
    /// Diagnose an element if it appears twice when only one is allowed
    /// 
    /// the name of the element
    /// if one child with the required name is found
    protected internal void duplicateElement(String name) {
        error("Only one " + Err.wrap(name, Err.ELEMENT) +
              " is allowed as a child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
    }

    /// 
    /// Diagnose a duplicate symbol in the symbol table, that is, a kind and name that is
    /// already defined
    /// 
    /// the kind of symbol, in human-readable form, for example "element declaration"
    /// the name of the symbol
    protected internal void duplicate(String category, String name) {
        error("The schema already contains " + indefiniteArticle(category, "a") +
              " " + category + " named " + Err.wrap(name));
    }

    /// 
    /// Diagnose a situation where two child elements of a parent are mutually exclusive
    /// 
    /// the name of one element
    /// the name of the other element
    protected internal void mutuallyExclusive(String name1, String name2) {
        // The same name twice means the element was duplicated.
        if (name1.Equals(name2)) {
            duplicateElement(name1);
            return;
        }
        error("The " + Err.wrap(name1, Err.ELEMENT) + " and " + Err.wrap(name2, Err.ELEMENT) +
              " elements must not both appear as children of the same " +
              Err.wrap(getDisplayName(), Err.ELEMENT));
    }

    /// 
    /// Diagnose a situation where a child element must not appear together with an attribute of its parent
    /// 
    /// the name of the element
    /// the name of the attribute
    protected internal void mutuallyExclusiveElementAndAttribute(String elem, String att) {
        error(indefiniteArticle(elem, "A") + " " + Err.wrap(elem, Err.ELEMENT) +
              " element must not appear as a child of " +
              indefiniteArticle(getDisplayName(), "a") + " " + Err.wrap(getDisplayName(), Err.ELEMENT) +
              " with " + indefiniteArticle(att, "a") + " " + Err.wrap(att, Err.ATTRIBUTE) + " attribute");
    }

    /// 
    /// Diagnose a situation where two attributes are mutually exclusive
    /// 
    /// the name of one attribute
    /// the name of the other attribute
    protected internal void mutuallyExclusiveAttributes(String name1, String name2) {
        error("The " + Err.wrap(name1, Err.ATTRIBUTE) + " and " + Err.wrap(name2, Err.ATTRIBUTE) +
              " attributes must not both appear on the same " +
              Err.wrap(getDisplayName(), Err.ELEMENT) + " element");
    }

    /// 
    /// Check whether there are two attributes that are mutually inconsistent
    /// 
    /// the name of one attribute
    /// the name of the other attribute
    protected internal void checkMutuallyExclusiveAttributes(String name1, String name2) {
        AttributeMap atts = attributes();
        if (atts.getValue("", name1) != null && atts.getValue("", name2) != null) {
            mutuallyExclusiveAttributes(name1, name2);
        }
    }

    /// 
    /// Diagnose a situation where one child element of a parent must come before another
    /// 
    /// the name of one element
    /// the name of the other element that is required to follow it
    protected internal void mustPrecede(String name1, String name2) {
        error("The " + Err.wrap(name1, Err.ELEMENT) + " must come before the " +
              Err.wrap(name2, Err.ELEMENT) + " element");
    }

    /// 
    /// Diagnose a situation where an element must be the first child of its parent if present at all
    /// 
    /// the name of the required element
    protected internal void mustBeFirstElement(String name) {
        error(indefiniteArticle(name, "A") + " " + Err.wrap(name, Err.ELEMENT) +
              " element is allowed only as the first child of " + Err.wrap(getDisplayName(), Err.ELEMENT));
    }

    /// 
    /// Choose "a" or "an" as the indefinite article to precede a word, according to whether the next word starts
    /// with a vowel
    /// 
    /// the word that follows
    /// basic indefinite article, "A" or "a"
    /// "a" or "an" as appropriate. Special cases are "an xs:..." and "an xml..."
    protected internal String indefiniteArticle(String word, String start) {
        String result = start;
        // word must be non-empty. For example "element" gives "an", "xs:any" gives "an", and
        // "group" gives "a".
        if ("aeiouAEIOU".IndexOf(word[0]) >= 0) {
            result += "n";
        } else if (word.StartsWith("xs") || word.StartsWith("xml")) {
            result += "n";
        }
        return result;
    }

    /// 
    /// Diagnose an invalid attribute value
    /// 
    /// the name of the attribute
    /// the invalid value
    /// additional text explaining why the value is invalid
    public void invalidAttributeValue(String name, String value, String message) {
        String msg = "The value " + Err.wrap(value, Err.VALUE) +
                     " is not valid for the " + Err.wrap(name, Err.ATTRIBUTE) +
                     " attribute of " + Err.wrap(getDisplayName(), Err.ELEMENT);
        if (message != null) {
            msg += ". " + message;
        }
        error(msg);
    }

    /// 
    /// Diagnose a missing attribute
    /// 
    /// the name of the attribute
    public void missingAttribute(String name) {
        String msg = "The required attribute " + Err.wrap(name, Err.ATTRIBUTE) +
                     " is missing from the " + Err.wrap(getDisplayName(), Err.ELEMENT) + " element";
        error(msg);
    }

    /// 
    /// Diagnose a missing child element
    /// 
    /// the name of the element
    /// if the element is missing
    public void missingChildElement(String name) {
        String msg = "The " + Err.wrap(getDisplayName(), Err.ELEMENT) + " element must have a child " +
                     Err.wrap(name, Err.ELEMENT) + " element";
        error(msg);
    }

    /// 
    /// Parse an attribute whose value is "#all" or a subset expressed as a list of space-separated tokens,
    /// and return the corresponding derivation constants
    /// 
    /// the name of the attribute being parsed (for diagnostics only)
    /// the value of the "final" or "block" attribute
    /// the derivation constants that are allowed
    /// the resulting set as a bit-significant integer
    /// if the attribute has an invalid value
    public int parseFinalOrBlock(String attrName, String finalValue, int allowed) {
        // used to parse the "final" attribute, but also "block", and "blockDefault", and (for Saxon) "fixedProperties"
        if (Whitespace.trim(finalValue).Equals("#all")) {
            return allowed;
        }
        int fin = 0;
        // Tokens are split on XML whitespace, so an empty or all-whitespace value yields 0.
        StringTokenizer st = new StringTokenizer(finalValue, " \t\n\r", false);
        while (st.hasMoreTokens()) {
            String s = st.nextToken();
            // With the "block" attribute, DERIVATION_LIST and DERIVATION_UNION are discouraged aliases,
            // as they block substitution (which is different from the list/union types).
            int val;
            switch (s) {
                case "union":
                    val = SchemaType.DERIVATION_UNION;
                    break;
                case "list":
                    val = SchemaType.DERIVATION_LIST;
                    break;
                case "restriction":
                    val = SchemaType.DERIVATION_RESTRICTION;
                    break;
                case "extension":
                    val = SchemaType.DERIVATION_EXTENSION;
                    break;
                case "substitution":
                    val = SchemaType.DERIVE_BY_SUBSTITUTION;
                    break;
                default:
                    String msg = "Invalid " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(s, Err.VALUE);
                    error(msg);
                    return 0;
            }
            // For example, with allowed = RESTRICTION|EXTENSION, the token "list" is rejected. The
            // first bad token ends parsing and 0 is returned.
            if ((val & ~allowed) != 0) {
                String msg = "The " + Err.wrap(attrName, Err.ATTRIBUTE) + " value " + Err.wrap(s, Err.VALUE) + " is not allowed here";
                error(msg);
                return 0;
            }
            fin |= val;
        }
        return fin;
    }

    /// 
    /// Process the "id" attribute: add it to the map in the containing XSDSchema
    /// 
    /// if the value of the id attribute is not an NCName, or if
    /// there is a duplicate
    public void processId() {
        String id = attributes().getValue("", "id");
        if (id != null) {
            // registerId returns the problem for an invalid or duplicate id instead of throwing.
            // The location is set to this element before the problem is reported.
            SchemaException err = getSchemaNodeFactory().registerId(id, this);
            if (err != null) {
                err.setLocation(this);
                error(err);
            }
        }
    }

    /// 
    /// Make up a name for an anonymous type, as an EQName.
    /// 
    /// the name used in error messages and to create type annotations.
    protected internal NodeName allocateAnonymousTypeCode() {

        // Note, this must work both in shared and unshared schemas. So it can't use
        // the NamePool (but it must eventually use the SchemaType name of the containing type
        // or element)

        int uniquifier = 0;
        // The uniquifier counts elements on the preceding-or-ancestor axis up to and including the
        // nearest top-level one. If none is found it is one more than the number of elements
        // visited.
        AxisIterator elements = iterateAxis(AxisInfo.PRECEDING_OR_ANCESTOR, NodeKindTest.ELEMENT);

        String uri = getSystemId();
        while (true) {
            // Keeps only the text after the last slash, with a trailing slash stripped first. For
            // example "a/b/c.xsd" becomes "c.xsd" and "a/b/" becomes "b".
            int slash = uri.IndexOf('/');
            if (slash < 0) {
                break;
            }
            if (slash == uri.Length - 1) {
                uri = uri.Substring(0, slash);
            } else {
                uri = uri.Substring(slash + 1);
            }
        }

        // A last segment that is not a valid NMTOKEN is replaced by "module" followed by its hash
        // code, so the generated name stays usable.
        if (!NameChecker.isValidNmtoken(StringView.of(uri))) {
            uri = "module" + uri.GetHashCode();
        }

        String topLevelName = "";
        while (true) {
            SchemaElement element = (SchemaElement) elements.next();
            uniquifier++;
            if (element != null) {
                if (!element.isTopLevel()) {
                    continue;
                }
                topLevelName = element.attributes().getValue("", "name");
                if (topLevelName == null) {
                    topLevelName = "";
                }
            }
            break;
        }

        int suffix = 0;
        NamePool np = getNamePool();
        // For example, "person_anonymous_type_3_at_line_12_of_po.xsd".
        String displayLocalName = topLevelName + "_anonymous_type_" + uniquifier + "_at_line_" + getLineNumber() + "_of_" + uri;
        String localName = displayLocalName;
        // If the name is already in the name pool under the anonymous-type namespace, "_1", "_2"
        // and so on are appended until an unused name is found. This keeps two anonymous types
        // with the same line and uniquifier distinct.
        while (np.getFingerprint(NamespaceConstant.ANON_TYPE, localName) != -1) {
            suffix++;
            localName = displayLocalName + "_" + suffix;
        }
        int fp = getNamePool().allocateFingerprint(NamespaceConstant.ANON_TYPE, localName);
        return new FingerprintedQName("anon", NamespaceConstant.ANON_TYPE, localName, fp);
    }

    /// 
    /// Process the maxOccurs attribute
    /// 
    /// the value of the attribute
    /// the integer value, or -1 for "unbounded". The method also checks that the number is >= 0.
    /// if the value is invalid
    public int processMaxOccurs(String attValue) {
        // "unbounded" and values above int.MaxValue both give -1; the larger values also produce a
        // warning. Invalid or negative values are reported, and -1 is returned if reporting lets
        // processing continue.
        attValue = Whitespace.trim(attValue);
        if (attValue.Equals("unbounded")) {
            return -1;
        }
        try {
            ConversionResult val = IntegerValue.stringToInteger(attValue);
            if (val is ValidationFailure) {
                invalidAttributeValue("maxOccurs", attValue, "Must be numeric or 'unbounded'");
            } else if (((IntegerValue) val).compareTo(int.MaxValue) > 0) {
                warning("maxOccurs value exceeds Saxon limits: taken as unbounded");
            } else if (((IntegerValue) val).compareTo(0) < 0) {
                invalidAttributeValue("maxOccurs", attValue, "The value is negative");
            } else {
                return (int) ((IntegerValue) val).longValue();
            }
        } catch (XPathException e) {
            invalidAttributeValue("maxOccurs", attValue, "Must be numeric or 'unbounded'");
        }
        return -1;
    }


    /// 
    /// Process the minOccurs attribute
    /// 
    /// the value of the attribute
    /// the integer value. Also check that the number is >= 0.
    /// if the value is invalid
    public int processMinOccurs(String attValue) {
        // Values above int.MaxValue are clamped to int.MaxValue with a warning. Invalid or
        // negative values are reported, and -1 is returned if processing continues.
        attValue = Whitespace.trim(attValue);
        try {
            ConversionResult val = IntegerValue.stringToInteger(attValue);
            if (val is ValidationFailure) {
                invalidAttributeValue("minOccurs", attValue, "Must be numeric");
            } else if (((IntegerValue) val).compareTo(int.MaxValue) > 0) {
                warning("minOccurs value exceeds Saxon limits: taken as " + int.MaxValue);
                return int.MaxValue;
            } else if (((IntegerValue) val).compareTo(0) < 0) {
                invalidAttributeValue("minOccurs", attValue, "The value is negative");
            } else {
                return (int) ((IntegerValue) val).longValue();
            }
        } catch (XPathException e) {
            invalidAttributeValue("minOccurs", attValue, "Must be numeric");
        }
        return -1;
    }


    /// 
    /// Check that the children of this element conform to a deterministic content model expressed
    /// as a state transition table: to be accepted, a sequence of child elements must finish at one
    /// of the final states.
    /// 
    /// indexed by the state; each state's entry contains a list of terms (element/wildcard names)
    /// that form the transitions out of that state; parallel array to the stateTargets, which identifies the
    /// corresponding target state for each transition. If stateTargets[s][t]==u, then for input token stateTerms[s][t] the
    /// target state is u. A term of -1 represents a wildcard.
    /// the target states; the array index for a given state must be the same as in stateTerms
    /// allow wildcards; if false, wildcard transitions are not used
    protected internal void checkContentModel(int[][] stateTerms, int[][] stateTargets, bool allowWildcards) {
        NamePool namePool = getNamePool();
        // Runs the state machine from state 0. An exact fingerprint match is tried before any
        // wildcard term (-1), and a wildcard never matches an element in the XML Schema namespace.
        // An unmatched child is reported and leaves the state unchanged, so later children are
        // still checked from the same state. Once all children are read, a non-final state throws.
        int state = 0;
        AxisIterator kids = iterateAxis(AxisInfo.CHILD);
        while (true) {
            NodeImpl node = (NodeImpl) kids.next();
            if (node == null) {
                break;
            }
            int fp = node.getFingerprint();
            int[] terms = stateTerms[state];
            int[] targets = stateTargets[state];
            bool matched = false;
            // See whether the node matches any transition from the current state
            for (int j = 0; j < terms.Length; j++) {
                if (fp == terms[j]) {
                    state = targets[j];
                    matched = true;
                    break;
                }
            }
            if (!matched) {
                // See whether the node matches a wildcard transition from the current state
                if (allowWildcards && !NamespaceConstant.SCHEMA.Equals(node.getURI())) {
                    for (int j = 0; j < terms.Length; j++) {
                        if (terms[j] == -1) {
                            state = targets[j];
                            matched = true;
                            break;
                        }
                    }
                    if (matched) {
                        continue;
                    }
                }
                StringBuilder diagnostic = new StringBuilder(64);
                if (node.getNodeKind() == Type.ELEMENT) {
                    diagnostic.append("Element " + Err.wrap(node.getDisplayName(), Err.ELEMENT) +
                                      " cannot appear here: expected ");
                    if (terms.Length == 0) {
                        diagnostic.append("no more child elements");
                    } else if (terms.Length == 1) {
                        diagnostic.append((terms[0] == -1) ? "*" : namePool.getEQName(terms[0]));
                    } else {
                        diagnostic.append("one of {");
                        for (int i = 0; i < terms.Length; i++) {
                            diagnostic.append(terms[i] == -1 ? "*" : namePool.getEQName(terms[i]));
                            diagnostic.append(i == terms.Length - 1 ? "}" : ", ");
                        }
                    }
                    // " or nothing" is added only when the current state is final, that is, when
                    // stopping here would also have been accepted.
                    if (isFinalState(state) && terms.Length != 0) {
                        diagnostic.append(" or nothing");
                    }
                } else {
                    diagnostic.append("Text node '" + Err.wrap(node.getUnicodeStringValue()) + "' cannot appear here");
                }
                if (node is SchemaElement sel) {
                    sel.error(diagnostic.ToString());
                } else {
                    error(diagnostic.ToString());
                }
            }
        }

        if (!isFinalState(state)) {
            throw new SchemaException("Content of element is incomplete");
        }
    }

    /// 
    /// Test whether a particular state is a final state or not
    /// 
    /// the state number
    /// true if the state is listed as a final state
    protected internal virtual bool isFinalState(int state) {
        // The base version treats no state as final, so a subclass that calls checkContentModel
        // must override this or every content model ends in the "incomplete" exception.
        return false;
    }

    /// 
    /// Process an "allowedNamespaces" attribute (on any:any and anyAttribute)
    /// 
    /// the list of namespaces that the attribute on the wildcard says are allowed
    /// the wildcard object
    protected internal void processAllowedNamespaces(String attValue, Wildcard wildcard) {
        StringTokenizer st = new StringTokenizer(attValue, " \t\n\r", false);
        // The count is taken before iteration so that "##any" and "##other" can be rejected inside
        // a list of several tokens. An empty value allows no namespaces at all.
        int count = st.countTokens();
        if (count == 0) {
            wildcard.setNoNamespacesAllowed();
        }
        while (st.hasMoreTokens()) {
            String s = st.nextToken();
            if (count > 1) {
                if (NAMESPACE_ANY.Equals(s) || NAMESPACE_OTHER.Equals(s)) {
                    error(s + " is not valid when multiple namespaces are listed.");
                    return;
                }
            }
            if (s.Equals(NAMESPACE_TARGET)) {
                // add the target schema namespace
                wildcard.addAllowedNamespace(getXSDSchema().getTargetNamespace());
            } else if (s.Equals(NAMESPACE_LOCAL)) {
                // add the "no namespace" namespace
                wildcard.addAllowedNamespace("");
            } else if (s.Equals(NAMESPACE_OTHER)) {
                // add the "not target namespace" entry to the block
                wildcard.addDisallowedNamespace("");
                // "##other" excludes both no-namespace and the target namespace.
                wildcard.addDisallowedNamespace(getXSDSchema().getTargetNamespace());
            } else if (s.Equals(NAMESPACE_ANY)) {
                // allow all, do nothing
            } else {
                // Any other token containing "##" is rejected. Everything else is taken as a
                // literal namespace URI.
                if (s.Contains("##")) {
                    error("Invalid namespace URI " + Err.wrap(s));
                } else {
                    // add the uri to the allowed namespaces
                    wildcard.addAllowedNamespace(s);
                }
            }
        }
    }

    /// 
    /// Process a "disallowedNamespaces" attribute (on any:any and anyAttribute wildcards)
    /// 
    /// the list of namespace URIs that the attribute says are disallowed
    /// the wildcard object
    protected internal void processDisallowedNamespaces(String attValue, Wildcard wildcard) {
        StringTokenizer st = new StringTokenizer(attValue, " \t\n\r", false);
        while (st.hasMoreTokens()) {
            String s = st.nextToken();
            if (s.Equals(NAMESPACE_TARGET)) {
                // add the target schema namespace
                wildcard.addDisallowedNamespace(getXSDSchema().getTargetNamespace());
            } else if (s.Equals(NAMESPACE_LOCAL)) {
                // add the "no namespace" namespace
                wildcard.addDisallowedNamespace("");
            } else {
                if (s.Contains("##")) {
                    error("Invalid namespace URI " + Err.wrap(s));
                } else {
                    wildcard.addDisallowedNamespace(s);
                }
            }
        }
    }

    /// 
    /// Process a "disallowedNames" attribute (defined on attributeWildcard in 1.1)
    /// 
    /// the list of names that the attribute on the wildcard says are disallowed
    /// the wildcard object
    protected internal void processDisallowedQNames(String attValue, Wildcard wildcard) {
        StringTokenizer st = new StringTokenizer(attValue, " \t\n\r", false);
        while (st.hasMoreTokens()) {
            String s = st.nextToken();
            // These two tokens set flags on the wildcard instead of naming a QName.
            if (s.Equals("##defined")) {
                wildcard.setDisallowDefinedNames(true);
                continue;
            } else if (s.Equals("##definedSibling")) {
                wildcard.setDisallowDefinedSiblings(true);
                continue;
            }
            int fp = -1;
            try {
                // note, this method currently allows a QName with a prefix
                // since we don't have access to a validator instance here
                fp = getFingerprint(s, USE_DEFAULT_NS_WITHOUT_IMPORT);
            } catch (SchemaException e) {
                // A name that cannot be resolved is reported and skipped. A name outside the
                // wildcard's namespaces is reported but is still added.
                error(e.Message);
                continue;
            }
            String uri = getNamePool().getURI(fp);
            if (!wildcard.matches(uri)) {
                error("QName " + Err.wrap(s, Err.GENERAL) + " is in a namespace that is not allowed by the wildcard");
            }
            wildcard.addDisallowedQName(fp);
        }
    }

    /// 
    /// Check that a local element or attribute declaration has a targetNamespace attribute only if its the child
    /// of an xs:restriction
    /// 
    /// "element" or "attribute"
    /// if the constraint is violated
    public void checkLocalTargetNamespace(String elementOrAttribute) {
        // Needs an xs:restriction ancestor and then an xs:complexType ancestor. A restriction of
        // xs:anyType is rejected. If the type information is null, the last check is skipped.
        NodeInfo restriction =
            (NodeInfo) iterateAxis(AxisInfo.ANCESTOR, new NameTest(Type.ELEMENT, StandardNames.XS_RESTRICTION, getNamePool())).next();
        if (restriction == null) {
            error("A local targetNamespace is allowed only for an " + elementOrAttribute +
                  " declared within an xs:restriction");
            return;
        }
        NodeInfo complexType =
            (NodeInfo) iterateAxis(AxisInfo.ANCESTOR, new NameTest(Type.ELEMENT, StandardNames.XS_COMPLEX_TYPE, getNamePool())).next();
        if (complexType == null) {
            error("A local targetNamespace is allowed only within a complex type restriction");
            return;
        }
        UserComplexType typeInfo = ((XSDComplexType) complexType).getComplexType();
        if (typeInfo != null && typeInfo.getBaseTypeFingerprint() == StandardNames.XS_ANY_TYPE) {
            error("A local targetNamespace is not allowed on an " + elementOrAttribute +
                  " within a restriction of xs:anyType");
        }
    }


    /// 
    /// XPathStaticContext used when parsing XPath expressions within an XML Schema document
    /// 
    protected internal class XPathStaticContext : IndependentContext {

        private readonly SchemaElement schemaElement;

        public XPathStaticContext(SchemaElement schemaElement) : base(schemaElement.getConfiguration()) {
            this.schemaElement = schemaElement;
            Configuration config = schemaElement.getConfiguration();
            // Expressions are compiled schema-aware at XPath 2.0 level, with the core, extension,
            // constructor and integrated function libraries plus any configured extension binders.
            getPackageData().setSchemaAware(true);
            FunctionLibraryList bindery = new FunctionLibraryList();
            bindery.addFunctionLibrary(XPath20FunctionSet.getInstance());
            bindery.addFunctionLibrary(getConfiguration().getBuiltInExtensionLibraryList());
            bindery.addFunctionLibrary(new ConstructorFunctionLibrary(getConfiguration()));
            bindery.addFunctionLibrary(config.getIntegratedFunctionLibrary());
            config.addExtensionBinders(bindery);
            setFunctionLibrary(bindery);
            setXPathLanguageLevel(20);
        }

        /// <summary>
        /// Prefixes resolve using the in-scope namespaces of the schema element.
        /// </summary>
        public override NamespaceResolver getNamespaceResolver() {
            return schemaElement.getAllNamespaces();
        }

        public override Executable getExecutable() {
            try {
                return schemaElement.getXSDSchema().getExecutable();
            } catch (SchemaException cannotHappen) {
                return null;
            }
        }

    }

}
