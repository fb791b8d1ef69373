using System;
using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Saxon.Ejava.lang;
using Saxon.Ejavax.xml.transform;
using Saxon.Impl.Helpers;
using Action = Saxon.Hej.om.Action;

namespace Saxon.Eej.ee.schema {

    /// <summary>
    /// This class represents a collection of schema components used to validate instance documents.
    /// </summary>
    /// <remarks>
    /// This is the central class for schema-related function. It manages a collection of element,
    /// attribute, and type declarations, and other schema component definitions, as defined
    /// in the XML Schema specification. These can be constructed by processing schema documents
    /// (XSD files) provided by the user.
    /// <para>A newly-created PreparedSchema always contains definitions for the built-in types of
    /// XML Schema 1.0, together with built-in types such as xs:anyType that fall outside the
    /// scope of the schema specification. The PreparedSchema also contains definitions of the
    /// XDM types xs:untyped, xs:untypedAtomic, and xs:error.</para>
    /// </remarks>
    /// <seealso cref="SchemaCompiler"/>
    public class PreparedSchema : NotationSet {

        public const int NAMESPACE_UNKNOWN = 1;
        public const int NAMESPACE_UNDER_CONSTRUCTION = 2;
        public const int NAMESPACE_KNOWN = 3;
        public const int NAMESPACE_SEALED = 4;

        private EnterpriseConfiguration config;
        private IDictionary<StructuredQName, AttributeDecl> attributesByName;
        private IntHashMap<AttributeDecl> attributesByFingerprint;
        private IDictionary<StructuredQName, AttributeGroupDecl> attributeGroups;
        private IDictionary<StructuredQName, ModelGroupDefinition> groups;

        private IDictionary<StructuredQName, SchemaType> typesByName;
        private IDictionary<StructuredQName, SchemaType> anonymousTypesByName;
        private IDictionary<StructuredQName, ElementDecl> elementsByName;
        private IntHashMap<ElementDecl> elementsByFingerprint;
        private IDictionary<StructuredQName, IdentityConstraint> identityConstraints;
        private IDictionary<StructuredQName, Notation> notations;
        private NamePool namePool;
        private readonly ISet<String> targetNamespaces = new HashSet<String>();
        private IList<UserSchemaComponent> components;
        private IntHashMap<ISet<UserComplexType>> extensionsOfBuiltInTypes;
        private Dictionary<StructuredQName, GlobalParam> @params;
        private int localLicenseId = -1;

        /// <summary>
        /// Construct a PreparedSchema.
        /// This constructor is for internal use and should not be called by user applications.
        /// </summary>
        /// <remarks>User applications are required always to obtain instances of PreparedSchema
        /// using the factory method <see cref="EnterpriseConfiguration.prepareSchema"/>
        /// </remarks>
        protected internal PreparedSchema() {}

        /// <summary>
        /// Create a PreparedSchema.
        /// Directly instantiating a schema document using this constructor is not recommended, because it will result in
        /// built-in types of XSD 1.1 like xs:dateTimeStamp and xs:precisionDecimal being unavailable for use when
        /// schema documents refer to these types using their typical "xs:" prefix. Instead, it is recommended to obtain a
        /// prepared schema using the method <see cref="EnterpriseConfiguration.getBuiltInSchema" />, which ensures that
        /// any such built-in types are included in the schema.
        /// Otherwise, user applications should not normally call this constructor; it is better to obtain a prepared schema
        /// using <see cref="EnterpriseConfiguration.prepareSchema" />.
        /// </summary>
        public PreparedSchema(EnterpriseConfiguration config) {
            namePool = config.getNamePool();
            this.config = config;
            attributesByName = new Dictionary<StructuredQName, AttributeDecl>(10);
            attributesByFingerprint = new IntHashMap<AttributeDecl>(10);
            attributeGroups = new Dictionary<StructuredQName, AttributeGroupDecl>(20);
            groups = new Dictionary<StructuredQName, ModelGroupDefinition>(20);
            typesByName = new Dictionary<StructuredQName, SchemaType>(100);
            elementsByName = new Dictionary<StructuredQName, ElementDecl>(100);
            elementsByFingerprint = new IntHashMap<ElementDecl>(100);
            anonymousTypesByName = new Dictionary<StructuredQName, SchemaType>(100);
            @params = new Dictionary<StructuredQName, GlobalParam>(10);
        }

        /// <summary>
        /// Set the configuration used by this PreparedSchema
        /// </summary>
        /// <param name="config">the configuration</param>
        public void setConfiguration(EnterpriseConfiguration config) {
            this.config = config;
        }

        /// <summary>
        /// Get the configuration used by this PreparedSchema
        /// </summary>
        /// <returns>the configuration</returns>
        public EnterpriseConfiguration getConfiguration() {
            return this.config;
        }

	    /// <summary>
	    /// Set the license identifier obtained from the vendor if this is a commercial version of Saxon-EE
	    /// </summary>
	    /// <param name="id">the identifier of the license file used to authorize this use of Saxon-EE</param>
	    public void setLocalLicenseId(int id) {
		    localLicenseId = id;
	    }
        
	    /// <summary>
	    /// Get the license identifier obtained from the vendor if this is a commercial version of Saxon-EE
	    /// </summary>
	    /// <returns>the identifier of the license file, or -1 if no license is in use</returns>
	    public int getLocalLicenseId() {
		    return localLicenseId;
	    }

