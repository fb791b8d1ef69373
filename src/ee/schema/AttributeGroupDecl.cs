using System.Collections.Generic;
using Saxon.Eej.config;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    using Saxon.Hej;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.functions;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Configuration = Saxon.Hej.Configuration;


    ///<summary>
    /// Represents an <code>xsd:attributeGroup</code> element in the schema
    ///</summary>

    public sealed class AttributeGroupDecl : SchemaStructure,
                                             Saxon.Hej.type.UserSchemaComponent,
                                             Saxon.Hej.type.SerializableSchemaComponent
    {

        private readonly IList<AttributeUse> attributes;
        private readonly IList<AttributeGroupReference> references;
        private AttributeWildcard anyAttribute;

        private StructuredQName attributeGroupName;
        private IntHashMap<AttributeUse> declaredAttributes;
        private IntToIntMap counterMap;
        private AttributeGroupDecl redefinedAttributeGroup;

        public AttributeGroupDecl(EnterpriseConfiguration config)
        {
            setConfiguration(config);
            attributes = new List<AttributeUse>(10);
            references = new List<AttributeGroupReference>(10);
        }

        public StructuredQName getAttributeGroupName()
        {
            return attributeGroupName;
        }

        public string getName()
        {
            return attributeGroupName.getLocalPart();
        }

        public string getTargetNamespace()
        {
            return attributeGroupName.getURI();
        }


        /// <summary>
        /// Add a local <code>AttributeUse</code> to this <code>AttributeGroupDecl</code>
        /// </summary>
        /// <param name="use">(non-null @)</param>
        public void addAttributeUse(AttributeUse use)
        {
            if (use == null)
            {
                return;
            }
            attributes.Add(use);
        }

        /// <summary>
        /// Add an <code>AttributeGroupReference</code> to this <code>AttributeGroupDecl</code>.
        /// </summary>
        /// <param name="attrGroup">(non-null @)</param>
        public void addAttributeGroupReference(AttributeGroupReference attrGroup)
        {
            if (attrGroup == null)
            {
                return;
            }
            references.Add(attrGroup);
        }

        /// <summary>
        /// Set the attribute group to which this group refers in a redefine
        /// </summary>
        /// <param name="other">(@ null if this is not a redefinition)</param>
        public void setRedefinedAttributeGroupDecl(AttributeGroupDecl other)
        {
            redefinedAttributeGroup = other;
        }


        /// <summary>
        /// Get the local attribute uses, as specified in this group.
        /// </summary>
        /// <returns>(non-null array)</returns>
        /// 
        public IList<AttributeUse> getLocalAttributes()
        {
            return attributes;
        }

        /// <summary>
        /// Get the local attribute group references, as specifed in this group.
        /// </summary>
        /// <returns>(non-null array)</returns>
        ///
        public IList<AttributeGroupReference> getLocalAttributeGroupReferences()
        {
            return references;
        }

        ///<summary>
        /// (Javadoc in implemented interface)
        ///</summary>
        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // Cycle checking is skipped entirely for language version 11, so circular groups under
            // 1.1 are not reported here.
            if (compiler.getLanguageVersion() == 11)
            {
                return;
            }

            if (references.Contains(this))
            {
                throw new SchemaException("The definition of attribute group " +
                    Err.wrap(getAttributeGroupName().getDisplayName()) + " is circular", this);
            }
            // Push and pop bracket the walk, so the stack holds only the current path. A
            // SchemaException thrown from inside leaves this entry on the stack.
            references.Push(this);
            foreach (AttributeGroupReference ag in getLocalAttributeGroupReferences())
            {
                ag.lookForCycles(references, compiler);
            }
            references.Pop();
        }


        ///<summary>
        /// Get the local wildcard specified in this group, if any
        ///</summary>
        /// <returns>(null if no &lt;xsd:anyAttribute&gt; element was specified)</returns>
        public AttributeWildcard getLocalAttributeWildcard()
        {
            return anyAttribute;
        }


        /// <summary>
        /// Get the attribute wildcard specified within this group,
        /// combining any wildcards from nested references to other groups.
        /// </summary>
        /// <param name="compiler">(non-null @)</param>
        /// <return>(null if there is no wildcard in this group)</return>
        public AttributeWildcard getAttributeWildcard(SchemaCompiler compiler)
        {
            return getAttributeWildcard(compiler, new Stack<AttributeGroupDecl>());
        }

        /// <summary>
        /// Get the attribute wildcard specified within this group,
        /// combining any wildcards from nested references to other groups.
        /// Protects against circularity by means of a stack.
        /// </summary>
        /// <param name="compiler">(non-null @)</param>
        /// <param name="stack">(@ non-null)  contains AttributeGroupDecl</param>
        /// <return>(null if there is no wildcard in this group)</return>
        internal AttributeWildcard getAttributeWildcard(SchemaCompiler compiler, Stack<AttributeGroupDecl> stack)
        {
            AttributeWildcard anyLocal = getLocalAttributeWildcard();
            Wildcard localWildcard = (anyLocal == null) ? null : anyLocal.getWildcard();
            // The local wildcard is read before this check, but a group already on the stack still
            // returns null, so a cycle adds nothing a second time.
            if (stack.Contains(this))
            {
                // this group already being processed; avoid circularity
                return null;
            }
            stack.Push(this);
            foreach (AttributeGroupReference ref0 in getLocalAttributeGroupReferences())
            {
                AttributeWildcard wc = ref0.getAttributeWildcard(compiler, stack);
                Wildcard targetWildcard = (wc == null) ? null : wc.getWildcard();
                if (targetWildcard != null)
                {
                    if (localWildcard == null)
                    {
                        // The first wildcard found is taken as it is; intersection only begins
                        // once a second wildcard is found.
                        localWildcard = targetWildcard;
                    }
                    else
                    {
                        // Two or more wildcards reached through references are combined by
                        // intersection, so the group only allows names that every contributing
                        // wildcard allows.
                        localWildcard = Wildcard.makeIntersection(
                                    localWildcard, targetWildcard, getConfiguration().getNamePool());
                    }
                }
            }
            stack.Pop();
            // A fresh AttributeWildcard is always built around the merged Wildcard, so the object
            // returned is never the stored local anyAttribute.
            return localWildcard == null ? null : new AttributeWildcard(localWildcard);
        }

        /// <summary>
        /// Get the complete set of AttributeUses that apply to this group (recursively following
        /// references within the group to other groups).
        /// </summary>
        /// <return>(non-null @)</return>
        public IList<AttributeUse> getAttributeUses()
        {
            IList<AttributeUse> list = new List<AttributeUse>(20);
            gatherAttributeUses(list);
            return list;
        }

        /// <summary>
        /// Helper method to gather all the attribute uses declared in this group,
        /// following references within the group to other groups, recursively.
        /// </summary>
        /// <param name="list">(non-null, must be empty @) a list to receive the results</param>
        private void gatherAttributeUses(IList<AttributeUse> list)
        {
            gatherAttributeUses(list, new Stack<AttributeGroupDecl>());
        }

        /// <summary>
        /// Helper method to gather all the attribute uses declared in this group,
        /// following references within the group to other groups, recursively.
        /// Protected against circularity by means of a stack.
        /// </summary>
        /// <param name="list">(non-null, must be empty @) a list to receive the results</param>
        /// <param name="stack">(@ non-null) containing AttributeGroupDecl</param>
        private void gatherAttributeUses(IList<AttributeUse> list, Stack<AttributeGroupDecl> stack)
        {
            // Local uses come before referenced ones, so list order follows declaration order,
            // then reference order, depth first.
            ListUtils.AddAll(list, attributes);
            foreach (AttributeGroupReference agr in references)
            {
                AttributeGroupDecl agd = (AttributeGroupDecl)agr.getTarget();
                // This group is pushed before the target is checked, so a reference from a group
                // to itself is caught on the first step. It is popped after each reference, so
                // sibling references don't see each other.
                stack.Push(this);
                // A group already on the current path is skipped, which stops cycles. A group
                // reached by two separate paths is still gathered twice, so the list can hold
                // duplicates, and validate reports those.
                if (!stack.Contains(agd))
                    agd.gatherAttributeUses(list, stack);
                stack.Pop();

            }
        }


        /// <summary>
        /// Get a counter map suitable for a set of attributes given a content type
        /// derived (possibly indirectly) from this attribute group.
        /// The map supports <code>put(int, int)</code>,  <code>get(int)</code>,
        /// and <code>size()</code>.
        /// </summary>
        /// <return>(non-null @)</return>
        public IntToIntMap getCounterMap()
        {
            return counterMap;
        }


        ///<summary>
        /// Get the display name, typically for use in diagnostics
        ///</summary>
        ///
        public string getDisplayName()
        {
            return attributeGroupName.getDisplayName();
        }

        /// <summary>
        /// Add a wildcard to this attribute group
        /// </summary>
        /// <param name="wildcard">(non-null @)</param>
        public void setAnyAttribute(AttributeWildcard wildcard)
        {
            anyAttribute = wildcard;
        }


        /// <summary>
        /// Resolve the references in this AttributeGroupDecl (specifically,
        /// those in the contained attribute uses and attribute group references).
        /// The "fixup" takes place after all components within the schema
        /// have been constructed and checked for errors.  This is done using the
        /// two routines <code>validateReference</code> and
        /// <code>validateReferences</code>
        /// </summary>
        /// <param name="compiler">(non-null @)</param>
        /// <return>(boolean) false for error</return>
        public override bool fixup(SchemaCompiler compiler)
        {
            // Only the first call does the work. A call while VALIDATING or after VALIDATED falls
            // through and marks the group VALIDATED, and that includes a call after an earlier
            // failure.
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
            {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                foreach (AttributeUse attrUse in attributes)
                {
                    AttributeDecl decl =
                        (AttributeDecl)PreparedSchema.validateReference(attrUse, compiler, false);
                    if (decl == null)
                    {
                        // error
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        // Processing carries on after a failed reference so that every broken
                        // reference in the group is reported in one pass.
                        continue;
                    }
                    if (!decl.fixup(compiler))
                    {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    }
                }
                foreach (AttributeGroupReference attrGroupRef in references)
                {
                    AttributeGroupDecl decl =
                        (AttributeGroupDecl)PreparedSchema.validateReference(attrGroupRef, compiler, false);
                    if (decl == null)
                    {
                        // error
                        attrGroupRef.setFixupStatus(SchemaValidationStatus.INVALID);
                        setFixupStatus(SchemaValidationStatus.INVALID);
                        continue;
                    }
                    if (!decl.fixup(compiler))
                    {
                        setFixupStatus(SchemaValidationStatus.INVALID);
                    }
                }

                // Cycle detection follows references, so it runs only once every reference has
                // resolved.
                if (getFixupStatus() == SchemaValidationStatus.INVALID)
                {
                    // don't check circularity now
                    return false;
                }
                // check for circularity
                lookForCycles(new Stack<SchemaComponent>(), compiler);
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /// <summary>
        /// Validate this schema component
        /// </summary>
        /// <param name="compiler">(non-null @)</param>
        /// <return>(boolean) false for error</return>
        public override bool validate(SchemaCompiler compiler)
        {
            bool ok = true;
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
            {
                ok = fixup(compiler);
            }
            // An earlier fixup failure always wins over the validation status, so an invalid group
            // can never pass as validated.
            if (getFixupStatus() == SchemaValidationStatus.INVALID)
            {
                // fixup failed
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            switch (getValidationStatus())
            {

                // A group already marked INVALID returns true here. Its failure was reported on
                // the first attempt.
                case SchemaValidationStatus.VALIDATED:
                case SchemaValidationStatus.INVALID:
                    {
                        // already done
                        return true;
                    }
                // Meeting VALIDATING means validation has come back into this group through its
                // own references.
                case SchemaValidationStatus.VALIDATING:
                    {
                        // circularity, should have been flagged
                        compiler.error("The definition of attribute group " +
                            Err.wrap(getAttributeGroupName().getDisplayName()) + " is circular", this);
                        return false;
                    }
                default:
                    {
                        setValidationStatus(SchemaValidationStatus.VALIDATING);
                        foreach (AttributeUse attrUse in attributes)
                        {
                            ok &= attrUse.validate(compiler);
                        }
                        foreach (AttributeGroupReference decl in references)
                        {
                            ok &= decl.validate(compiler);
                        }
                        // The wildcard, duplicate and ID checks need every referenced declaration
                        // resolved, so they are skipped once any part has failed.
                        if (!ok)
                        {
                            // already an error
                            setValidationStatus(
                                SchemaValidationStatus.INVALID);
                            return false;
                        }

                        AttributeWildcard wc = getAttributeWildcard(compiler);
                        if (wc != null)
                        {
                            ok = wc.validate(compiler);
                        }

                        // a.6.2, constraint 4
                        if (ok)
                        {
                            string idAttribute = null;
                            IList<AttributeUse> list = new List<AttributeUse>();
                            gatherAttributeUses(list);
                            // Names are compared as qualified names, so attributes with the same
                            // local name in different namespaces are not duplicates.
                            ISet<StructuredQName> set = new HashSet<StructuredQName>(list.Count * 2);
                            TypeHierarchy th = compiler.getConfiguration().getTypeHierarchy();
                            foreach (AttributeUse use in list)
                            {
                                ok &= use.validate(compiler);
                                if (ok)
                                {
                                    SimpleType type = ((AttributeDecl)use.getTarget()).getSimpleType();
                                    // Only atomic types are tested against ID. Fingerprint 573 is
                                    // excluded from the subtype test.
                                    if (type.isAtomicType() && type.getFingerprint() != 573)
                                    {
                                        if (th.isSubType((AtomicType)type, BuiltInAtomicType.ID))
                                        {
                                            // an attribute of type id
                                            if (idAttribute != null && compiler.getLanguageVersion() == 10)
                                            {
                                                compiler.error("Attribute group contains more than one ID attribute (" +
                                                               idAttribute + ", " + use.getDisplayName() + ")", this);
                                                ok = false;
                                            }
                                            idAttribute = use.getDisplayName();
                                        }
                                    }

                                    StructuredQName name = use.getTargetComponentName();
                                    if (set.Contains(name))
                                    {
                                        compiler.error("Attribute " + Err.wrap(name.getDisplayName(), Err.ATTRIBUTE) +
                                                       " appears more than once in attribute group", this);
                                        ok = false;
                                    }
                                    set.Add(name);
                                }
                            }

                            // The counter map is built only when the wildcard and attribute checks
                            // succeed. elaborate builds it without conditions.
                            buildCounterMap();
                        }

                        if (redefinedAttributeGroup != null)
                        {
                            ok &= isValidRestriction(redefinedAttributeGroup, compiler);
                        }

                        // The declared-attribute map is cached here even when validation has
                        // failed, and it is never rebuilt afterwards.
                        getDeclaredAttributes();

                        setValidationStatus(SchemaValidationStatus.VALIDATED);
                        return ok;
                    }
            }
        }


        /// <summary>
        /// Create the counter map for this attribute group
        /// </summary>
        public void buildCounterMap()
        {
            IList<AttributeUse> list = new List<AttributeUse>();
            gatherAttributeUses(list);
            int size = list.Count;
            // Groups with fewer than 8 attribute uses get an array-backed map and larger ones a
            // hash map. Two slots are added in either case, so 5 uses gives capacity 7.
            counterMap = size < 8 ? (IntToIntMap)new IntToIntArrayMap(size + 2) 
                : new IntToIntHashMap(size + 2);
            int counter = 0;
            foreach (AttributeUse use in list)
            {
                int fingerprint = use.getAttributeDeclaration().getFingerprint();
                // Each attribute fingerprint is given its position in the gathered list, counting
                // from 0. If a fingerprint appears twice, the later put decides its counter.
                counterMap.put(fingerprint, counter++);
            }
        }

        /// <summary>
        /// Check whether this is a valid restriction (by redefinition) of a given attribute group
        /// </summary>
        /// <param name="base">(non-null @)</param>
        /// <param name="compiler">(non-null @)</param>
        /// <return>(boolean) true if this AttributeGroupDecl is a valid restriction of the one specified</return>
        public bool isValidRestriction(AttributeGroupDecl @base, SchemaCompiler compiler)
        {
            /*  derivation-ok-restriction  constraint 4.3.2 */
            bool ok = true;
            foreach (AttributeUse attrUse in getAttributeUses())
            {
                if (!attrUse.isProhibited())
                {
                    StructuredQName name = attrUse.getTargetComponentName();
                    // might need to look in wildcard
                    AttributeUse baseUse = @base.getAttributeUse(name);
                    // An attribute that is missing or prohibited in the base is allowed only if
                    // the base's merged wildcard matches its name. Either way, none of the later
                    // per-attribute checks apply to it.
                    if (baseUse == null || baseUse.isProhibited())
                    {
                        AttributeWildcard baseWc = @base.getAttributeWildcard(compiler);
                        if (baseWc == null)
                        {
                            compiler.error("Invalid restriction: attribute " +
                                Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) + " is " +
                                (baseUse == null ? "not defined" : "prohibited") + " in the base type", this);
                            ok = false;
                        }
                        else if (!baseWc.getWildcard().matches(
                            attrUse.getTargetComponentName(), false,
                            getConfiguration(), null))
                        {
                            compiler.error("Invalid restriction: attribute " +
                                Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) + " is " +
                                (baseUse == null ? "not defined" : "prohibited") + " in the base type", this);
                            ok = false;
                        }
                        continue;
                    }
                    if (baseUse.isRequired() && !attrUse.isRequired())
                    {
                        /*  derivation-ok-restriction  constraint 4.3.2.2.1 */
                        compiler.error("Invalid restriction: attribute " +
                            Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                            " is optional but the base attribute is required", this);
                        ok = false;
                    }
                    if (baseUse.isInheritable() != attrUse.isInheritable())
                    {
                        if (attrUse.isInheritable())
                        {
                            compiler.error("Invalid restriction: attribute " +
                                Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                " is inheritable, but the corresponding attribute in the base type is not", this);
                        }
                        else
                        {
                            compiler.error("Invalid restriction: attribute " +
                                Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                " is not inheritable, but the corresponding attribute in the base type is", this);
                        }
                        ok = false;
                    }

                    AttributeDecl attrDecl = (AttributeDecl)attrUse.getTarget();
                    AttributeDecl baseDecl = (AttributeDecl)baseUse.getTarget();
                    /*  derivation-ok-restriction  constraint 4.3.2.2.2 */
                    string err = UserSimpleType.isTypeDerivationOK(attrDecl.getSimpleType(), baseDecl.getSimpleType(), 0);
                    if (err != null)
                    {
                        compiler.error("Invalid restriction: attribute " + Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                       " is inconsistent with the base type. " + err,
                                       this);
                        ok = false;
                    }

                    AtomicSequence fixedValue = baseUse.getFixedValue();
                    // When the base use gives no fixed value, the base declaration's fixed value
                    // applies. The restricting use must then carry the same fixed value and no
                    // default.
                    if (fixedValue == null)
                    {
                        // ensure caller can have a fixed value if the attribute use isn't specific.
                        fixedValue = baseDecl.getFixedValue();
                    }
                    if (fixedValue != null)
                    {
                        /*  derivation-ok-restriction  constraint 4.3.2.2.3 */
                        if (attrUse.getUnderlyingDefaultValue() != null)
                        {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                           " has a default value but the base attribute is fixed",
                                           this);
                            ok = false;
                        }
                        AtomicSequence fixedValue2 = attrUse.getUnderlyingFixedValue();
                        if (fixedValue2 != null &&
                            !SimpleTypeComparison.getInstance().equal(fixedValue2, fixedValue))
                        {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                           " has a fixed value different from that of the base attribute",
                                           this);
                            ok = false;
                        }
                        else if (fixedValue2 == null)
                        {
                            compiler.error("Invalid restriction: attribute " + Err.wrap(attrUse.getDisplayName(), Err.ATTRIBUTE) +
                                           " must have the same fixed value as the base attribute",
                                           this);
                            ok = false;
                        }
                    }
                }
            }

            // It is an error for the base to have an attribute that is required and absent in the restriction

            foreach (AttributeUse baseAttr in @base.getAttributeUses())
            {
                if (baseAttr.isRequired())
                {
                    // The lookup also finds prohibited uses, so a required base attribute that is
                    // prohibited in the restriction does not trigger this error.
                    if (getAttributeUse(baseAttr.getTargetComponentName()) == null)
                    {
                        compiler.error("Invalid restriction: base type has a required attribute " +
                                       Err.wrap(baseAttr.getDisplayName(), Err.ATTRIBUTE), this);
                        ok = false;
                    }
                }
            }

            AttributeWildcard wc1 = getAttributeWildcard(compiler);

            if (wc1 != null)
            {
                /*  derivation-ok-restriction  constraint 4.3.2.3.1 */
                AttributeWildcard baseAttrWildcard = @base.getAttributeWildcard(compiler);
                if (baseAttrWildcard == null)
                {
                    compiler.error("Invalid restriction: this type has an <xs:anyAttribute> but the base type does not", this);
                    // Wildcard errors return at once and skip the later wildcard checks. Attribute
                    // errors found earlier still get reported before this point.
                    return false;
                }
                
                if (!wc1.getWildcard().isSubset(baseAttrWildcard.getWildcard(), compiler.getNamePool()))
                {
                    compiler.error("Invalid restriction: this type has an <anyAttribute> wildcard which allows attribute names " +
                                   "that are not permitted by the <anyAttribute> on the base type", this);
                    return false;
                }

                /*  derivation-ok-restriction  constraint 4.3.2.3.2 */
                if (baseAttrWildcard.getWildcard().compareStrength(wc1.getWildcard()) > 0)
                {
                    compiler.error("Invalid <anyAttribute> restriction: this type has a weaker " +
                        "processContents than the base type", this);
                    return false;
                }

            }

            return ok;
        }

        /// <summary>
        /// Determine whether this is the same schema component as another one
        /// </summary>
        /// <param name="other">(non-null @)</param>
        /// <return>(boolean) true if this object is a namedcomponent, and contains a name
        /// and namespace matching those of the supplied object.</return>
        public bool isSameDeclaration(AttributeGroupDecl other)
        {
            // The same name alone is not enough. Two declarations are the same only if they share
            // a location as well, or are the same object.
            return this == other ||
                    (getAttributeGroupName().Equals(other.getAttributeGroupName()) &&
                            hasSameLocation(other));
        }


        ///<summary>
        /// Set the name.
        ///</summary>
        ///
        /// 
        /// <param name="name">(non-null @)</param>
        public void setAttributeGroupName(StructuredQName name)
        {
            attributeGroupName = name;
        }

        /// <summary>
        /// Get the map of declared AttributeUse components in this attribute group.
        /// An AttributeGroupDecl object owns its AttributeUse components, but the
        /// type hierarchy operations require access keyed by name via an intermediate
        /// mapping of "observed" components.
        /// </summary>
        /// <return>(non-null @)</return>
        public IntHashMap<AttributeUse> getDeclaredAttributes()
        {
            // The map is built on first use and then kept, so attribute uses added later are not
            // reflected. Later uses that share a fingerprint replace earlier ones.
            if (declaredAttributes == null)
            {
                IntHashMap<AttributeUse> map = new IntHashMap<AttributeUse>(10);
                foreach (AttributeUse decl in getAttributeUses())
                {
                    map.put(decl.getAttributeDeclaration().getFingerprint(), decl);
                }
                declaredAttributes = map;
            }
            return declaredAttributes;
        }

        /// <summary>
        /// Get the attribute use corresponding to a given attribute in this
        /// attribute group, allowing for indirection via attribute references
        /// </summary>
        /// <param name="attributeName">(non-null @)</param>
        /// <return>(null for &lt;anyAttribute&gt; or not found)</return>
        public AttributeUse getAttributeUse(StructuredQName attributeName)
        {
            // Each call gathers the full use list again, so lookups inside loops cost time in
            // proportion to the group's size.
            foreach (AttributeUse attr in getAttributeUses())
            {
                if (attr.getTargetComponentName().Equals(attributeName))
                {
                    return attr;
                }
            }

            return null;
        }

        /// <summary>
        /// Generate a representation of this component in XML form
        /// </summary>
        /// <param name="serializer">(non-null @)</param>
        public void serialize(SchemaModelSerializer serializer)
        {
            string id = serializer.getId(this, true);
            serializer.startElement("attributeGroup");
            serializer.emitAttribute("id", id);
            serializer.emitAttribute("name", getName());
            // targetNamespace is emitted only when it is non-null and non-empty, so a group with
            // no namespace has no attribute.
            if (getTargetNamespace() != null && getTargetNamespace().Length != 0)
            {
                serializer.emitAttribute("targetNamespace", getTargetNamespace());
            }
            serializeContents(serializer);
            serializer.endElement();
        }

        /// <summary>
        /// Generate a serialized representation of the contents of the attributeGroup
        /// </summary>
        /// <param name="serializer">(non-null @)</param>
        public void serializeContents(SchemaModelSerializer serializer)
        {
            foreach (AttributeUse use in getAttributeUses())
            {
                use.serialize(serializer);
            }
            // Passing a null compiler relies on the wildcard merge not needing the compiler on
            // this path.
            if (getAttributeWildcard(null) != null)
            {
                getAttributeWildcard(null).serialize(serializer);
            }
        }

        public override void elaborate(SchemaCompiler compiler)
        {
            buildCounterMap();
        }

        public override Function getComponentAsFunction()
        {
            AttributeGroupDecl thisDecl = this;
            CallableDelegate callable = new CallableDelegate(
                (XPathContext c, Sequence[] arguments) => {
                    string req = arguments[0].head().getStringValue();
                    switch (req)
                    {
                        case "class":
                            return StringValue.bmp("Attribute Group Definition");
                        case "implementation":
                            return new ObjectValue<AttributeGroupDecl>(thisDecl);
                        case "name":
                            return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                        case "target namespace":
                            return new AnyURIValue(getTargetNamespace());
                        case "attribute uses" :
                            List<Item> list = new List<Item>();
                            foreach (AttributeUse au in getAttributeUses()) {
                                list.Add(au.getComponentAsFunction());
                            }
                            return SequenceExtent.makeSequenceExtent(list);    
                        case "attribute wildcard" :
                            // Only the local anyAttribute is exposed here, not the wildcard merged
                            // from referenced groups.
                            if (getLocalAttributeWildcard() != null) {
                                return getLocalAttributeWildcard().getComponentAsFunction();
                            }
                            return EmptySequence.getInstance();
                        default:
                            return EmptySequence.getInstance();
                    }
                });

            return new CallableFunction(1, callable, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

    }
    // end of class AttributeGroupDecl

}
