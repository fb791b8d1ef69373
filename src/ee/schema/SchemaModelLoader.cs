/*
 * Reads a compiled schema component model document as a stream of parse events and rebuilds from
 * it a PreparedSchema of element, attribute, type, group, notation, wildcard and
 * identity-constraint components. Each start tag gets a handler from the handler on top of a
 * stack. That handler builds a component, registers it by id, and records each cross-reference as
 * a fixup or each state-machine transition as a pending edge, because the item referred to may
 * appear later in the document. After the whole document has been read and its checksum checked,
 * load resolves the fixups, then wires the pending edges, then gives the schema to a schema
 * compiler, handles substitution groups and elaborates the registered components. Schema errors at
 * any stage reach the caller as XPathException.
 */
using System;
using Saxon.Eej.config;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    /**
     * This class handles the loading of a compiled schema component model document describing an XSD schema.
     * The components are loaded into a {@link PreparedSchema} object. Errors located while loading the
     * schema are reported as an XPathException.
     */

    public class SchemaModelLoader : Hej.@event.ProxyReceiver
    {
        /// <summary>
        /// The configuration given to the constructor, cast once to EnterpriseConfiguration; the
        /// constructor throws there if it is any other kind.
        /// </summary>
        private readonly EnterpriseConfiguration config;

        /// <summary>
        /// Created near the start of each load call; edge wiring, the substitution-group pass and
        /// elaboration all use it, so it is only usable once load is running.
        /// </summary>
        private SchemaCompiler compiler;

        /// <summary>
        /// Every component that carries an id, keyed by that id. Fixups, pending edges and
        /// makeTypeReference find their targets here, so a component must be put here during
        /// parsing for any reference to it to resolve. The 100 is only the initial capacity.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, Hej.type.SchemaComponent> components =
            new System.Collections.Generic.Dictionary<string, Hej.type.SchemaComponent>(100);

        /// <summary>
        /// Compositors built by ModelGroupHandler, which have no id and so cannot go in components;
        /// load elaborates them after the id-keyed components.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Hej.type.SchemaComponent> anonComponents =
            new System.Collections.Generic.HashSet<Hej.type.SchemaComponent>(100);

        /// <summary>
        /// Deferred references in creation order, which is document order; load applies each one
        /// once, after parsing and before any pending edge is wired.
        /// </summary>
        private readonly System.Collections.Generic.IList<Fixup> fixups = new System.Collections.Generic.List<Fixup>();
        /// <summary>
        /// The result of load. Handlers add global declarations, types, attribute groups, model
        /// groups and notations to it while parsing.
        /// </summary>
        readonly PreparedSchema schema;
        /// <summary>
        /// Set in load to the NamespaceReducer that feeds this receiver, so handlers see the
        /// bindings in scope at the element being processed; compiled expressions and facets build
        /// a NamespaceMap from it when they need to keep those bindings.
        /// </summary>
        private Hej.om.NamespaceResolver namespaceResolver;
        /// <summary>
        /// Name of the latest start tag, used by startElement to pick the handler and to word its
        /// error.
        /// </summary>
        private Hej.om.NodeName elementName;
        /// <summary>
        /// One handler per open element: startElement pushes and endElement pops, so the top is the
        /// innermost open element's handler, which is asked for the handler of the next child.
        /// </summary>
        private readonly System.Collections.Generic.Stack<SCMNodeHandler> handlerStack =
            new System.Collections.Generic.Stack<SCMNodeHandler>();

        /// <summary>
        /// State-machine transitions read during parsing and wired only in load, after fixups,
        /// because their terms and target states may not exist yet when the edge is read.
        /// </summary>
        readonly System.Collections.Generic.IList<PendingEdge> pendingEdges =
            new System.Collections.Generic.List<PendingEdge>();

        // The particle that refers to each element declaration or wildcard, for the edges whose term it is.
        private readonly System.Collections.Generic.Dictionary<Hej.type.SchemaComponent, Particle> termParticles =
            new System.Collections.Generic.Dictionary<Hej.type.SchemaComponent, Particle>(System.Collections.Generic.ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Value of the dmk attribute on the root element, or null; when it is set, load requires a
        /// correct checksum even if the document carried none.
        /// </summary>
        private string dmk;

        /// <summary>
        /// Codes that tell Fixup.apply which property of its source to set. Only equality matters:
        /// apply switches on them, and a code it does not list is ignored.
        /// </summary>
        private const int FIXUP_ELEMENT_TYPE = 1;
        private const int FIXUP_ELEMENT_SUBSTITUTION_GROUP = 2;
        private const int FIXUP_ATTRIBUTE_TYPE = 11;
        private const int FIXUP_ALTERNATIVE_TYPE = 12;
        private const int FIXUP_COMPLEX_TYPE_BASE_TYPE = 21;
        private const int FIXUP_COMPLEX_TYPE_SIMPLE_TYPE = 22;
        private const int FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX = 23;
        private const int FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE = 24;

        private const int FIXUP_SIMPLE_TYPE_ITEM_TYPE = 31;
        private const int FIXUP_SIMPLE_TYPE_MEMBER_TYPE = 32;
        private const int FIXUP_SIMPLE_TYPE_BASE_TYPE = 33;

        private const int FIXUP_ATTRIBUTE_USE_DECLARATION = 41;
        private const int FIXUP_ATTRIBUTE_WILDCARD_REF = 42;

        private const int FIXUP_ELEMENT_PARTICLE_REF = 51;
        private const int FIXUP_ELEMENT_WILDCARD_REF = 52;

        private const int FIXUP_MODEL_GROUP_PARTICLE_REF = 61;
        private const int FIXUP_KEYREF_KEY = 62;

        private const int FIXUP_IDENTITY_CONSTRAINT_REF = 63;

        /// <summary>
        /// Bit flags for final and block values; parseFinalOrBlock ORs them, so each is a distinct
        /// power of two. For example "restriction substitution" gives 1 | 16 = 17.
        /// </summary>
        private const int DERIVATION_RESTRICTION = 1;
        private const int DERIVATION_EXTENSION = 2;
        private const int DERIVATION_UNION = 4;
        private const int DERIVATION_LIST = 8;
        private const int DERIVE_BY_SUBSTITUTION = 16;


        /// <summary>
        /// Events pass through this receiver on to a Sink, so the loader only observes the
        /// document.
        /// </summary>
        public SchemaModelLoader(Hej.Configuration config)
            : base((new Hej.@event.Sink(config.makePipelineConfiguration())))
        {
            // Turns off schema validation in this receiver's pipeline parse options, so the model
            // document is not itself validated against a schema.
            getPipelineConfiguration().getParseOptions().setSchemaValidationMode(Hej.lib.Validation.SKIP);
            this.config = (EnterpriseConfiguration)config;
            // The schema is created with the loader, not inside load, and load returns this same
            // object.
            this.schema = new PreparedSchema((EnterpriseConfiguration)config);
        }


        /// <summary>
        /// Parses the document, checks its checksum, then resolves everything in a set order:
        /// fixups, then edges, then the compiler hand-over, substitution groups and elaboration.
        /// Each later step reads what the earlier ones set up.
        /// </summary>
        public PreparedSchema load(Saxon.Ejavax.xml.transform.Source source)
        {
            Hej.@event.PipelineConfiguration pipe = config.makePipelineConfiguration();
            pipe.getParseOptions().setSchemaValidationMode(Hej.lib.Validation.SKIP);
            pipe.setHostLanguage(Saxon.Api.HostLanguage.XML_SCHEMA);
            // The reducer sits between the checksum filter and this loader, so namespace lookups
            // made by handlers reflect the element currently being read.
            Hej.@event.NamespaceReducer pushToThis = new Hej.@event.NamespaceReducer(this);
            namespaceResolver = pushToThis;
            compiler = config.newSchemaCompiler();
            // With setCheckExistingChecksum(true) the filter compares against a checksum stored in
            // the document; the outcome is read after sending.
            Hej.@event.CheckSumFilter check = new Hej.@event.CheckSumFilter(pushToThis);
            check.setCheckExistingChecksum(true);

            // Drives the whole parse: every startElement, characters and endElement call on this
            // loader happens inside it, so components, fixups and pending edges are complete when
            // it returns.
            Hej.@event.Sender.send(source, check, null);
            // A wrong checksum is fatal when the document carried one or when the root had a dmk
            // attribute; a document with neither is accepted without a checksum.
            if (!check.isChecksumCorrect())
            {
                if (check.isChecksumFound() || dmk != null)
                {
                    throw new Hej.trans.XPathException("Invalid checksum in compiled schema file");
                }
            }

            try
            {
                // Fixups run first. They attach types, targets and wildcards, and the
                // element-particle and wildcard-particle fixups fill termParticles, which the edge
                // loop reads.
                foreach (var fixup in fixups)
                {
                    fixup.apply(this);
                }

                // States are looked up by number here rather than at parse time, since an edge can
                // point to a state whose element comes later in the document.
                foreach (var pe in pendingEdges)
                {
                    Eej.ee.schema.fsa.DeterminizedState fromState = (Eej.ee.schema.fsa.DeterminizedState)pe.machine.getState(pe.fromState);
                    Eej.ee.schema.fsa.DeterminizedState toState = (Eej.ee.schema.fsa.DeterminizedState)pe.machine.getState(pe.toState);
                    // "##afterMax" is a marker from a state's afterMax attribute, not a component
                    // id; it becomes that state's max transition carrying the shared
                    // MaxOccursTerm.
                    if (pe.termId.Equals("##afterMax"))
                    {
                        Term term = Eej.ee.schema.fsa.Edge.MaxOccursTerm.getInstance();
                        Eej.ee.schema.fsa.Edge edge = new Eej.ee.schema.fsa.Edge();
                        edge.setTerm(term);
                        edge.setTargetState(toState);
                        fromState.setMaxTransition(edge);
                    }
                    else
                    {
                        // Any other term id names an element declaration or wildcard registered in
                        // components; a null result stops the load with SchemaException.
                        Term term = (Term)MapUtils.Get(components, pe.termId);
                        if (term == null)
                        {
                            throw new Hej.type.SchemaException("Unresolved reference to term " + pe.termId);
                        }
                        Eej.ee.schema.fsa.Edge edge = new Eej.ee.schema.fsa.Edge();
                        edge.setTargetState(toState);
                        edge.setTerm(term);
                        // Attaches the particle recorded for this term by the particle fixups; a
                        // term that no particle fixup recorded has no entry in termParticles.
                        edge.setParticle(MapUtils.Get(termParticles, (Hej.type.SchemaComponent)term));
                        // Element declarations become specific transitions; every other term is
                        // added as a wildcard transition.
                        if (term is ElementDecl)
                        {
                            fromState.addSpecificTransition(edge, compiler);
                        }
                        else
                        {
                            fromState.addWildcardTransition(compiler, edge);
                        }
                    }
                }

                // The compiler receives the schema only after all references and edges are wired,
                // and before the two passes that use it.
                compiler.setPreparedSchema(schema);

                // Substitution groups are handled for every global element declaration before any
                // component is elaborated.
                foreach (Hej.type.SchemaComponent c in components.Values)
                {
                    if (c is ElementDecl && ((ElementDecl)c).isGlobal())
                    {
                        ((ElementDecl)c).fixupSubstitutionGroup(compiler);
                    }
                }
                // Components with ids are elaborated first, then the anonymous compositors;
                // components that are not UserSchemaComponent are skipped in both loops.
                foreach (Hej.type.SchemaComponent c in components.Values)
                {
                    if (c is UserSchemaComponent)
                    {
                        ((UserSchemaComponent)c).elaborate(compiler);
                    }
                }
                foreach (Hej.type.SchemaComponent c in anonComponents)
                {
                    if (c is UserSchemaComponent)
                    {
                        ((UserSchemaComponent)c).elaborate(compiler);
                    }
                }

            }
            catch (Hej.type.SchemaException e)
            {
                // Schema errors from fixups, edge wiring, substitution groups or elaboration reach
                // the caller as XPathException.
                throw new Hej.trans.XPathException(e);
            }

            return schema;
        }

        /// <summary>
        /// The root element gets a SchemaHandler whatever its name; every deeper element gets
        /// whatever the parent handler's handleChildElement returns for its local name. A parent's
        /// processElementStart runs at its own start tag, before any child tag is read, so the
        /// fields it sets there (declaration, type, particle, group) are ready when it creates
        /// child handlers.
        /// </summary>
        public override void startElement(Hej.om.NodeName elemName, Hej.type.SchemaType type, Hej.om.AttributeMap attributes, Hej.om.NamespaceMap namespaces, Hej.s9api.Location location, int properties)
        {
            this.elementName = elemName;
            SchemaModelLoader.SCMNodeHandler handler;
            if (handlerStack.Count == 0)
            {
                handler = new SchemaModelLoader.SchemaHandler();
            }
            else
            {
                handler = handlerStack.Peek().handleChildElement(elementName.getLocalPart());
                // An element the parent does not recognise fails the load instead of being
                // skipped; the message names the parent handler's class.
                if (handler == null)
                {
                    throw new Hej.trans.XPathException("No handler defined for element " + elementName.getLocalPart()
                        + " in " + handlerStack.Peek().GetType().Name);
                }
            }
            // The loader must be set before processElementStart: handlers read loader state there,
            // and AttributeGroupHandler creates its group inside setSchemaModelLoader.
            handler.setSchemaModelLoader(this);
            handlerStack.Push(handler);
            try
            {
                handler.processElementStart(elementName.getLocalPart(), attributes);
            }
            catch (Hej.type.SchemaException e)
            {
                // Schema errors raised while building a component become XPathException at once,
                // which ends the parse inside Sender.send.
                throw new Hej.trans.XPathException(e);
            }
        }

        /// <summary>
        /// Whitespace between elements is ignored; any other text fails the load.
        /// </summary>
        public override void characters(Hej.str.UnicodeString chars, Hej.s9api.Location locationId, int properties)
        {
            if (!Hej.value.Whitespace.isAllWhite(chars))
                throw new Hej.trans.XPathException("Character content not allowed in SCM document");
        }

        /// <summary>
        /// Pops before calling processElementEnd; ValueConstraintHandler is the only handler that
        /// does work here, building its value from the items its children appended.
        /// </summary>
        public override void endElement()
        {
            SCMNodeHandler handler = handlerStack.Pop();
            handler.processElementEnd();
        }

        /// <summary>
        /// Null reads as false. After trimming, only "1" and "true" read as true, compared
        /// case-sensitively, so "TRUE", "yes" and "0" all give false.
        /// </summary>
        private static bool toBoolean(string s)
        {
            if (s == null)
            {
                return false;
            }
            s = s.Trim();
            return s.Equals("1") || s.Equals("true");
        }

        /// <summary>
        /// Turns a whitespace-separated final or block list into a mask of derivation flags. Null
        /// gives 0, and "#all" after trimming gives the whole allowed mask. Each token must be one
        /// of five keywords and lie within allowed, else SchemaException. With allowed = 1|2|16 =
        /// 19: "restriction extension" gives 3, "#all" gives 19, and "list" maps to 8, where 8
        /// &amp; ~19 = 8, so it is rejected.
        /// </summary>
        public static int parseFinalOrBlock(string attrName, string finalValue, int allowed)
        {
            if (finalValue == null)
            {
                return 0;
            }
            if (Hej.value.Whitespace.trim(finalValue).Equals("#all"))
            {
                return allowed;
            }
            int result = 0;

            Saxon.Ejava.util.StringTokenizer tok = new Saxon.Ejava.util.StringTokenizer(finalValue, " \t\n\r", false);
            while (tok.hasMoreTokens())
            {
                string t = tok.nextToken();
                int x;
                switch (t)
                {
                    case "union":
                        x = DERIVATION_UNION;
                        break;

                    case "list":
                        x = DERIVATION_LIST;
                        break;

                    case "restriction":
                        x = DERIVATION_RESTRICTION;
                        break;

                    case "extension":
                        x = DERIVATION_EXTENSION;
                        break;

                    case "substitution":
                        x = DERIVE_BY_SUBSTITUTION;
                        break;

                    default:
                        throw new Hej.type.SchemaException("Invalid " + Hej.trans.Err.wrap(attrName, Hej.trans.Err.ATTRIBUTE) + " value "
                                + Hej.trans.Err.wrap(t, Hej.trans.Err.VALUE));

                }
                // A token is rejected if any of its bits lies outside allowed.
                if ((x & ~allowed) != 0)
                {
                    throw new Hej.type.SchemaException("The " + Hej.trans.Err.wrap(attrName, Hej.trans.Err.ATTRIBUTE) + " value " + Hej.trans.Err.wrap(t, Hej.trans.Err.VALUE) + " is not allowed here");
                }
                // Repeated tokens do no harm: OR-ing the same bit twice leaves the mask unchanged.
                result |= x;
            }
            return result;
        }

        /// <summary>
        /// Builds a type reference already pointing at its target. An id starting with "#" names a
        /// built-in type by the local name after the hash, e.g. "#decimal" looks up "decimal". Any
        /// other id is looked up in components; only Fixup.apply calls this, so every component is
        /// registered by then.
        /// </summary>
        private TypeReference makeTypeReference(string targetId)
        {
            if (targetId.StartsWith("#"))
            {

                Hej.type.SchemaType stype = Hej.type.BuiltInType.getSchemaTypeByLocalName(targetId.Substring(1));
                TypeReference typeReference = new TypeReference(stype.getFingerprint(), config, null);
                typeReference.setTarget(stype);
                return typeReference;
            }
            else
            {

                Hej.type.SchemaType stype = (Hej.type.SchemaType)MapUtils.Get<string, Hej.type.SchemaComponent>(components, targetId);
                TypeReference typeReference = new TypeReference(stype.getFingerprint(), config, null);
                typeReference.setTarget(stype);
                return typeReference;
            }
        }


        /// <summary>
        /// Base of all the per-element handlers. Each is created by its parent's handleChildElement
        /// (the root one by startElement), then receives the loader, then gets processElementStart,
        /// then creates handlers for its children, then gets processElementEnd at its end tag.
        /// </summary>
        private abstract class SCMNodeHandler
        {
            /// <summary>
            /// Set by setSchemaModelLoader after construction, so it is still null inside
            /// constructors.
            /// </summary>
            protected internal SchemaModelLoader loader;

            public abstract void processElementStart(string localName, Hej.om.AttributeMap attributes);

            /// <summary>
            /// Returns the handler for a child element with the given local name, or null, which
            /// makes startElement reject the child.
            /// </summary>
            public abstract SchemaModelLoader.SCMNodeHandler handleChildElement(string localName);

            public abstract void processElementEnd();

            public virtual void setSchemaModelLoader(SchemaModelLoader loader)
            {
                this.loader = loader;
            }
        }


        /// <summary>
        /// Handles the root element: checks its XSD version requirement, records dmk, and gives
        /// each top-level component element a fresh handler.
        /// </summary>
        private class SchemaHandler : SchemaModelLoader.SCMNodeHandler
        {
            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string xsdVersion = attributes.getValue("", "xsdVersion");
                if (xsdVersion != null)
                {
                    // Ordinal string comparison with the configured XSD version: "1.1" is refused
                    // when the configuration says "1.0", while an equal or lower value passes.
                    if (String.Compare(xsdVersion, loader.config.getConfigurationProperty<string>(Hej.lib.Feature<string>.XSD_VERSION), StringComparison.Ordinal) > 0)
                    {
                        throw new Hej.type.SchemaException(
                                "Imported schema component model requires XSD version " + xsdVersion);
                    }
                }
                // Stored on the loader even when null, because load's checksum rule reads it after
                // parsing.
                loader.dmk = attributes.getValue("", "dmk");
                if (loader.dmk != null)
                {
                    // The registration result becomes the schema's local licence id, which
                    // AssertionHandler later copies into each assertion's static context; the
                    // root's start tag comes before any assertion, so it is set by then.
                    loader.schema.setLocalLicenseId(loader.config.registerLocalLicense(loader.dmk));
                }
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                // Names outside this list return null and so fail the load; unique, key and keyref
                // share one handler, which branches on the local name.
                switch (localName)
                {
                    case "element":
                        return new SchemaModelLoader.ElementHandler();

                    case "attribute":
                        return new SchemaModelLoader.AttributeHandler();

                    case "complexType":
                        return new SchemaModelLoader.ComplexTypeHandler();

                    case "simpleType":
                        return new SchemaModelLoader.SimpleTypeHandler();

                    case "attributeGroup":
                        return new SchemaModelLoader.AttributeGroupHandler();

                    case "modelGroupDefinition":
                        return new SchemaModelLoader.ModelGroupDefinitionHandler();

                    case "notation":
                        return new SchemaModelLoader.NotationHandler();

                    case "wildcard":
                        return new SchemaModelLoader.WildcardHandler();

                    case "unique":
                        return new SchemaModelLoader.IdentityConstraintHandler();

                    case "key":
                        return new SchemaModelLoader.IdentityConstraintHandler();

                    case "keyref":
                        return new SchemaModelLoader.IdentityConstraintHandler();

                    default:
                        return null;
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds an element declaration, registers it by id, and adds it to the schema when it is
        /// global; its children attach identity-constraint references, substitution-group heads,
        /// type alternatives and value constraints to it.
        /// </summary>
        private class ElementHandler : SchemaModelLoader.SCMNodeHandler
        {
            /// <summary>
            /// Set in processElementStart and handed to each child handler, which relies on that
            /// having run before any child tag is read.
            /// </summary>
            private ElementDecl elementDecl;

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "identityConstraint":
                        return new SchemaModelLoader.IdentityConstraintReferenceHandler(elementDecl);

                    case "substitutionGroupAffiliation":
                        return new SchemaModelLoader.SubstitutionGroupAffiliationHandler(elementDecl);

                    case "alternativeType":
                        return new SchemaModelLoader.AlternativeTypeHandler(elementDecl);

                    case "fixed":
                    case "default":
                        return new SchemaModelLoader.ValueConstraintHandler(elementDecl, localName);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var config = loader.config;
                // The id is the key under which every reference elsewhere in the document reaches
                // this declaration.
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                // Absent boolean attributes read as false through toBoolean.
                var global = toBoolean(attributes.getValue("", "global"));
                var nillable = toBoolean(attributes.getValue("", "nillable"));
                var @abstract = toBoolean(attributes.getValue("", "abstract"));
                var type = attributes.getValue("", "type");
                var final_ = attributes.getValue("", "final");
                var default_ = attributes.getValue("", "default");
                // Elements accept restriction, extension and substitution in final and block, so
                // "#all" yields 1 | 2 | 16 = 19.
                int final_p = parseFinalOrBlock("final", final_, DERIVATION_RESTRICTION | DERIVATION_EXTENSION | DERIVE_BY_SUBSTITUTION);
                var block = attributes.getValue("", "block");
                int block_p = parseFinalOrBlock("block", block, DERIVATION_RESTRICTION | DERIVATION_EXTENSION | DERIVE_BY_SUBSTITUTION);
                elementDecl = new ElementDecl(config, global, null);
                elementDecl.setGeneratedId(id);
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, elementDecl);

                // The null-forgiving operators only silence nullable warnings at compile time;
                // they add no runtime check.
                elementDecl.setElementName(new Hej.om.StructuredQName("", namespaceUri!, name!));
                elementDecl.setAbstract(@abstract);
                elementDecl.setNillable(nillable);
                elementDecl.setBlock(block_p);
                elementDecl.setFinalProhibitions(final_p);
                // A default attribute gives an immediate DEFAULT constraint from the tidied text;
                // a fixed or default child element calls setValueConstraint again at its end, with
                // a typed value.
                if (default_ != null)
                {
                    ValueConstraint vc1 = new ValueConstraint(ValueConstraint.Variety.DEFAULT, Hej.str.StringView.tidy(default_));
                    elementDecl.setValueConstraint(vc1);
                }


                if (type != null)
                {
                    // "#name" is a built-in type in the XML Schema namespace, resolved at once
                    // through the name pool; any other value is an id resolved by a fixup after
                    // parsing.
                    if (type.StartsWith("#"))
                    {
                        int fp = config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, type.Substring(1));
                        elementDecl.setTypeReference(new TypeReference(fp, config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(elementDecl, type, SchemaModelLoader.FIXUP_ELEMENT_TYPE));
                    }
                }

                // Only global declarations are added to the schema; local ones stay only in
                // components, where particle fixups find them.
                if (global)
                {
                    loader.schema.addElementDecl(elementDecl);
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Records that the enclosing element declaration joins the substitution group of the
        /// declaration whose id is in ref; an absent ref adds nothing.
        /// </summary>
        private class SubstitutionGroupAffiliationHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly ElementDecl elementDecl;

            public SubstitutionGroupAffiliationHandler(ElementDecl decl)
            {
                elementDecl = decl;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }
            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string @ref = attributes.getValue("", "ref");
                if (@ref != null)
                {
                    loader.fixups.Add(new Fixup(elementDecl, @ref, SchemaModelLoader.FIXUP_ELEMENT_SUBSTITUTION_GROUP));
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Compiles an alternative's test against the bindings in scope now and attaches the
        /// resulting type alternative to the enclosing element declaration.
        /// </summary>
        private class AlternativeTypeHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly ElementDecl elementDecl;

            public AlternativeTypeHandler(ElementDecl decl)
            {
                elementDecl = decl;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var config = loader.config;
                string test = attributes.getValue("", "test");
                // Read from the XML namespace, so this is the alternative element's xml:base
                // attribute.
                string @base = attributes.getValue("http://www.w3.org/XML/1998/namespace", "base");
                string defns = attributes.getValue("", "defaultNamespace");
                string type = attributes.getValue("", "type");

                Hej.sxpath.XPathEvaluator parser = new Hej.sxpath.XPathEvaluator(config);
                Hej.sxpath.IndependentContext env = (Hej.sxpath.IndependentContext)parser.getStaticContext();
                // The live resolver compiles the test here, while the alternative itself stores a
                // NamespaceMap built from the same resolver.
                env.setNamespaceResolver(loader.namespaceResolver);
                env.setDefaultElementNamespace(defns);
                env.setBaseURI(@base);
                Hej.sxpath.XPathExpression expression;
                try
                {
                    // A syntax error in the test becomes a SchemaException, which startElement
                    // turns into XPathException.
                    expression = parser.createExpression(test);
                }
                catch (Hej.trans.XPathException e)
                {
                    throw new Hej.type.SchemaException(e);
                }
                TypeAlternative t = new TypeAlternative(loader.config, expression, test);
                t.setBaseURI(@base);
                t.setDefaultElementNamespace(defns);
                t.setNamespaceContext(Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver));
                // The alternative starts with an empty parameter map.
                t.setParameters(new System.Collections.Generic.Dictionary<Hej.om.StructuredQName, Hej.sxpath.XPathVariable>());
                // Same "#" rule as for element types: built-in names resolve at once, ids wait for
                // a fixup.
                if (type.StartsWith("#"))
                {
                    int fp = config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, type.Substring(1));
                    t.setTypeReference(new TypeReference(fp, loader.config, null));
                }
                else
                {
                    loader.fixups.Add(new Fixup(t, type, SchemaModelLoader.FIXUP_ALTERNATIVE_TYPE));
                }
                // Each alternative child adds one alternative to the declaration, as it is read.
                elementDecl.addTypeAlternative(t);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Adds a placeholder identity-constraint reference to the enclosing element at once and
        /// leaves a fixup to point it at the constraint whose id is in ref, which may be declared
        /// later.
        /// </summary>
        private class IdentityConstraintReferenceHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly ElementDecl container;

            public IdentityConstraintReferenceHandler(ElementDecl container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string @ref = attributes.getValue("", "ref");
                var icRef = new IdentityConstraintReference();
                container.addIdentityConstraint(icRef);
                loader.fixups.Add(new Fixup(icRef, @ref, SchemaModelLoader.FIXUP_IDENTITY_CONSTRAINT_REF));
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds a unique, key or keyref constraint chosen by the local name, registers it by id,
        /// and lets its selector and field children fill it in.
        /// </summary>
        private class IdentityConstraintHandler : SchemaModelLoader.SCMNodeHandler
        {
            /// <summary>
            /// Set in processElementStart; the selector and field handlers receive it from
            /// handleChildElement.
            /// </summary>
            private IdentityConstraint identityConstraint;

            public IdentityConstraintHandler()
            {
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "selector":
                        return new SchemaModelLoader.SelectorHandler(identityConstraint);
                    case "field":
                        return new SchemaModelLoader.SelectorHandler(identityConstraint);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                string key = attributes.getValue("", "key");
                // Built before the switch, so the name is set for all three kinds, including
                // keyref, whose key is linked only later.
                Hej.om.StructuredQName constraintName = new Hej.om.StructuredQName("", namespaceUri, name);
                switch (localName)
                {
                    case "unique":
                        Unique u = new Unique();
                        MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, u);
                        identityConstraint = u;
                        break;

                    case "key":
                        Key k = new Key();
                        MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, k);
                        identityConstraint = k;
                        break;

                    case "keyref":
                        KeyRef kr = new KeyRef();
                        MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, kr);
                        identityConstraint = kr;
                        // The key is found by id after parsing, so it may be declared later in the
                        // document.
                        loader.fixups.Add(new Fixup(kr, key, SchemaModelLoader.FIXUP_KEYREF_KEY));
                        break;
                    default:
                        // Not reached through SchemaHandler, which maps only these three names to
                        // this handler.
                        throw new Ejava.lang.AssertionError("unknown IdentityConstraint " + localName);
                }
                identityConstraint.setConfiguration(loader.config);
                identityConstraint.setConstraintName(constraintName);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Handles both selector and field children: parses the path into a pattern and either adds
        /// it as a field or sets it as the constraint's selector.
        /// </summary>
        private class SelectorHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly IdentityConstraint identityConstraint;

            public SelectorHandler(IdentityConstraint identityConstraint)
            {
                this.identityConstraint = identityConstraint;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string xpath = attributes.getValue("", "xpath");
                // The element's local name alone decides the kind, and the same flag is passed to
                // the parser.
                bool field = localName.Equals("field");
                string defaultNamespace = attributes.getValue("", "defaultNamespace");
                // A fresh static context per path, carrying the bindings in scope at this element
                // and the element's own default namespace.
                Hej.sxpath.IndependentContext context = new Hej.sxpath.IndependentContext((Hej.Configuration)loader.config);
                context.setNamespaceResolver(Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver));
                context.setDefaultElementNamespace(defaultNamespace);
                Hej.pattern.Pattern path;
                try
                {
                    path = (new sdoc.SelectionParser().parseSelector(xpath, context, field));
                }
                catch (Hej.trans.XPathException e)
                {
                    throw new Hej.type.SchemaException(e);
                }
                // Each field element adds one field; a selector element calls setSelector.
                if (field)
                {
                    IdentityField f = new IdentityField(xpath);
                    f.setSelection(path);
                    f.setNamespaceContext(Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver));
                    f.setXPathDefaultNamespace(defaultNamespace);
                    identityConstraint.addField(f);
                }
                else
                {
                    IdentitySelector sel = new IdentitySelector(xpath);
                    sel.setSelection(path);
                    sel.setNamespaceContext(Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver));
                    sel.setXPathDefaultNamespace(defaultNamespace);
                    identityConstraint.setSelector(sel);
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds an attribute declaration, registers it by id, and adds it to the schema when
        /// global; fixed and default children attach value constraints.
        /// </summary>
        private class AttributeHandler : SchemaModelLoader.SCMNodeHandler
        {
            private AttributeDecl attributeDecl;

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("fixed") || localName.Equals("default"))
                {
                    return new ValueConstraintHandler(attributeDecl, localName);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                Hej.om.StructuredQName attributeName = null;
                if (name != null)
                {
                    attributeName = new Hej.om.StructuredQName("", namespaceUri, name);
                }
                // Absent global or inheritable attributes read as false.
                var global = toBoolean(attributes.getValue("", "global"));
                var inheritable = toBoolean(attributes.getValue("", "inheritable"));
                var type = attributes.getValue("", "type");
                var default_ = attributes.getValue("", "default");
                attributeDecl = new AttributeDecl(loader.config, global);
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, attributeDecl);
                attributeDecl.setAttributeName(attributeName, loader.config.getNamePool().allocateFingerprint(
                        namespaceUri, name));
                attributeDecl.setInheritable(inheritable);
                if (default_ != null)
                {
                    ValueConstraint vc1 = new ValueConstraint(ValueConstraint.Variety.DEFAULT, Hej.str.StringView.tidy(default_));
                    attributeDecl.setValueConstraint(vc1);
                }


                // "#name" resolves to a built-in type at once; any other value is an id handled by
                // an attribute-type fixup.
                if (type != null)
                {
                    if (type.StartsWith("#"))
                    {
                        int fp = loader.config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, type.Substring(1));
                        attributeDecl.setTypeReference(new TypeReference(fp, loader.config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(attributeDecl, type, FIXUP_ATTRIBUTE_TYPE));
                    }
                }

                if (global)
                {
                    loader.schema.addAttributeDecl(attributeDecl);
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds a complex type, registers it by id and in the schema, and gives its content
        /// children their handlers: open content, attribute uses, attribute wildcard, particles,
        /// state machine and assertions.
        /// </summary>
        private class ComplexTypeHandler : SchemaModelLoader.SCMNodeHandler
        {
            /// <summary>
            /// Set in processElementStart; each child handler is given it.
            /// </summary>
            internal UserComplexType complexType;

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "openContent":
                        return new SchemaModelLoader.OpenContentHandler(complexType);

                    case "attributeUse":
                        return new SchemaModelLoader.AttributeUseHandler(complexType);

                    case "attributeWildcard":
                        return new SchemaModelLoader.AttributeWildcardHandler(complexType);

                    case "modelGroup":
                        return new SchemaModelLoader.ParticleHandler(complexType);

                    case "elementParticle":
                        return new SchemaModelLoader.ParticleHandler(complexType);

                    case "elementWildcard":
                        return new SchemaModelLoader.ParticleHandler(complexType);

                    case "modelGroupParticle":
                        return new SchemaModelLoader.ParticleHandler(complexType);

                    case "finiteStateMachine":
                        return new SchemaModelLoader.FiniteStateMachineHandler(complexType);

                    case "assertion":
                        return new SchemaModelLoader.AssertionHandler(complexType);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var config = loader.config;
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                int fingerprint;
                // An unnamed type takes its id as local name in NamespaceConstant.ANONYMOUS; for
                // id "t5" both the fingerprint and the type name use local name "t5" in that
                // namespace.
                if (name == null)
                {
                    fingerprint = loader.config.getNamePool().allocateFingerprint(Hej.lib.NamespaceConstant.ANONYMOUS, id);
                    name = id;
                    namespaceUri = Hej.lib.NamespaceConstant.ANONYMOUS;
                }
                else
                {
                    fingerprint = loader.config.getNamePool().allocateFingerprint(namespaceUri, name);
                }
                var base_ = attributes.getValue("", "base");
                var variety = attributes.getValue("", "variety");
                var abstract_ = toBoolean(attributes.getValue("", "abstract"));
                var derivation_method = attributes.getValue("", "derivationMethod");
                var simpleType = attributes.getValue("", "simpleType");

                complexType = new UserComplexType(config, null);
                // Starts with an empty combined attribute group; child handlers add attribute uses
                // and wildcards later.
                complexType.setEmptyCombinedAttributeGroup();
                // Registered during parsing, so fixups that name this id, such as base-type or
                // open-content ones, find it when load runs.
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, complexType);
                complexType.setTypeName(new Hej.om.StructuredQName("", namespaceUri, name), fingerprint);
                if (base_ != null)
                {
                    if (base_.StartsWith("#"))
                    {
                        int fp = config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, base_.Substring(1));
                        complexType.setBaseTypeReference(new TypeReference(fp, config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(complexType, base_, FIXUP_COMPLEX_TYPE_BASE_TYPE));
                    }
                }

                // An absent or unrecognised variety leaves the default ELEMENT_ONLY; no error is
                // raised.
                Hej.type.ComplexVariety varietyCode = Hej.type.ComplexVariety.ELEMENT_ONLY;
                switch (variety)
                {
                    case "mixed":
                        varietyCode = Hej.type.ComplexVariety.MIXED;
                        break;

                    case "empty":
                        varietyCode = Hej.type.ComplexVariety.EMPTY;
                        break;

                    case "element-only":
                        varietyCode = Hej.type.ComplexVariety.ELEMENT_ONLY;
                        break;

                    case "simple":
                        varietyCode = Hej.type.ComplexVariety.SIMPLE;
                        break;
                }

                // The variety is set before any child element is handled, so AssertionHandler can
                // ask whether the type has simple content.
                complexType.setVariety(varietyCode);
                complexType.setAbstract(abstract_);
                complexType.setDerivationMethodName(derivation_method);
                if (simpleType != null)
                {
                    if (simpleType.StartsWith("#"))
                    {
                        int fp = config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, simpleType.Substring(1));
                        complexType.setSimpleContentTypeReference(new TypeReference(fp, config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(complexType, simpleType, FIXUP_COMPLEX_TYPE_SIMPLE_TYPE));
                    }
                }

                if (name == null)
                {
                    loader.schema.addAnonymousType(complexType);
                }
                else
                {
                    loader.schema.addType(complexType);
                }

                // Complex types allow only restriction and extension here, so "#all" gives 3 and
                // "substitution" (16 & ~3 = 16) is rejected.
                var block = attributes.getValue("", "block");
                int block_p = parseFinalOrBlock("block", block,
                        DERIVATION_RESTRICTION | DERIVATION_EXTENSION);
                complexType.setBlock(block_p);
                var final_ = attributes.getValue("", "final");
                int final_p = parseFinalOrBlock("final", final_,
                        DERIVATION_RESTRICTION | DERIVATION_EXTENSION);
                complexType.setFinalProhibitions(final_p);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds an atomic, list or union simple type from the variety attribute, registers it and
        /// adds it to the schema; facet, assert and preprocess children add facets to it.
        /// </summary>
        private class SimpleTypeHandler : SchemaModelLoader.SCMNodeHandler
        {
            private UserSimpleType simpleType;

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (Facet.isFacetName(localName, loader.config.getXsdVersion()) || localName.Equals("assert"))
                {
                    return new SchemaModelLoader.FacetHandler(simpleType);
                }
                else if (localName.Equals("preprocess"))
                {
                    return new SchemaModelLoader.PreprocessHandler(simpleType);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var config = loader.config;
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                int fingerprint;
                if (name == null)
                {
                    fingerprint = config.getNamePool().allocateFingerprint(Hej.lib.NamespaceConstant.ANONYMOUS, id);
                    name = id;
                    namespaceUri = Hej.lib.NamespaceConstant.ANONYMOUS;
                }
                else
                {
                    fingerprint = loader.config.getNamePool().allocateFingerprint(namespaceUri, name);
                }
                var base_ = attributes.getValue("", "base");
                var variety = attributes.getValue("", "variety");
                var itemType = attributes.getValue("", "itemType");
                var memberTypes = attributes.getValue("", "memberTypes");
                // The variety must be exactly "atomic", "list" or "union"; anything else, absence
                // included, stops the load.
                if ("atomic".Equals(variety))
                {
                    simpleType = new UserAtomicType(config);
                }
                else if ("list".Equals(variety))
                {
                    simpleType = new UserListType(config);
                }
                else if ("union".Equals(variety))
                {
                    simpleType = new UserUnionType(config);
                }
                else
                {
                    throw new Hej.type.SchemaException("Unknown simple type variety: " + variety);
                }
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, simpleType);
                // Marked as validated as soon as it is built.
                simpleType.setValidationStatus(Hej.type.SchemaValidationStatus.VALIDATED);
                simpleType.setTypeName(new Hej.om.StructuredQName("", namespaceUri, name), fingerprint);

                if (base_ != null)
                {
                    if (base_.StartsWith("#"))
                    {
                        int fp = loader.config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, base_.Substring(1));
                        simpleType.setBaseTypeReference(new TypeReference(fp, loader.config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(simpleType, base_, FIXUP_SIMPLE_TYPE_BASE_TYPE));
                    }
                }


                // The cast needs variety "list" whenever itemType is present.
                if (itemType != null)
                {
                    if (itemType.StartsWith("#"))
                    {
                        int fp = loader.config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, itemType.Substring(1));
                        ((UserListType)simpleType).setItemTypeReference(new TypeReference(fp, loader.config, null));
                    }
                    else
                    {
                        loader.fixups.Add(new Fixup(simpleType, itemType, FIXUP_SIMPLE_TYPE_ITEM_TYPE));
                    }
                }


                // Each whitespace-separated token is one member: "#name" tokens are added now and
                // ids only when fixups run, so built-in members are added before referenced ones.
                // The cast needs variety "union".
                if (memberTypes != null)
                {
                    Saxon.Ejava.util.StringTokenizer tok = new Saxon.Ejava.util.StringTokenizer(memberTypes, " \t\n\r");
                    while (tok.hasMoreTokens())
                    {
                        string t = tok.nextToken();
                        if (t.StartsWith("#"))
                        {
                            int fp = loader.config.getNamePool().getFingerprint(Hej.lib.NamespaceConstant.SCHEMA, t.Substring(1));
                            ((UserUnionType)simpleType).addMemberTypeReference(
                                    new TypeReference(fp, loader.config, null));
                        }
                        else
                        {
                            loader.fixups.Add(new Fixup(simpleType, t, FIXUP_SIMPLE_TYPE_MEMBER_TYPE));
                        }
                    }
                }

                if (name == null)
                {
                    loader.schema.addAnonymousType(simpleType);
                }
                else
                {
                    loader.schema.addType(simpleType);
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds an attribute group, registers it by id, adds it to the schema, and lets its
        /// attribute-use and attribute-wildcard children fill it.
        /// </summary>
        private class AttributeGroupHandler : SchemaModelLoader.SCMNodeHandler
        {
            private AttributeGroupDecl group;

            /// <summary>
            /// The group is created here rather than in a constructor because it needs
            /// loader.config, which exists only once the loader is set; startElement calls this
            /// before processElementStart and before any child is handled.
            /// </summary>
            public override void setSchemaModelLoader(SchemaModelLoader loader)
            {
                base.setSchemaModelLoader(loader);
                group = new AttributeGroupDecl(loader.config);
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "attributeUse":
                        return new SchemaModelLoader.AttributeUseHandler(group);

                    case "attributeWildcard":
                        return new SchemaModelLoader.AttributeWildcardHandler(group);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                Hej.om.StructuredQName attGroupName = null;
                if (name != null)
                {
                    attGroupName = new Hej.om.StructuredQName("", namespaceUri, name);
                }
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, group);
                group.setAttributeGroupName(attGroupName);
                loader.schema.addAttributeGroup(group);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds a notation with its system and public ids, registers it by id and adds it to the
        /// schema.
        /// </summary>
        private class NotationHandler : SchemaModelLoader.SCMNodeHandler
        {
            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                Notation notation = new Notation(loader.config, null);
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                Hej.om.StructuredQName notationName;
                // An unnamed notation is named by its id in the anonymous namespace, with prefix
                // "anon".
                if (name == null)
                {
                    notationName = new Hej.om.StructuredQName("anon", Hej.lib.NamespaceConstant.ANONYMOUS, id);
                }
                else
                {
                    notationName = new Hej.om.StructuredQName("", namespaceUri, name);
                }

                notation.setNotationName(notationName);
                string systemId = attributes.getValue("", "systemId");
                notation.setNotationSystemId(systemId);
                var publicId = attributes.getValue("", "publicId");
                notation.setNotationPublicId(publicId);
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, notation);
                loader.schema.addNotation(notation);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Reuses ModelGroupHandler's child handling but builds a named ModelGroupDefinition
        /// instead of an anonymous compositor; the definition goes into components rather than
        /// anonComponents, and its particles reach it through the inherited group field.
        /// </summary>
        private class ModelGroupDefinitionHandler : SchemaModelLoader.ModelGroupHandler
        {
            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string id = attributes.getValue("", "id");
                string name = attributes.getValue("", "name");
                string namespaceUri = attributes.getValue("", "targetNamespace");
                Hej.om.StructuredQName groupName = new Hej.om.StructuredQName("", namespaceUri, name);
                ModelGroupDefinition group = new ModelGroupDefinition(loader.config, null);
                group.setModelGroupName(groupName);
                MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, id, group);
                loader.schema.addGroup(group);
                this.group = group;
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds an attribute use, adds it at once to the enclosing complex type or attribute
        /// group, and leaves a fixup that links it to the attribute declaration whose id is in ref.
        /// </summary>
        private class AttributeUseHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly Hej.type.SchemaComponent container;
            private AttributeUse attributeUse;

            public AttributeUseHandler(Hej.type.SchemaComponent container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("fixed") || localName.Equals("default"))
                {
                    return new ValueConstraintHandler(attributeUse, localName);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var required = toBoolean(attributes.getValue("", "required"));
                var inheritable = toBoolean(attributes.getValue("", "inheritable"));
                string attributeDeclaration = attributes.getValue("", "ref");
                string default_ = attributes.getValue("", "default");

                attributeUse = new AttributeUse(loader.config);
                // The inheritable flag is passed on as 1 or 0.
                attributeUse.setInheritable(inheritable ? 1 : 0);
                // Any container other than UserComplexType is cast to AttributeGroupDecl, the only
                // other kind that creates this handler.
                if (container is UserComplexType)
                {
                    ((UserComplexType)container).addNonInheritedAttributeUse(attributeUse);
                }
                else
                {
                    ((AttributeGroupDecl)container).addAttributeUse(attributeUse);
                }

                // An absent required attribute makes the use optional.
                attributeUse.setUse(required ? Optionality.REQUIRED : Optionality.OPTIONAL);
                if (default_ != null)
                {
                    ValueConstraint vc1 = new ValueConstraint(ValueConstraint.Variety.DEFAULT, Hej.str.StringView.tidy(default_));
                    attributeUse.setValueConstraint(vc1);
                }


                // The fixup sets both the target declaration and its component name.
                loader.fixups.Add(new Fixup(attributeUse, attributeDeclaration, SchemaModelLoader.FIXUP_ATTRIBUTE_USE_DECLARATION));
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Turns one facet child of a simple type into a Facet and adds it to the type; for assert
        /// children it only passes the nested assertion on to AssertionHandler.
        /// </summary>
        private class FacetHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly UserSimpleType simpleType;


            public FacetHandler(UserSimpleType simpleType)
            {
                this.simpleType = simpleType;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                // An assertion inside assert is compiled by AssertionHandler and added to the
                // simple type as an AssertionFacet.
                if (localName.Equals("assertion"))
                {
                    return new SchemaModelLoader.AssertionHandler(simpleType);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                // xsd:assert elements are ignored here
                if (!localName.Equals("assert"))
                {
                    // Get the facet name and value and create the corresponding facet
                    var value = attributes.getValue("", "value");
                    // For a namespace-sensitive value a NamespaceMap of the bindings in scope is
                    // built; otherwise null is passed to makeFacet.
                    var nss = toBoolean(attributes.getValue("", "namespaceSensitive"));
                    Hej.om.NamespaceResolver namespaces = null;
                    if (nss)
                    {
                        namespaces = Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver);
                    }
                    Facet facet = Facet.makeFacet(localName, value, loader.config, namespaces);

                    // An absent fixed attribute leaves the facet as makeFacet built it; when
                    // present it is read through toBoolean.
                    var fixed_ = attributes.getValue("", "fixed");
                    if (fixed_ != null)
                    {
                        facet.setFixed(toBoolean(fixed_));
                    }

                    // handle pattern properties
                    if (facet is PatternFacet)
                    {
                        ((PatternFacet)facet).setDoNotMerge(true);
                        var flags = attributes.getValue("", "flags");
                        if (flags != null)
                        {
                            ((PatternFacet)facet).setFlags(flags);
                        }
                        ((PatternFacet)facet).compile(null);
                    }
                    // Every facet other than assert is added to the type once built, pattern
                    // facets after compiling.
                    simpleType.addFacet(facet);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds one preprocess facet for a simple type. The facet is created and added in the
        /// constructor, so it exists before any assertion child arrives; the first assertion child
        /// sets its action and the next its reverse action.
        /// </summary>
        private class PreprocessHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly UserSimpleType simpleType;
            private readonly PreprocessFacet facet;

            public PreprocessHandler(UserSimpleType simpleType)
            {
                this.simpleType = simpleType;
                facet = new PreprocessFacet();
                simpleType.addFacet(facet);
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("assertion"))
                {
                    return new SchemaModelLoader.AssertionHandler(facet);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var fixed_ = attributes.getValue("", "fixed");
                if (fixed_ != null)
                {
                    facet.setFixed(toBoolean(fixed_));
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds one element, wildcard or model-group particle with its occurrence limits and
        /// attaches it to the enclosing compositor or complex type. Named targets are linked by
        /// fixups; an inline sequence, choice or all child gets a ModelGroupHandler that makes
        /// itself the particle's target.
        /// </summary>
        private class ParticleHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly Hej.type.SchemaComponent container;
            private Particle particle;


            public ParticleHandler(Hej.type.SchemaComponent container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "sequence":
                        // The cast assumes this is a ModelGroupParticle, the only particle kind
                        // given a compositor child.
                        return new SchemaModelLoader.ModelGroupHandler((ModelGroupParticle)particle);

                    case "choice":
                        return new SchemaModelLoader.ModelGroupHandler((ModelGroupParticle)particle);

                    case "all":
                        return new SchemaModelLoader.ModelGroupHandler((ModelGroupParticle)particle);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var config = loader.config;

                switch (localName)
                {
                    case "elementParticle":
                        particle = new ElementParticle(config, null);
                        break;

                    case "elementWildcard":
                        particle = new ElementWildcard(config);
                        break;

                    case "modelGroupParticle":
                        particle = new ModelGroupParticle(config, null);
                        break;

                    default:
                        throw new Hej.type.SchemaException("Unknown kind of particle " + localName);
                }

                // Absent minOccurs means 1; the text is trimmed before parsing.
                string minOccurs = attributes.getValue("", "minOccurs");
                int minO = 1;
                if (minOccurs != null)
                {
                    minO = Utils.ParseInt(minOccurs.Trim());
                }
                particle.setMinOccurs(minO);


                string maxOccurs = attributes.getValue("", "maxOccurs");
                // -1 stands for unbounded; maxOccurs defaults to 1 when absent.
                int maxO = 1;
                if (maxOccurs != null)
                {
                    maxOccurs = maxOccurs.Trim();
                    if (maxOccurs.Equals("unbounded"))
                    {
                        maxO = -1;
                    }
                    else
                    {
                        maxO = Utils.ParseInt(maxOccurs);
                    }
                }
                particle.setMaxOccurs(maxO);


                // Element and wildcard particles always get a fixup; a model-group particle gets
                // one only when ref names a definition, since otherwise its inline compositor
                // child sets the target.
                if (particle is ElementParticle)
                {
                    string @ref = attributes.getValue("", "ref");
                    loader.fixups.Add(new Fixup(particle, @ref, SchemaModelLoader.FIXUP_ELEMENT_PARTICLE_REF));
                }
                else if (particle is ModelGroupParticle)
                {
                    string @ref = attributes.getValue("", "ref");
                    if (@ref != null)
                    {
                        loader.fixups.Add(new Fixup(particle, @ref, SchemaModelLoader.FIXUP_MODEL_GROUP_PARTICLE_REF));
                    }
                }
                else if (particle is ElementWildcard)
                {
                    string @ref = attributes.getValue("", "ref");
                    loader.fixups.Add(new Fixup(particle, @ref, SchemaModelLoader.FIXUP_ELEMENT_WILDCARD_REF));
                }
                else
                {
                    throw new Ejava.lang.IllegalStateException("Unknown particle " + particle.GetType().Name);
                }



                // Inside a compositor each particle is added with addParticle; directly under a
                // complex type it is set as the type's particle.
                if (container is ModelGroup)
                {
                    ((ModelGroup)container).addParticle(particle);
                }
                else if (container is UserComplexType)
                {
                    ((UserComplexType)container).setParticle(particle);
                }
                else
                {
                    throw new Ejava.lang.IllegalArgumentException(container.GetType().Name);
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Builds a sequence, choice or all compositor, links it to the model-group particle that
        /// contains it, if any, and collects it in anonComponents so load elaborates it.
        /// ParticleHandler adds its child particles to it.
        /// </summary>
        private class ModelGroupHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly ModelGroupParticle referrer;
            /// <summary>
            /// Set in processElementStart; ModelGroupDefinitionHandler sets it to its named
            /// definition so the inherited child handling adds particles there.
            /// </summary>
            protected internal ModelGroup group;

            public ModelGroupHandler()
            {
                this.referrer = null;
            }

            public ModelGroupHandler(ModelGroupParticle referrer)
            {
                this.referrer = referrer;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                switch (localName)
                {
                    case "elementParticle":
                        return new SchemaModelLoader.ParticleHandler(group);

                    case "elementWildcard":
                        return new SchemaModelLoader.ParticleHandler(group);

                    case "modelGroupParticle":
                        return new SchemaModelLoader.ParticleHandler(group);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                switch (localName)
                {
                    case "sequence":
                        this.group = new SequenceModelGroup();
                        break;

                    case "choice":
                        this.group = new ChoiceModelGroup();
                        break;

                    case "all":
                        this.group = new AllModelGroup();
                        break;

                    default:
                        throw new Hej.type.SchemaException("Unknown kind of model group " + localName);
                }
                // Makes the inline compositor the particle's target, so no fixup is needed for it.
                if (referrer != null)
                {
                    referrer.setTarget(group);
                }
                loader.anonComponents.Add(group);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Compiles an assertion test and attaches it to its container: a complex type takes it
        /// directly, a simple type gets an AssertionFacet, and a preprocess facet takes it as
        /// action or reverse action.
        /// </summary>
        private class AssertionHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly object container;

            public AssertionHandler(object container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string testString = attributes.getValue("", "test");
                string baseUri = attributes.getValue("http://www.w3.org/XML/1998/namespace", "base");
                string datns = attributes.getValue("", "defaultNamespace");
                string sweep = attributes.getValue("", "sweep");


                Hej.sxpath.XPathEvaluator parser;
                // Complex-type assertions use the CustomizedXPath evaluator from XSDAssert; all
                // others use a plain XPathEvaluator.
                if (container is UserComplexType)
                {
                    parser = new sdoc.XSDAssert.CustomizedXPath(loader.config);
                }
                else
                {
                    parser = new Hej.sxpath.XPathEvaluator(loader.config);
                }
                Hej.sxpath.IndependentContext env = (Hej.sxpath.IndependentContext)parser.getStaticContext();
                env.setNamespaceResolver(Hej.om.NamespaceMap.fromNamespaceResolver(loader.namespaceResolver));
                env.setBaseURI(baseUri);
                env.setDefaultElementNamespace(datns);
                // The schema's local licence id, set at the root when dmk was present, is copied
                // into the static context.
                env.getPackageData().setLocalLicenseId(loader.schema.getLocalLicenseId());
                env.setSchemaAware(true);

                // For simple types there's an implicit variable called $value
                bool implicitValVar = container is UserSimpleType;
                // For complex types $value is implicit only with simple content; an element-only
                // type gets no $value unless its test text mentions it.
                if (container is UserComplexType)
                {
                    UserComplexType cType = (UserComplexType)container;
                    implicitValVar = cType.isSimpleContent();
                }

                Hej.sxpath.XPathVariable valueVariableDeclaration = null;
                // The test check is a plain substring search, so any test text containing
                // "$value", even inside a longer name, declares the variable.
                if (implicitValVar || container is PreprocessFacet || testString.Contains("$value"))
                {
                    valueVariableDeclaration = env.declareVariable("", "value");
                }

                Hej.sxpath.XPathExpression testExpr;
                try
                {
                    testExpr = parser.createExpression(testString);
                }
                catch (Hej.trans.XPathException e)
                {
                    throw new Hej.type.SchemaException(e);
                }

                Assertion a;
                a = new Assertion(loader.config, testExpr, valueVariableDeclaration, new System.Collections.Generic.Dictionary<Hej.om.StructuredQName, Hej.sxpath.XPathVariable>(), testString);
                a.setStaticContext(env);
                if (sweep != null)
                {
                    // The sweep text must match a Sweep member name exactly, since Enum.Parse is
                    // case-sensitive here.
                    a.setSweep((Eej.ee.stream.Sweep)Enum.Parse(typeof(Eej.ee.stream.Sweep), sweep));
                }
                // Failing nodes are returned only for complex-type assertions without a sweep.
                a.setReturnsFailingNodes(container is UserComplexType && sweep == null);
                if (container is UserComplexType)
                {
                    ((UserComplexType)container).addAssertion(a);
                }
                else if (container is UserSimpleType)
                {
                    UserSimpleType ust = (UserSimpleType)container;
                    AssertionFacet f = new AssertionFacet(a);
                    ust.addFacet(f);
                }
                else if (container is PreprocessFacet)
                {
                    PreprocessFacet ppf = (PreprocessFacet)container;
                    // The first assertion under a preprocess element becomes its action; any later
                    // one is set as its reverse action.
                    if (ppf.getAction() == null)
                    {
                        ppf.setAction(a);
                    }
                    else
                    {
                        ppf.setReverseAction(a);
                    }
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Records a complex type's open-content wildcard as a fixup, since the wildcard is found
        /// by id only after parsing.
        /// </summary>
        private class OpenContentHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly UserComplexType container;

            public OpenContentHandler(UserComplexType container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string mode = attributes.getValue("", "mode");
                string @ref = attributes.getValue("", "wildcard");
                // Any mode other than "suffix" is treated as interleave.
                if (mode.Equals("suffix"))
                {
                    loader.fixups.Add(new Fixup(container,
                            @ref, SchemaModelLoader.FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX));
                }
                else
                {
                    loader.fixups.Add(new Fixup(container,
                            @ref, SchemaModelLoader.FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE));
                }
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Creates an attribute wildcard, attaches it at once to the enclosing attribute group or
        /// complex type, and leaves a fixup to give it the wildcard whose id is in ref.
        /// </summary>
        private class AttributeWildcardHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly Hej.type.SchemaComponent container;

            public AttributeWildcardHandler(Hej.type.SchemaComponent container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                AttributeWildcard wild = new AttributeWildcard((EnterpriseConfiguration)loader.getConfiguration());
                if (container is AttributeGroupDecl)
                {
                    ((AttributeGroupDecl)container).setAnyAttribute(wild);
                }
                else if (container is UserComplexType)
                {
                    ((UserComplexType)container).setNonInheritedAnyAttribute(wild);
                }
                else
                {
                    throw new Ejava.lang.IllegalArgumentException(container.GetType().Name);
                }

                string wildcardRef = attributes.getValue("", "ref");
                loader.fixups.Add(new Fixup(wild, wildcardRef, SchemaModelLoader.FIXUP_ATTRIBUTE_WILDCARD_REF));
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// Collects a fixed or default value for its container: the lexical form from the start tag
        /// and one atomic value per item child, combined when the end tag arrives.
        /// </summary>
        private class ValueConstraintHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly Hej.type.SchemaComponent container;
            private string lexicalForm;
            private readonly string variety;
            /// <summary>
            /// Filled by ItemHandler children in document order; 4 is only the initial capacity.
            /// </summary>
            private readonly System.Collections.Generic.List<Hej.value.AtomicValue> atomicValues =
                new System.Collections.Generic.List<Hej.value.AtomicValue>(4);

            public ValueConstraintHandler(Hej.type.SchemaComponent container,
                                          string variety)
            {
                this.variety = variety;
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("item"))
                {
                    return new SchemaModelLoader.ItemHandler(this);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                lexicalForm = attributes.getValue("", "lexicalForm");
            }

            /// <summary>
            /// Runs at the end tag, after every item child has been appended. One item becomes the
            /// value itself; zero or several become an AtomicArray, so three items for a list value
            /// "1 2 3" give an AtomicArray of length 3.
            /// </summary>
            public override void processElementEnd()
            {
                Hej.om.AtomicSequence value;
                if (atomicValues.Count == 1)
                {
                    value = atomicValues[0];
                }
                else
                {
                    value = new Hej.om.AtomicArray(atomicValues);
                }

                // Containers that are not ComponentWithValueConstraint get nothing; the variety
                // text "fixed" gives FIXED and anything else gives DEFAULT.
                if (container is ComponentWithValueConstraint)
                {
                    ValueConstraint constraint = new ValueConstraint(
                        variety.Equals("fixed") ? ValueConstraint.Variety.FIXED : ValueConstraint.Variety.DEFAULT,
                        lexicalForm == null ? null : Hej.str.StringView.tidy(lexicalForm));
                    constraint.setValue(value);
                    ((ComponentWithValueConstraint)container).setValueConstraint(constraint);
                }
            }

            public void appendAtomicValue(Hej.value.AtomicValue item)
            {
                atomicValues.Add(item);
            }
        }


        /// <summary>
        /// Turns one item child into an atomic value and appends it to the enclosing
        /// value-constraint handler.
        /// </summary>
        private class ItemHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly SchemaModelLoader.ValueConstraintHandler container;

            public ItemHandler(SchemaModelLoader.ValueConstraintHandler container)
            {
                this.container = container;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                var type = attributes.getValue("", "type");
                // The type attribute is "#" plus a local name in the XML Schema namespace, e.g.
                // "#integer"; the type found is cast to a built-in atomic type.
                Hej.type.BuiltInAtomicType itemType = (Hej.type.BuiltInAtomicType)loader.config.getSchemaType(
                        new Hej.om.StructuredQName("", Hej.lib.NamespaceConstant.SCHEMA, type.Substring(1)));
                var value = attributes.getValue("", "value");
                var @namespace = attributes.getValue("", "namespace");
                Hej.value.AtomicValue atom;
                try
                {
                    // Without a namespace attribute the value is converted by the built-in type
                    // and the first item kept. With one, the value is split into prefix and local
                    // part, and only QName and NOTATION types are accepted.
                    if (@namespace == null)
                    {
                        atom = (Hej.value.AtomicValue)itemType.getTypedValue(
                                Hej.str.StringView.tidy(value!), null, loader.config.getConversionRules()).head();
                    }
                    else
                    {
                        string[] parts = Hej.om.NameChecker.getQNameParts(value);
                        if (itemType.Equals(Hej.type.BuiltInAtomicType.QNAME))
                        {
                            atom = new Hej.value.QNameValue(parts[0], @namespace, parts[1]);
                        }
                        else if (itemType.Equals(Hej.type.BuiltInAtomicType.NOTATION))
                        {
                            atom = new Hej.value.NotationValue(parts[0], @namespace, parts[1]);
                        }
                        else
                        {
                            throw new Ejava.lang.AssertionError("Unknown namespace-sensitive type " + type);
                        }
                    }
                }
                catch (Exception e) when (e is Hej.om.QNameException || e is Hej.trans.XPathException)
                {
                    throw new Hej.type.SchemaException(e);
                }

                container.appendAtomicValue(atom);
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds a wildcard from its namespace constraint and disallowed names and registers it
        /// when it has an id; particles, open content and attribute wildcards reach it through
        /// fixups.
        /// </summary>
        private class WildcardHandler : SchemaModelLoader.SCMNodeHandler
        {
            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                Wildcard wild = new Wildcard();
                wild.setConfiguration((EnterpriseConfiguration)loader.getConfiguration());
                string wildcardId = attributes.getValue("", "id");
                if (wildcardId != null)
                {
                    MapUtils.Put<string, Hej.type.SchemaComponent>(loader.components, wildcardId, wild);
                }
                string processContents = attributes.getValue("", "processContents");
                wild.setProcessContents(processContents);
                string constraint = attributes.getValue("", "constraint");
                // The constraint must be "any", "not" or "enumeration"; anything else, absence
                // included, stops the load. In the namespace lists "##local" is stored as the
                // empty string.
                switch (constraint)
                {
                    case "any":
                        // do nothing
                        break;

                    case "not":
                        Saxon.Ejava.util.StringTokenizer tokeep2 = new Saxon.Ejava.util.StringTokenizer(
                            attributes.getValue("", "namespaces"), " \t\n\r");
                        while (tokeep2.hasMoreTokens())
                        {
                            string t2 = tokeep2.nextToken();
                            wild.addDisallowedNamespace(t2.Equals("##local") ? "" : t2);
                        }
                        break;

                    case "enumeration":
                        // The enumeration starts from no allowed namespaces, then each listed
                        // namespace is added.
                        wild.setNoNamespacesAllowed();
                        Saxon.Ejava.util.StringTokenizer tokeep = new Saxon.Ejava.util.StringTokenizer(
                            attributes.getValue("", "namespaces"), " \t\n\r");
                        while (tokeep.hasMoreTokens())
                        {
                            string t = tokeep.nextToken();
                            wild.addAllowedNamespace(t.Equals("##local") ? "" : t);
                        }
                        break;

                    default:
                        throw new Hej.type.SchemaException("Unknown wildcard constraint " + constraint);
                }
                // notQName tokens are either one of the two markers below or a Clark name; each
                // Clark name is allocated in the name pool and its code is masked with 0xFFFFF
                // before it is stored.
                string notq = attributes.getValue("", "notQName");
                if (notq != null)
                {
                    Hej.om.NamePool pool = loader.getNamePool();
                    Saxon.Ejava.util.StringTokenizer tokq = new Saxon.Ejava.util.StringTokenizer(notq, " \r\t\n");
                    while (tokq.hasMoreTokens())
                    {
                        string t = tokq.nextToken();
                        if ("##defined".Equals(t))
                        {
                            wild.setDisallowDefinedNames(true);
                        }
                        else if ("##definedSibling".Equals(t))
                        {
                            wild.setDisallowDefinedSiblings(true);
                        }
                        else
                        {
                            int fp = pool.allocateClarkName(t);
                            wild.addDisallowedQName(fp & 0xFFFFF);
                        }
                    }
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Creates the finite state machine for a complex type in its constructor and installs it
        /// on the type, so the open-content fixups find it later; state children build the states.
        /// </summary>
        private class FiniteStateMachineHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly Eej.ee.schema.fsa.FiniteStateMachine fsm;

            public FiniteStateMachineHandler(UserComplexType complexType)
            {
                fsm = new Eej.ee.schema.fsa.FiniteStateMachine(complexType, true);
                complexType.setFiniteStateMachine(fsm);
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("state"))
                {
                    return new SchemaModelLoader.FiniteStateMachineStateHandler(this);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
            }

            public Eej.ee.schema.fsa.FiniteStateMachine getFiniteStateMachine()
            {
                return fsm;
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Builds one state: number "0" reuses the machine's initial state, any other number makes
        /// a new state. Its final flag, occurrence limits and afterMax link come from the
        /// attributes.
        /// </summary>
        private class FiniteStateMachineStateHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly SchemaModelLoader.FiniteStateMachineHandler fsmHandler;
            private Eej.ee.schema.fsa.DeterminizedState state;

            public FiniteStateMachineStateHandler(SchemaModelLoader.FiniteStateMachineHandler fsmHandler)
            {
                this.fsmHandler = fsmHandler;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                if (localName.Equals("edge"))
                {
                    return new SchemaModelLoader.FiniteStateMachineEdgeHandler(fsmHandler, state);
                }
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string nr = attributes.getValue("", "nr");
                Eej.ee.schema.fsa.FiniteStateMachine fsm = fsmHandler.getFiniteStateMachine();
                if (nr.Equals("0"))
                {
                    state = (Eej.ee.schema.fsa.DeterminizedState)fsm.getInitialState();
                }
                else
                {
                    state = new Eej.ee.schema.fsa.DeterminizedState(fsm);
                }
                var isfinal = attributes.getValue("", "final");
                state.setFinalState(toBoolean(isfinal));
                var minOccurs = attributes.getValue("", "minOccurs");
                var maxOccurs = attributes.getValue("", "maxOccurs");
                // Limits are set only when both minOccurs and maxOccurs are present; "unbounded"
                // becomes -1.
                if (minOccurs != null && maxOccurs != null)
                {
                    state.setLimits(Utils.ParseInt(minOccurs), maxOccurs.Equals("unbounded") ? -1 : Utils.ParseInt(maxOccurs));
                }
                string afterMax = attributes.getValue("", "afterMax");
                // afterMax names a target state number; it is recorded as a pending edge with the
                // "##afterMax" marker and wired in load.
                if (afterMax != null)
                {
                    var edge = new SchemaModelLoader.PendingEdge();
                    edge.machine = fsm;
                    edge.termId = "##afterMax";
                    edge.fromState = Utils.ParseInt(nr);
                    edge.toState = Utils.ParseInt(afterMax);
                    loader.pendingEdges.Add(edge);
                }
            }

            public override void processElementEnd()
            {
            }
        }

        /// <summary>
        /// Records one edge leaving the enclosing state as a pending edge: the source is that
        /// state's number, the target the to attribute, and the term the id in term.
        /// </summary>
        private class FiniteStateMachineEdgeHandler : SchemaModelLoader.SCMNodeHandler
        {
            private readonly SchemaModelLoader.FiniteStateMachineHandler fsm;
            private readonly Eej.ee.schema.fsa.DeterminizedState state;

            public FiniteStateMachineEdgeHandler(SchemaModelLoader.FiniteStateMachineHandler fsm, Eej.ee.schema.fsa.DeterminizedState state)
            {
                this.fsm = fsm;
                this.state = state;
            }

            public override SchemaModelLoader.SCMNodeHandler handleChildElement(string localName)
            {
                return null;
            }

            public override void processElementStart(string localName, Hej.om.AttributeMap attributes)
            {
                string term = attributes.getValue("", "term");
                int to = Utils.ParseInt(attributes.getValue("", "to"));
                var edge = new SchemaModelLoader.PendingEdge();
                edge.machine = fsm.getFiniteStateMachine();
                edge.fromState = state.getStateNumber();
                edge.toState = to;
                edge.termId = term;
                loader.pendingEdges.Add(edge);
            }

            public override void processElementEnd()
            {
            }
        }


        /// <summary>
        /// An edge read from the document but not yet wired: the machine, source and target state
        /// numbers, and a term id or "##afterMax". load resolves it once all states and components
        /// exist.
        /// </summary>
        private class PendingEdge
        {
            public Eej.ee.schema.fsa.FiniteStateMachine machine;
            public int fromState;
            public int toState;
            public string termId;
        }


        /// <summary>
        /// A reference from a component already built (source) to another by id (targetId), with
        /// property choosing which setter to call; apply resolves the id in components, or through
        /// makeTypeReference for type references.
        /// </summary>
        private class Fixup
        {
            readonly object source;
            private readonly string targetId;
            private readonly int property;


            public Fixup(object source, string targetId, int property)
            {
                this.source = source;
                this.targetId = targetId;
                this.property = property;
            }

            /// <summary>
            /// Called by load once per fixup, in creation order, after parsing; a property code not
            /// listed here falls to default and does nothing.
            /// </summary>
            public void apply(SchemaModelLoader loader)
            {
                switch (property)
                {
                    case FIXUP_ELEMENT_TYPE:
                        ((ElementDecl)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_ELEMENT_SUBSTITUTION_GROUP:
                        // The head is found by id, and only its component name is added to the
                        // member declaration.
                        ElementDecl head = (ElementDecl)MapUtils.Get(loader.components, targetId);
                        ((ElementDecl)source).addSubstitutionGroupHead(head.getComponentName());
                        break;

                    case FIXUP_ALTERNATIVE_TYPE:
                        ((TypeAlternative)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_ATTRIBUTE_TYPE:
                        ((AttributeDecl)source).setTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_COMPLEX_TYPE_BASE_TYPE:
                        ((UserComplexType)source).setBaseTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_COMPLEX_TYPE_SIMPLE_TYPE:
                        ((UserComplexType)source).setSimpleContentTypeReference(loader.makeTypeReference(targetId));
                        break;

                    // Suffix and interleave differ only in the mode text and the flag passed to
                    // the state machine. The machine is updated only if the type has one; because
                    // fixups run after parsing, it exists whenever the type had a
                    // finiteStateMachine child, whatever the order of the children.
                    case FIXUP_COMPLEX_TYPE_OPEN_CONTENT_SUFFIX:
                        Wildcard oc;
                        oc = (Wildcard)MapUtils.Get(loader.components, targetId);
                        ((UserComplexType)source).setOpenContentWildcard(oc, "suffix", true);
                        Eej.ee.schema.fsa.FiniteStateMachine compositor = ((UserComplexType)source).getFiniteStateMachine();
                        if (compositor != null)
                        {
                            compositor.setOpenContentWildcard(oc, false);
                        }
                        break;

                    case FIXUP_COMPLEX_TYPE_OPEN_CONTENT_INTERLEAVE:
                        Wildcard oc2;
                        oc2 = (Wildcard)MapUtils.Get(loader.components, targetId);
                        ((UserComplexType)source).setOpenContentWildcard(oc2, "interleave", true);
                        Eej.ee.schema.fsa.FiniteStateMachine compositor2 = ((UserComplexType)source).getFiniteStateMachine();
                        if (compositor2 != null)
                        {
                            compositor2.setOpenContentWildcard(oc2, true);
                        }
                        break;


                    case FIXUP_SIMPLE_TYPE_ITEM_TYPE:
                        ((UserListType)source).setItemTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_SIMPLE_TYPE_MEMBER_TYPE:
                        ((UserUnionType)source).addMemberTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_SIMPLE_TYPE_BASE_TYPE:
                        ((UserSimpleType)source).setBaseTypeReference(loader.makeTypeReference(targetId));
                        break;

                    case FIXUP_ATTRIBUTE_USE_DECLARATION:
                        // Sets both the target and its name; the target is cast to AttributeDecl,
                        // so the id must name an attribute declaration.
                        Hej.type.SchemaComponent d = MapUtils.Get(loader.components, targetId);
                        ((AttributeUse)source).setTarget(d);
                        ((AttributeUse)source).setTargetComponentName(((AttributeDecl)d).getComponentName());
                        break;

                    case FIXUP_ATTRIBUTE_WILDCARD_REF:
                        Hej.type.SchemaComponent w = MapUtils.Get(loader.components, targetId);
                        ((AttributeWildcard)source).setWildcard((Wildcard)w);
                        break;

                    case FIXUP_ELEMENT_PARTICLE_REF:
                        Hej.type.SchemaComponent decl = MapUtils.Get(loader.components, targetId);
                        ((ElementParticle)source).setTarget(decl);
                        ((ElementParticle)source).setTargetComponentName(((ElementDecl) decl).getComponentName());
                        // Remembers this particle for the declaration so load can attach it to
                        // each edge whose term is that declaration; if several particles refer to
                        // one declaration, the last one applied is kept.
                        loader.termParticles[decl] = (ElementParticle)source;
                        break;

                    case FIXUP_ELEMENT_WILDCARD_REF:
                        Hej.type.SchemaComponent wild = MapUtils.Get(loader.components, targetId);
                        ((ElementWildcard)source).setWildcard((Wildcard)wild);
                        // Same for wildcards: the edge loop attaches this particle to wildcard
                        // transitions for this wildcard.
                        loader.termParticles[wild] = (ElementWildcard)source;
                        break;

                    case FIXUP_MODEL_GROUP_PARTICLE_REF:
                        // Links the particle to a named model group definition and records that
                        // group's name.
                        Hej.type.SchemaComponent def = MapUtils.Get(loader.components, targetId);
                        ((ModelGroupParticle)source).setTarget(def);
                        ((ModelGroupParticle)source).setTargetComponentName(((ModelGroupDefinition)def).getModelGroupName());
                        break;

                    case FIXUP_KEYREF_KEY:
                        // The target may be any identity constraint registered under the key id;
                        // both the target and its constraint name are set on the keyref.
                        IdentityConstraint key = (IdentityConstraint)MapUtils.Get(loader.components, targetId);
                        ((KeyRef)source).setTargetKey(key);
                        ((KeyRef)source).setTargetComponentName(key.getConstraintName());
                        break;

                    case FIXUP_IDENTITY_CONSTRAINT_REF:
                        // forward reference to identity constraint
                        IdentityConstraint ic = (IdentityConstraint)MapUtils.Get(loader.components, targetId);
                        ((IdentityConstraintReference)source).setTarget(ic);
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