        public void addComponent(UserSchemaComponent obj) {
            if (components == null) {
                components = new List<UserSchemaComponent>(20);
            }
            components.Add(obj);
        }

        private void fixupComponentReferences(SchemaCompiler compiler) {
            int errors = 0;
            if (components != null) {
                foreach (UserSchemaComponent c in components) {
                    try {
                        // A false result from fixup counts as an error only when dangling
                        // references are not allowed; those failures are assumed to have been
                        // reported by fixup itself, while thrown exceptions are reported here. All
                        // components are tried before a single exception is thrown.
                        if (!c.fixup(compiler) && !compiler.isAllowDanglingReferences()) {
                            errors++;
                        }
                    } catch (SchemaException se) {
                        errors++;
                        compiler.getErrorReporter().report(new XmlProcessingException(se));
                    }
                }
                if (errors > 0) {
                    throw new SchemaException("Errors were found in the schema");
                }
            }
        }

        /// <summary>
        /// Look up an attribute declaration by name
        /// </summary>
        /// <param name="name">EQName identifying the attribute declaration (local name, and namespace if any)</param>
        /// <returns>The requested attribute Declaration, or null if not found</returns>
        public AttributeDecl getAttributeDecl(StructuredQName name) {
            // Lookups in the xml, fn and xsi namespaces can miss because their schema is loaded on
            // demand; the configuration is asked to load it, then the map is read again.
            AttributeDecl d = MapUtils.Get(attributesByName, name);
            if (d == null && isBuiltInNamespace(name.getURI())) {
                config.addSchemaForBuiltInNamespace(name.getURI());
                d = MapUtils.Get(attributesByName, name);
            }
            return d;
        }

        /// <summary>
        /// Look up an attribute declaration by fingerprint
        /// </summary>
        /// <param name="fingerprint">nameCode of the attribute declaration in the Name Pool</param>
        /// <returns>The requested attribute declaration, or null if not found</returns>
        public AttributeDecl getAttributeDecl(int fingerprint) {
            return attributesByFingerprint.get(fingerprint);
        }

        /// <summary>
        /// Get all attribute declarations
        /// </summary>
        /// <returns>An iteration of the attribute declarations present in the schema cache</returns>
        public IEnumerable<AttributeDecl> getAttributeDeclarations() {
            return attributesByName.Values;
        }

        /// <summary>
        /// Add an attribute declaration to the cache. If there is already an attribute declaration
        /// with the same name, it is replaced by the new one
        /// </summary>
        /// <param name="attribute">the attribute declaration to be added</param>
        public void addAttributeDecl(AttributeDecl attribute) {
            // Put returns the previous entry, so re-adding the same object is a no-op; a different
            // declaration with the same name replaces the old one in both indexes, with no
            // redefinition-level check.
            var existing = MapUtils.Put(attributesByName, attribute.getComponentName(), attribute);
            if (existing != attribute) {
                attributesByFingerprint.put(attribute.getFingerprint(), attribute);
                addComponent(attribute);
                targetNamespaces.Add(attribute.getTargetNamespace());
            }
        }

        /// <summary>
        /// Get a named attribute group
        /// </summary>
        /// <param name="name">the EQName identifying the attribute group</param>
        /// <returns>the attribute group if found, else null</returns>
        public AttributeGroupDecl getAttributeGroup(StructuredQName name) {
            return MapUtils.Get(attributeGroups, name);
        }

        /// <summary>
        /// Get all attribute groups
        /// </summary>
        /// <returns>An iteration of the attribute groups present in the schema cache</returns>
        public IEnumerable<AttributeGroupDecl> getAllAttributeGroups() {
            return attributeGroups.Values;
        }

        /// <summary>
        /// Add an attribute group to the cache. If there is already an attribute group
        /// with the same name, it is replaced unless its redefinition level is higher
        /// </summary>
        /// <param name="attributeGroup">The Attribute Group to be added</param>
        public void addAttributeGroup(AttributeGroupDecl attributeGroup) {
            var old = MapUtils.Get(attributeGroups, attributeGroup.getAttributeGroupName());
            // Ties go to the newcomer: at equal redefinition level the later group replaces the
            // earlier, which lets a redefining group displace the one it redefines.
            if ((old == null || old.getRedefinitionLevel() <= attributeGroup.getRedefinitionLevel())) {
                // Always register the attribute group, then if there is another with the same in inclusion precedence, the
                // final one wins. Note there is no consistency check (which would anyway not be possible until this
                // schema is merged with the other ones); instead we detect duplicate definitions at the fixup stage.
                MapUtils.Put(attributeGroups, attributeGroup.getAttributeGroupName(), attributeGroup);
                if (old != attributeGroup) {
                    addComponent(attributeGroup);
                    targetNamespaces.Add(attributeGroup.getTargetNamespace());
                }
            }
        }

        /// <summary>
        /// Get a named model group definition
        /// </summary>
        /// <param name="name">the EQName identifying the model group definition</param>
        /// <returns>the model group if found, else null</returns>
        public ModelGroupDefinition getGroup(StructuredQName name) {
            return MapUtils.Get(groups, name);
        }

        /// <summary>
        /// Get all named model group definitions
        /// </summary>
        /// <returns>An iteration of the model group definitions</returns>
        public IEnumerable<ModelGroupDefinition> getAllModelGroups() {
            return groups.Values;
        }

        /// <summary>
        /// Add a model group definition to the cache
        /// </summary>
        /// <param name="group">the model group definition to be added to the cache</param>
        public void addGroup(ModelGroupDefinition group) {
            var old = MapUtils.Get(groups, group.getModelGroupName());
            // Same rule as attribute groups: a group is replaced by one at an equal or higher
            // redefinition level.
            if (old == null || old.getRedefinitionLevel() <= group.getRedefinitionLevel()) {
                // Always register the group, then if there is another with the same in inclusion precedence, the
                // final one wins. Note there is no consistency check (which would anyway not be possible until this
                // schema is merged with the other ones); instead we detect duplicate definitions at the fixup stage.
                MapUtils.Put(groups, group.getModelGroupName(), group);
                if (old != group) {
                    addComponent(group);
                    targetNamespaces.Add(group.getTargetNamespace());
                }
            }
        }

        /// <summary>
        /// Get a named schema type from this cache, recognizing built-in type names as well
        /// </summary>
        /// <param name="name">the EQName identifying the schema type</param>
        /// <returns>the schema type if found, otherwise null. This method recognizes all the names
        /// of built-in types defined in XML Schema</returns>
        public SchemaType getSchemaType(StructuredQName name) {
            // Built-in names in the xs namespace are resolved first and cannot be overridden by a
            // user type registered under the same name.
            if (name.hasURI(NamespaceConstant.SCHEMA)) {
                SchemaType bi = BuiltInType.getSchemaTypeByLocalName(name.getLocalPart());
                if (bi != null) {
                    return bi;
                }
            }
            return MapUtils.Get(typesByName, name);
        }

        /// <summary>
        /// Get a named schema type from this cache, recognizing built-in type names as well
        /// </summary>
        /// <param name="name">the EQName identifying the schema type</param>
        /// <returns>the schema type, if found, else null; if the type name is recognized but the corresponding type
        /// is not a SimpleType, return null.</returns>
        public SimpleType getSimpleType(StructuredQName name) {
            SchemaType type = getSchemaType(name);
            if (type is SimpleType) {
                return (SimpleType)type;
            }
            return null;
        }

        /// <summary>
        /// Get all schema types, excluding anonymous types
        /// </summary>
        /// <returns>an iteration of all the types in the schema</returns>
        public IEnumerable<SchemaType> getAllTypes() {
            return typesByName.Values;
        }

        /// <summary>
        /// Register a schema type to this cache
        /// </summary>
        /// <param name="type">the schema type to be registered</param>
        public void addType(SchemaType type) {
            var old = MapUtils.Get(typesByName, type.getStructuredQName());
            // Unlike groups, types and element declarations need a strictly higher redefinition
            // level to replace an existing entry, so at an equal level the first one registered
            // stays.
            if (old == null || old.getRedefinitionLevel() < type.getRedefinitionLevel()) {
                MapUtils.Put(typesByName, type.getStructuredQName(), type);
                // Built-in types are registered in the map but never appended to the component
                // list, since only user components need fixup and validation.
                if (old != type && type is UserSchemaComponent) {
                    addComponent((UserSchemaComponent)type);
                    targetNamespaces.Add(type.getTargetNamespace());
                }
            }
        }

        /// <summary>
        /// Register an anonymous type in the cache
        /// </summary>
        /// <param name="type">the anonymous type to be registered</param>
        public void addAnonymousType(SchemaType type) {
            // Anonymous types are kept apart from named types, so they are visible through getType
            // but never through getSchemaType or getAllTypes.
            MapUtils.Put(anonymousTypesByName, type.getStructuredQName(), type);
        }

        /// <summary>
        /// Get any type, whether built-in or user-defined
        /// </summary>
        /// <param name="name">the EQName identifying the type</param>
        /// <returns>the schema type identified by this EQName, if found. This may be a built-in type
        /// defined in XML Schema, an anonymous type, or a named type from the cache</returns>
        public SchemaType getType(StructuredQName name) {
            SchemaType st = getSchemaType(name);
            if (st == null) {
                st = MapUtils.Get(anonymousTypesByName, name);
            }
            return st;
        }

        /// <summary>
        /// Register an extension type. Used to maintain index to find extensions of built-in types
        /// </summary>
        /// <param name="fp">fingerprint of the built-in type being extended</param>
        /// <param name="extension">the schema type that extends it</param>
        public void registerExtensionOfBuiltInType(int fp, UserComplexType extension) {
            if (extensionsOfBuiltInTypes == null) {
                extensionsOfBuiltInTypes = new IntHashMap<ISet<UserComplexType>>(20);
            }
            var set = extensionsOfBuiltInTypes.get(fp);
            if (set == null) {
                set = new HashSet<UserComplexType>(4);
                extensionsOfBuiltInTypes.put(fp, set);
            }
            set.Add(extension);
        }

        /// <summary>
        /// Return the list of types that extend the type identified by a given fingerprint
        /// </summary>
        /// <param name="fp">the fingerprint of the parent type</param>
        /// <returns>a Set of UserComplexTypes, that is the types in this PreparedSchema that have
        /// the type with the supplied fingerprint as a given type. If no such types are registered,
        /// the Set will be empty but not null</returns>
        public ISet<UserComplexType> getExtensionsOfBuiltInType(int fp) {
            // A fresh empty set is returned when nothing is registered; it is not stored, so
            // adding to it has no effect on this schema.
            if (extensionsOfBuiltInTypes == null) {
                return new HashSet<UserComplexType>();
            }
            var set = extensionsOfBuiltInTypes.get(fp);
            if (set == null) {
                return new HashSet<UserComplexType>();
            } else {
                return set;
            }
        }

        /// <summary>
        /// Add a global element declaration
        /// </summary>
        /// <param name="elementDecl">the new element declaration to be registered</param>
        public void addElementDecl(ElementDecl elementDecl) {
            var old = MapUtils.Get(elementsByName, elementDecl.getComponentName());
            if (old == null || old.getRedefinitionLevel() < elementDecl.getRedefinitionLevel()) {
                MapUtils.Put(elementsByName, elementDecl.getComponentName(), elementDecl);
                // The fingerprint index is updated only when the name index is, keeping the two
                // maps pointing at the same declaration.
                elementsByFingerprint.put(elementDecl.getFingerprint(), elementDecl);
                if (old != elementDecl) {
                    addComponent(elementDecl);
                    targetNamespaces.Add(elementDecl.getTargetNamespace());
                }
            }
        }

        /// <summary>
        /// Get a global element declaration
        /// </summary>
        /// <param name="name">the EQName identifying the element declaration</param>
        /// <returns>the element declaration identified by this EQName, if there
        ///is one, otherwise null</returns>
        public ElementDecl getElementDecl(StructuredQName name) {
            ElementDecl d = MapUtils.Get(elementsByName, name);
            if (d == null && isBuiltInNamespace(name.getURI())) {
                config.addSchemaForBuiltInNamespace(name.getURI());
                d = MapUtils.Get(elementsByName, name);
            }
            return d;
        }

        /// <summary>
        /// Get a global element declaration, by fingerprint
        /// </summary>
        /// <param name="fingerprint">the fingerprint of the element name, in the name pool
        /// associated with this PreparedSchema</param>
        /// <returns>the requested element declaration, if found, else null.</returns>
        public ElementDecl getElementDecl(int fingerprint) {
            return elementsByFingerprint.get(fingerprint);
        }

        /// <summary>
        /// Get all global element declarations
        /// </summary>
        /// <returns>an iterator over all the global element declarations registered with this PreparedSchema</returns>
        public IEnumerable<ElementDecl> getElementDeclarations() {
            return elementsByName.Values;
        }

        private bool isBuiltInNamespace(string @namespace) {
            // Throws if the name has a null URI; a no-namespace name is expected to carry the
            // zero-length string.
            return @namespace.Equals(NamespaceConstant.XML) ||
                    @namespace.Equals(NamespaceConstant.FN) ||
                    @namespace.Equals(NamespaceConstant.SCHEMA_INSTANCE);
        }

        /// <summary>
        /// Register a Notation
        /// </summary>
        /// <param name="notation">the new notation to be registered</param>
        public void addNotation(Notation notation) {
            if (notations == null) {
                notations = new Dictionary<StructuredQName, Notation>(20);
            }
            // Both notations and identity constraints are created lazily and follow the attribute
            // rule: a different object with the same name replaces the old one, and only a new
            // object is added to the component list.
            if (MapUtils.Put(notations, notation.getNotationName(), notation) != notation) {
                addComponent(notation);
                targetNamespaces.Add(notation.getTargetNamespace());
            }
        }

        /// <summary>
        /// Get a Notation by name
        /// </summary>
        /// <param name="notationName">the name of the notation to get</param>
        /// <returns>the notation with the given name; or null if it is not defined</returns>
        public Notation getNotation(StructuredQName notationName) {
            if (notations == null) {
                return null;
            }
            return MapUtils.Get(notations, notationName);
        }

        /// <summary>
        /// Get all Notations
        /// </summary>
        /// <returns>a set of all notations, not including any built-in ones</returns>
        public IEnumerable<Notation> getAllNotations() {
            if (notations == null) {
                return new List<Notation>();
            } else {
                return notations.Values;
            }
        }

        /// <summary>
        /// Register an identity constraint
        /// </summary>
        /// <param name="constraint">the identity constraint to be registered</param>
        public void addIdentityConstraint(IdentityConstraint constraint) {
            if (identityConstraints == null) {
                identityConstraints = new Dictionary<StructuredQName, IdentityConstraint>(20);
            }
            if (MapUtils.Put(identityConstraints, constraint.getConstraintName(), constraint) != constraint) {
                addComponent(constraint);
                targetNamespaces.Add(constraint.getTargetNamespace());
            }
        }

        /// <summary>
        /// Get an identity constraint (xs:key, xs:unique, or xs:keyref)
        /// </summary>
        /// <param name="name">the name of the constraint</param>
        /// <returns>the requested identity constraint if found; otherwise null</returns>
        public IdentityConstraint getIdentityConstraint(StructuredQName name) {
            if (identityConstraints == null) {
                return null;
            }
            return MapUtils.Get(identityConstraints, name);
        }

        /// <summary>
        /// Get the identity constraints (xs:key, xs:unique, or xs:keyref) defined in this schema.
        /// </summary>
        /// <returns>an iterator over the identity constraints</returns>
        public IEnumerable<IdentityConstraint> getIdentityConstraints() {
            if (identityConstraints == null) {
                return new List<IdentityConstraint>();
            }
            return identityConstraints.Values;
        }

        /// <summary>
        /// Get the set of target namespaces covered by this PreparedSchema, that is the set of distinct namespace URIs
        /// used in the targetNamespace attribute of schema documents included in the schema. Note that for a so-called
        /// absent namespace, which is one constructed from a schema document that has no targetNamespace attribute or
        /// has a zero-length string as the value of this attribute, the set of target namespaces will contain an entry
        /// for the zero-length string.
        /// </summary>
        /// <returns>The set of distinct namespace URIs found in the schema documents used to construct this schema.</returns>
        public ISet<String> getTargetNamespaces() {
            return targetNamespaces;
        }

        /// <summary>
        /// Get the NamePool used by this PreparedSchema
        /// </summary>
        /// <returns>the name pool</returns>
        public NamePool getNamePool() {
            return namePool;
        }

        /// <summary>
        /// Register a global stylesheet parameter. This throws a SchemaException if another declaration
        /// exists in the schema with the same name.
        /// </summary>
        /// <param name="param">the declaration of the global parameter</param>
        /// <exception cref="SchemaException">if another parameter of the same name is already declared</exception>
        public void addGlobalParam(GlobalParam param) {
            // The new parameter is stored before the duplicate check, so after the exception the
            // map holds the new declaration rather than the old one.
            var old = MapUtils.Put(@params, param.getVariableQName(), param);
            if (old != null && old != param) {
                throw new SchemaException("Duplicate declaration of parameter " + param.getVariableQName().getEQName());
            }
        }

        /// <summary>
        /// Get a global stylesheet parameter (saxon:param) by name
        /// </summary>
        /// <param name="name">the name of the required parameter</param>
        /// <returns>the requested parameter if found, otherwise null</returns>
        public GlobalParam getGlobalParam(StructuredQName name) {
            return MapUtils.Get(@params, name);
        }

        /// <summary>
        /// Get all the global stylesheet parameters declared in this schema
        /// </summary>
        /// <returns>the global parameters (saxon:param)</returns>
        public ICollection<GlobalParam> getGlobalParams() {
            return @params.Values;
        }

        /// <summary>
        /// Copy components of the schema to another PreparedSchema
        /// </summary>
        /// <param name="destination">the PreparedSchema to which they are to be copied</param>
        /// <param name="compiler">machinery for reporting any errors found</param>
        /// <exception cref="SchemaException">if duplicate or inconsistent components are found</exception>
        public void copyTo(PreparedSchema destination, SchemaCompiler compiler) {
            // Order matters: consistency is checked against the destination before anything is
            // copied, so a duplicate leaves the destination untouched. Fixup actions collected
            // during the check run only after the copy, so they see the merged contents.
            IList<Action> fixupActions = new List<Action>();
            checkConsistency(destination, compiler, fixupActions);
            copyWithoutChecking(destination);
            foreach (Action a in fixupActions) {
                try {
                    a.Invoke();
                } catch (XPathException e) {
                    // Any XPathException from a fixup action is rethrown as a SchemaException,
                    // which is what callers of copyTo expect.
                    throw new SchemaException(e);
                }
            }
        }

        private void copyWithoutChecking(PreparedSchema destination) {
            // Types are copied through destination.addType, so a destination type at an equal or
            // higher redefinition level is kept rather than overwritten.
            foreach (StructuredQName fp in MapUtils.KeySet(typesByName)) {
                SchemaType st = MapUtils.Get(typesByName, fp);
                destination.addType(st);
            }
            foreach (UserDefinedType st in anonymousTypesByName.Values) {
                destination.addAnonymousType(st);
            }
            foreach (ElementDecl e in elementsByName.Values) {
                destination.addElementDecl(e);
            }
            foreach (AttributeDecl a in attributesByName.Values) {
                destination.addAttributeDecl(a);
            }
            foreach (ModelGroupDefinition g in groups.Values) {
                destination.addGroup(g);
            }
            foreach (AttributeGroupDecl ag in attributeGroups.Values) {
                destination.addAttributeGroup(ag);
            }
            if (notations != null) {
                foreach (Notation n in notations.Values) {
                    destination.addNotation(n);
                }
            }
            if (identityConstraints != null) {
                foreach (IdentityConstraint ic in identityConstraints.Values) {
                    destination.addIdentityConstraint(ic);
                }
            }

            // The add methods above already append newly registered components to
            // destination.components; this set stops the remaining components, such as anonymous
            // types or ones not kept in a map, from being added a second time.
            ISet<UserSchemaComponent> destinationComponents = new HashSet<UserSchemaComponent>();
            if (destination.components != null) {
                SetUtils.AddAll(destinationComponents, destination.components);
            }
            if (components != null) {
                foreach (UserSchemaComponent c in components) {
                    if (!destinationComponents.Contains(c)) {
                        destination.addComponent(c);
                    }
                }
            }
            // The index of extensions of built-in types is copied entry by entry so the
            // destination builds its own sets rather than sharing this schema's.
            if (extensionsOfBuiltInTypes != null) {
                var iter = extensionsOfBuiltInTypes.keyIterator();
                while (iter.hasNext()) {
                    int fp = iter.next();
                    var types = getExtensionsOfBuiltInType(fp);
                    foreach (UserComplexType uct in types) {
                        destination.registerExtensionOfBuiltInType(fp, uct);
                    }
                }
            }
            // checkConsistency has already rejected every parameter whose name exists in the
            // destination, so a duplicate here means the two steps disagree and is raised as an
            // IllegalStateException rather than a schema error.
            foreach (var param in @params.Values) {
                try {
                    destination.addGlobalParam(param);
                } catch (SchemaException e) {
                    throw new IllegalStateException(e);
                }
            }
        }

        /// <summary>
        /// Reports every clash between this schema and the destination through the compiler before
        /// throwing once, so the user sees all duplicates together. Named types, model groups and
        /// attribute groups clash only when their redefinition levels are equal; a different level
        /// means one redefines the other and is accepted. Despite its name, the flag ok becomes
        /// true when an error has been found.
        /// </summary>
        private void checkConsistency(PreparedSchema destination, SchemaCompiler compiler, IList<Action> fixupActions) {
            bool ok = false;
            foreach (StructuredQName fp in MapUtils.KeySet(typesByName)) {
                SchemaType st = MapUtils.Get(typesByName, fp);
                // getSchemaType also answers for built-in xs: names, so a user type named like a
                // built-in is compared against the built-in type.
                SchemaType st2 = destination.getSchemaType(fp);
                if (st2 != null && st.getRedefinitionLevel() == st2.getRedefinitionLevel() && !st.isSameType(st2)) {
                    string w = "";
                    if (st2 is SourceLocator) {
                        w = existingLocation((SourceLocator)st2);
                    }
                    compiler.error("Duplicate type " + Err.wrap(st.getDisplayName()) + w, st is Location ? (Location)st : null);
                    ok = true;
                }
            }
            foreach (UserDefinedType st in anonymousTypesByName.Values) {
                var st2 = destination.getSchemaType(st.getTypeName());
                if (st2 != null && !st.isSameType(st2)) {
                    string w = "";
                    if (st2 is SourceLocator) {
                        w = existingLocation((SourceLocator)st2);
                    }
                    compiler.error("Duplicate type " + Err.wrap(st.getName()) + w, st);
                    ok = true;
                }
            }
            foreach (ElementDecl e in elementsByName.Values) {
                var e2 = destination.getElementDecl(e.getComponentName());
                if (e2 != null && !e2.isSameDeclaration(e)) {
                    string existing = existingLocation(e2);
                    compiler.error("Duplicate element declaration " + Err.wrap(e.getDisplayName(), Err.ELEMENT) + existing, e);
                    ok = true;
                }
            }
            foreach (AttributeDecl a in attributesByName.Values) {
                AttributeDecl a2 = destination.getAttributeDecl(a.getComponentName());
                if (a2 != null && !a2.isSameDeclaration(a)) {
                    string existing = existingLocation(a2);
                    compiler.error("Duplicate attribute declaration " + Err.wrap(a.getDisplayName()) + existing, a);
                    ok = true;
                }
            }
            foreach (ModelGroupDefinition g in groups.Values) {
                ModelGroupDefinition g2 = destination.getGroup(g.getModelGroupName());
                if (g2 != null && g2.getRedefinitionLevel() == g.getRedefinitionLevel() && !g2.isSameGroup(g)) {
                    string existing = existingLocation(g2);
                    compiler.error("Duplicate group declaration " + Err.wrap(g.getName()) + existing, g);
                    ok = true;
                }
            }
            foreach (AttributeGroupDecl ag in attributeGroups.Values) {
                AttributeGroupDecl ag2 = destination.getAttributeGroup(ag.getAttributeGroupName());
                if (ag2 != null && ag2.getRedefinitionLevel() == ag.getRedefinitionLevel() && !ag2.isSameDeclaration(ag)) {
                    string existing = existingLocation(ag2);
                    compiler.error("Duplicate attribute group declaration " + Err.wrap(ag.getDisplayName()) + existing, ag);
                    ok = true;
                }
            }
            if (notations != null) {
                foreach (Notation n in notations.Values) {
                    Notation n2 = destination.getNotation(n.getNotationName());
                    // The same notation object present in both schemas is skipped by identity
                    // before the structural comparison.
                    if (n2 != null && n2 != n && !n.isSameDeclaration(n2)) {
                        string existing = existingLocation(n2);
                        compiler.error("Duplicate notation declaration " + Err.wrap(n.getName()) + existing, n);
                        ok = true;
                    }
                }
            }
            if (identityConstraints != null) {
                foreach (IdentityConstraint ic in identityConstraints.Values) {
                    IdentityConstraint ic2 = destination.getIdentityConstraint(ic.getConstraintName());
                    if (ic2 != null && !ic2.isSameDeclaration(ic)) {
                        string existing = existingLocation(ic2);
                        compiler.error("Duplicate identity constraint name " + Err.wrap(ic.getName()) + existing, ic);
                        ok = true;
                    }
                }
            }
            // Any parameter name already present in the destination is an error, even when it is
            // the same declaration, unlike the other component kinds.
            foreach (var param in @params.Values) {
                var param2 = destination.getGlobalParam(param.getVariableQName());
                if (param2 != null) {
                    compiler.error("Duplicate saxon:param declaration " + param.getVariableQName().getEQName(), param);
                    ok = true;
                }
            }

            if (ok) {
                throw new SchemaException("Duplicated components found in schema");
            }
        }

        private string existingLocation(SourceLocator existing) {
            // A line number below 1 means no usable source position, which is taken to mean the
            // component came from an imported or precompiled source.
            if (existing.getLineNumber() < 1) {
                return " - previously defined in imported component";
            } else {
                return " - previously defined on line " + existing.getLineNumber() +
                        " of " + existing.getSystemId();
            }
        }

        /// <summary>
        /// Validate the components in this PreparedSchema, by checking each component for
        /// conformance to the rules in the specification. This method also fixes up
        /// all references between schema components, for example the reference from an
        /// element declaration to a named type.
        /// </summary>
        /// <param name="compiler">error reporter and name fixup</param>
        /// <returns>true if the schema components are all OK</returns>
        public bool validate(SchemaCompiler compiler) {
            // Steps run in this order: references are fixed up first, since substitution groups
            // and component validation both need resolved targets; identity constraints are
            // type-checked only once every component has passed.
            bool ok = true;

            // Throws SchemaException if any reference failed to resolve, so later steps never see
            // dangling references unless the compiler allows them.
            fixupComponentReferences(compiler);
            foreach (ElementDecl ed in elementsByName.Values) {
                ed.fixupSubstitutionGroup(compiler);
            }
            if (components != null) {
                foreach (UserSchemaComponent component in components) {
                    // The &= keeps ok false once any component fails; later components are still
                    // validated so all errors get reported, but no further working types are
                    // published.
                    ok &= component.validate(compiler);
                    if (ok && component is SimpleTypeDefinition) {
                        // fixup the references to this type where they are resolved from the symbol space
                        UserSimpleType target = ((SimpleTypeDefinition)component).getWorkingType();
                        // A simple type definition's working type replaces the entry in
                        // typesByName, so later name lookups return the validated UserSimpleType
                        // rather than the definition object.
                        MapUtils.Put(typesByName, target.getTypeName(), target);
                    }
                }
            }
            if (ok) {
                compiler.typeCheckIdentityConstraints();
            }
            // The pending component list is dropped whatever the outcome, so a second validate
            // call does no fixup or component validation, and a later copyTo or merge carries no
            // pending components from this schema.
            components = null;

            if (ok) {
                // Only a schema whose components all validated is registered with the
                // configuration.
                config.addSchema(this);
            }
            return ok;
        }

        /// <summary>
        /// Validate a SchemaComponentReference: that is, check that a reference from one schema
        /// component (such as an element declaration) to another (such as its declared type name)
        /// can be resolved to a target component in the symbol space
        /// </summary>
        /// <param name="ref">the component reference</param>
        /// <param name="compiler">for error reporting</param>
        /// <param name="fatal">if true, report any error always as a fatal error; if false,
        /// tolerate the error if the compiler has chosen error tolerance.</param>
        /// <returns>the target component if the reference is dangling or has been resolved; otherwise null</returns>
        public static SchemaComponent validateReference(ComponentReference @ref, SchemaCompiler compiler, bool fatal) {
            // A reference already marked dangling returns its current target with no new
            // resolution attempt and no fresh error.
            if (@ref.isDangling()) {
                return @ref.getTarget();
            }
            @ref.tryToResolve(compiler, fatal);
            if (@ref.isResolved()) {
                return @ref.getTarget();
            }
            string symbolSpaceName = SymbolSpace.getSymbolSpaceName(@ref.getSymbolSpace());
            string reason = "has not been declared";
            // Names in the XML Schema namespace get a different message, because they can only be
            // built-in names and cannot be declared by the user.
            if (@ref.getTargetComponentName().hasURI(NamespaceConstant.SCHEMA)) {
                reason = "is not defined in the XML Schema namespace";
            }
            string message = "The " + symbolSpaceName + " " +
                   Err.wrap(@ref.getTargetComponentName().getDisplayName()) +
                    " is referenced, but " + reason;
            // The compiler decides whether this missing name is reported at all; either way the
            // method returns null for an unresolved reference.
            if (compiler.reportMissingComponent(symbolSpaceName, @ref.getTargetComponentName())) {
                // Whether it is an error or a warning depends on the fatal flag and on the
                // compiler's tolerance of dangling references.
                if (fatal || !compiler.isAllowDanglingReferences()) {
                    compiler.error(message, @ref);
                } else {
                    compiler.warning(message, @ref);
                }
            }
            return null;
        }

        /// <summary>
        /// Combine this PreparedSchema with another, producing a new PreparedSchema containing the
        /// aggregate of the information held in both. This does not change either of the original schemas,
        /// all the information is copied.
        /// </summary>
        /// <param name="ps1"> the first PreparedSchema to be merged</param>
        /// <param name="ps2"> the second PreparedSchema to be merged</param>
        /// <returns>the new PreparedSchema containing the combined information</returns>
        /// <exception cref="SchemaException">if the schemas are inconsistent, or were not compiled
        /// with the same Configuration</exception>
        public static PreparedSchema merge(PreparedSchema ps1, PreparedSchema ps2) {
            // Merging is refused unless both schemas share the same configuration object, since
            // fingerprints are only meaningful within one name pool; the pool taken from ps1 is
            // used to name clashing fingerprints in error messages.
            if (ps1.config != ps2.config) {
                throw new SchemaException("The two schemas to be merged must use the same EnterpriseConfiguration");
            }
            NamePool pool = ps1.config.getNamePool();

            PreparedSchema ps = new PreparedSchema(ps1.config);
            // Each combine call may hand back one of the source dictionaries itself when the other
            // side is null, so the merged schema can share a map with ps1 or ps2 rather than
            // owning a fresh copy.
            ps.attributesByName = combine(ps1.attributesByName, ps2.attributesByName, "Attribute declaration");
            ps.attributesByFingerprint = combine(ps1.attributesByFingerprint, ps2.attributesByFingerprint, pool, "Attribute declaration");
            ps.attributeGroups = combine(ps1.attributeGroups, ps2.attributeGroups, "Attribute group");
            ps.groups = combine(ps1.groups, ps2.groups, "Model group");
            ps.typesByName = combine(ps1.typesByName, ps2.typesByName, "Type");
            ps.anonymousTypesByName = combine(ps1.anonymousTypesByName, ps2.anonymousTypesByName, "Anonymous type");
            ps.elementsByName = combine(ps1.elementsByName, ps2.elementsByName, "Element declaration");
            ps.elementsByFingerprint = combine(ps1.elementsByFingerprint, ps2.elementsByFingerprint, pool, "Element declaration");
            ps.notations = combine(ps1.notations, ps2.notations, "Notation");
            ps.identityConstraints = combine(ps1.identityConstraints, ps2.identityConstraints, "Identity constraint");
            // do not copy the localLicenseId; the license needs to be checked by each component separately
            if (ps1.components != null || ps2.components != null) {
                ps.components = new List<UserSchemaComponent>((ps1.components == null ? 0 : ps1.components.Count) +
                                                                      (ps2.components == null ? 0 : ps2.components.Count));
            }

            if (ps1.components != null) {
                ListUtils.AddAll(ps.components, ps1.components);
            }
            if (ps2.components != null) {
                ListUtils.AddAll(ps.components, ps2.components);
            }
            SetUtils.AddAll(ps.targetNamespaces, ps1.targetNamespaces);
            SetUtils.AddAll(ps.targetNamespaces, ps2.targetNamespaces);
            return ps;
        }

        /// <summary>
        /// Builds a new map holding every entry of both inputs. A name present in both with
        /// different objects is an error only if the two components identify differently; when they
        /// identify the same (same line and system id, or same type EQName), the entry from m2 wins
        /// because it is written last. If either input is null the other is returned as is, without
        /// copying.
        /// </summary>
        private static IDictionary<StructuredQName, T> combine<T>(IDictionary<StructuredQName, T> m1,
            IDictionary<StructuredQName, T> m2,
            string kind)
            where T : SchemaComponent {
            if (m1 == null) {
                return m2;
            }
            if (m2 == null) {
                return m1;
            }
            Dictionary<StructuredQName, T> m = new Dictionary<StructuredQName, T>(m1.Count + m2.Count);
            foreach (StructuredQName fp in MapUtils.KeySet(m1)) {
                T a = MapUtils.Get(m1, fp);
                T b = MapUtils.Get(m2, fp);
                // The check compares references, not equality: the same component object reached
                // through both schemas is never treated as a duplicate.
                if (b != null && (object)b != (object)a) {
                    string locA = identify(a);
                    string locB = identify(b);
                    if (!locA.Equals(locB)) {
                        throw new SchemaException(kind + " " + fp.getDisplayName() +
                                " is defined in more than one schema document (" +
                                locA + ", " + locB + ")");
                    }
                }
                MapUtils.Put(m, fp, a);
            }
            foreach (StructuredQName fp in MapUtils.KeySet(m2)) {
                MapUtils.Put(m, fp, MapUtils.Get(m2, fp));
            }
            return m;
        }

        /// <summary>
        /// Produces the string used both to decide whether two clashing components count as the
        /// same definition and to describe them in the error. Structures give "line 12 of
        /// file.xsd"; other types give their EQName; anything else falls back to its runtime class
        /// name, so two such components of one class are always taken as identical.
        /// </summary>
        private static string identify(SchemaComponent component) {
            if (component is SchemaStructure) {
                SchemaStructure e = (SchemaStructure)component;
                return "line " + e.getLineNumber() + " of " + e.getSystemId();
            } else if (component is SchemaType) {
                return ((SchemaType)component).getEQName();
            } else {
                return component.GetType().Name;
            }
        }

        /// <summary>
        /// Fingerprint-keyed twin of the dictionary combine above, with the same null handling,
        /// duplicate rule and m2-wins order; the name pool turns the clashing fingerprint back into
        /// an EQName for the message.
        /// </summary>
        private static IntHashMap<T> combine<T>(IntHashMap<T> m1, IntHashMap<T> m2, NamePool pool, string kind)
            where T : SchemaStructure {
            if (m1 == null) {
                return m2;
            }
            if (m2 == null) {
                return m1;
            }
            IntHashMap<T> m = new IntHashMap<T>(m1.size() + m2.size());
            var it = m1.keyIterator();
            while (it.hasNext()) {
                int fp = it.next();
                T a = m1.get(fp);
                T b = m2.get(fp);
                if (b != null && (object)b != (object)a) {
                    string locA = identify((SchemaComponent)a);
                    string locB = identify((SchemaComponent)b);
                    if (!locA.Equals(locB)) {
                        throw new SchemaException(kind + " " + pool.getEQName(fp) +
                                " is defined in more than one schema document (" +
                                locA + ", " + locB + ")");
                    }
                }
                m.put(fp, a);
            }
            it = m2.keyIterator();
            while (it.hasNext()) {
                int fp = it.next();
                m.put(fp, m2.get(fp));
            }
            return m;
        }

        /// <summary>
        /// Test whether a given notation has been declared
        /// </summary>
        /// <param name="uri">The namespace URI of the notation name</param>
        /// <param name="local">The local part of the notation name</param>
        /// <returns>True if a notation of this name has been declared</returns>
        public bool isDeclaredNotation(string uri, string local) {
            // The empty prefix is irrelevant here, as the lookup depends only on the URI and local
            // name.
            return notations != null && MapUtils.Get(notations, new StructuredQName("", uri, local)) != null;
        }

    }

}
