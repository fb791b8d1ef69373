using System;

using System.Collections.Generic;
using Saxon.Api;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.resource;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// An instance of this class represents a compositor: an xs:sequence, xs:choice, or xs:all element in the
    /// schema document, or one of the implicit compositors (xs:sequence) corresponding to the absence of an 
    /// explicit one.
    /// </summary>

    public abstract class ModelGroup : SchemaStructure, UserSchemaComponent, Term
	{
		/// <summary>
		/// Holds the particles in the order they were added; particles with minOccurs=maxOccurs=0
		/// are never stored here.
		/// </summary>
		protected internal IList<Particle> contentModel;
        // Model group after removing pointless wrappers
		protected internal IList<Particle> simplifiedContentModel; 

		/// <summary>
		/// Create an empty model group
		/// </summary>

		public ModelGroup()
		{
			// The initial capacity of 20 is only a sizing hint; the list grows as needed.
			contentModel = new List<Particle>(20);
		}

        /// <summary>
        /// Get the compositor keyword: xs:sequence or xs:choice or xs:all
        /// </summary>
        /// <returns>the corresponding string</returns>

        public abstract String getCompositorName();

        /// <summary>
        /// Add a particle to this model group
        /// </summary>
        /// <param name="particle">a child particle of this model group. May be null,
        /// in which case the method has no effect.</param>

        public virtual void addParticle(Particle particle)
		{
			if (particle != null)
			{
				// A particle that can occur neither at least nor at most once matches nothing, so
				// dropping it leaves the meaning of the group unchanged.
				if (!(particle.getMinOccurs() == 0 && particle.getMaxOccurs() == 0))
				{
					contentModel.Add(particle);
				}
				else
				{
					// ignore particle with minOccurs=maxOccurs=0
				}
			}
		}

        /// <summary>
        /// Set the content of this compositor
        /// </summary>
        /// <param name="particles">the list of particles contained in this compositor</param>

        public void setContentModel(IList<Particle> particles) {
    // Replaces the list itself, so the zero-occurrence filter in addParticle is not applied to
    // these particles, and a simplified model cached earlier is not rebuilt.
    contentModel = particles;
    }

        /// <summary>
        /// Determine whether this model group is pointless, that is, it has minOccurs=maxOccurs=1 and it has at most one member
        /// </summary>
        /// <param name="container">Represents the group that contains this group as a member. In some situations the pointless
        /// group can be removed. If the caller passes null, removal of the pointless group is disallowed.</param>
        /// <returns>True if the pointless group can be removed, that is, if it can be replaced by its content with no change
        /// in the semantics.</returns>

        public virtual bool isPointless(ModelGroup container)
        {
            // By default a group counts as removable only when simplification leaves it with no
            // particles; subclasses override this.
            return getSimplifiedContentModel().Count == 0;
        }

        /// <summary>
        /// Get the members of this model group
        /// </summary>
        /// <returns>a list containing the members of this model group</returns>

        public IList<Particle> getParticles()
		{
			return contentModel;
		}


        /// <summary>
        /// Get the number of particles in this group
        /// </summary>
        /// <returns> the number of particles at the top level within this group</returns>

        public int getContentModelSize()
		{
			return contentModel.Count;
		}

        /// <summary>
        /// Determine whether the group is empty. Note this means empty after
        /// removal of pointless groups
        /// </summary>
        /// <returns> true if the group is empty</returns>

        public bool isEmpty()
		{
			// This counts the simplified particles, so a group holding only pointless empty
			// groups is treated as empty here.
			return getSimplifiedContentModel().Count == 0;
		}


        /// <summary>
        /// Test whether the compositor contains only and all of a group
        /// </summary>
        /// <param name="simplified">true if fully expanding pointless groups</param>
        /// <returns>true if the compositor contains a group</returns>

        public virtual bool containsAll(bool simplified)
		{
			// Returns true as soon as any nested group reports containing all; particles that are
			// not group references are never counted.
			foreach (Particle p in simplified ? getSimplifiedContentModel() : contentModel)
			{
				if (p is ModelGroupParticle && ((ModelGroupParticle)p).getGroup().containsAll(simplified))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Return a list of particles with all pointless model groups recursively removed.
		/// </summary>
		/// <returns> a list of particles with all pointless model groups removed. Note that where a model group
		/// is pointless, but it cannot be removed (because removal changes the semantics), then so are all
		/// the containing model groups.</returns>
		public virtual IList<Particle> getSimplifiedContentModel()
		{
            // Built once and cached; later changes to contentModel through addParticle are not
            // reflected afterwards.
            if (simplifiedContentModel == null)
            {
                simplifiedContentModel = new List<Particle>(contentModel.Count);
                foreach (Particle p in contentModel)
                {
                    if (p is ModelGroupParticle)
                    {
                        ModelGroup m = ((ModelGroupParticle)p).getGroup();
                        // A pointless nested group is spliced in by its own simplified members, so
                        // a chain of single-member wrappers collapses fully.
                        if (p.isPointless(this))
                        {
                            ListUtils.AddAll(simplifiedContentModel, m.getSimplifiedContentModel());
                        }
                        else if (this is AllModelGroup && m is AllModelGroup)
                        {
                            ListUtils.AddAll(simplifiedContentModel, m.getSimplifiedContentModel());
                        }
                        else
                        {
                            simplifiedContentModel.Add(p);
                        }
                    }
                    else
                    {
                        simplifiedContentModel.Add(p);
                    }
                }
            }
            return simplifiedContentModel;
		}


        /// <summary>
        /// For each particle that is capable of matching an element wildcard,
        /// determine whether it is vulnerable by virtue of being inside a repeated
        /// group where the group has a sibling that can match the same element
        /// </summary>
        /// <param name="isRepeatable">true if this particle is part of a
        /// repeated group (but not a group of a complex type)</param>


        public virtual void markVulnerableSubParticles(bool isRepeatable)
        {
            // When the group repeats, members that may match nothing let a following repetition
            // take an element meant for a sibling, so such members are marked.
            if (isRepeatable)
            {
                // If all the children of this group are emptiable, then they are all vulnerable
                // If all the children except one are emptiable, then the non-emptiable one is vulnerable

                int emptiableCount = 0;
                foreach (Particle sp in contentModel)
                {
                    if (sp.getMinOccurs() == 0 || sp.isEmptiable())
                    {
                        emptiableCount++;
                    }
                }
                // Example: three members all with minOccurs=0 are all marked; if exactly one
                // member is required, only that one is marked.
                if (emptiableCount == contentModel.Count)
                {
                    foreach (Particle sp in contentModel)
                    {
                        sp.setVulnerable(true);
                    }
                }
                else if (emptiableCount == contentModel.Count - 1)
                {
                    foreach (Particle sp in contentModel)
                    {
                        if (sp.getMinOccurs() != 0 && !sp.isEmptiable())
                        {
                            sp.setVulnerable(true);
                            break;
                        }
                    }
                }
            }
            // Nested group references are always visited, whether or not this group repeats, so
            // their own repetition is taken into account.
            foreach (Particle p in contentModel) {
                if ( p is ModelGroupParticle) {
                    p.markVulnerableSubParticles();
                }
            }
        }

        /// <summary>
        /// Determined whether it is possible for this model group to match an empty sequence
        /// </summary>
        /// <returns> true if the model group can match empty input; false if it cannot</returns>
        
        public abstract bool isEmptiable();

        public override void lookForCycles(Stack<SchemaComponent> references, SchemaCompiler compiler)
        {
            // The stack holds the chain of components being expanded; a definition found already
            // on it means the chain loops back on itself.
            references.Push(this);
            foreach (Particle particle in getParticles())
            {
                particle.lookForCycles(references, compiler);
            }
            // Popped on the way out so sibling branches that share a group are not mistaken for a
            // cycle.
            references.Pop();
        }

        /// <summary>
        /// Validate the model group. This checks
        /// (a) that the minOccurs and maxOccurs constraints don't conflict
        /// (b) that a member of the group is not repeated
        /// </summary>
        /// <param name="compiler">schema compiler</param>
        /// <returns>true if the structure is valid</returns>
        
        public override bool validate(SchemaCompiler compiler)
        {
            bool ok = true;
            foreach (Particle p in getParticles())
            {
                if (p is ModelGroupParticle)
                {
                    ModelGroupParticle mgp = (ModelGroupParticle)p;
                    // Resolution is non-fatal here so an unknown group produces a compiler error
                    // and an INCOMPLETE status rather than an exception.
                    mgp.tryToResolve(compiler, false);
                    if (mgp.isResolved())
                    {
                        ok &= mgp.getGroup().validate(compiler);
                    }
                    else
                    {
                        String message = "Group " + mgp.getTargetComponentName().getDisplayName() + " is referenced, but has not been declared";
                        compiler.error(message, this);
                        setValidationStatus(SchemaValidationStatus.INCOMPLETE);
                        // Stops at the first unresolved group, leaving any later particles
                        // unchecked.
                        return false;
                    }
                }
                else
                {
                    ok &= p.validate(compiler);
                }
            }
            if (!ok)
            {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }


            // For each element declaration E at this level, check that there is no other
            // element declaration E' whose name is the same as E. (This applies for child
            // elements of a sequence, choice, or all group, but not for child elements of
            // named model groups or complex type definitions).

            IntHashMap<ElementDecl> sharedParticles = new IntHashMap<ElementDecl>(20);
            // The map is shared across nested groups so same-named elements at any depth of this
            // content model are compared with each other.
            ok &= checkElements(sharedParticles, compiler);
            if (!ok)
            {
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check that all the element declaration particles within this model group
        /// and its descendants define the same type
        /// </summary>
        /// <param name="compiler">The schema compiler</param>
        /// <param name="map">A map to which element declarations are added same element name.</param>
        /// <returns>true if all element declarations with the same name have the same type</returns>
        
        
        protected internal virtual bool checkElements(IntHashMap<ElementDecl> map, SchemaCompiler compiler)
        {
            // Wildcards are collected during the walk and checked only after every element has
            // been placed in the map.
            ISet<ElementWildcard> wilds = new HashSet<ElementWildcard>();
            IEnumerator<ElementDecl> iter;
            foreach (Particle p in getParticles())
            {
                if (p is ModelGroupParticle)
                {
                    if (!((ModelGroupParticle)p).getGroup().checkElements(map, compiler))
                    {
                        return false;
                    }
                }
                else if (p is ElementWildcard)
                {
                    wilds.Add((ElementWildcard)p);

                }
                else if (p is ElementParticle)
                {
                    if (!p.isResolved())
                    {
                        String message = "Unresolved reference to element " + Err.wrap(p.getTargetComponentName().getDisplayName(), Err.ELEMENT);
                        compiler.error(message, this);
                        return false;
                    }
                    
                    ElementDecl decl = ((ElementParticle)p).getDeclaration();
                    int fp = decl.getFingerprint();
                    // Elements are keyed by name fingerprint; the first declaration seen for a
                    // name is kept and later ones are compared with it.
                    ElementDecl other = map.get(fp);
                    if (other == null)
                    {
                        map.put(fp, decl);
                    }
                    else
                    {
                        // Same-named elements must agree both on type and on their table of type
                        // alternatives.
                        if (!decl.getType().Equals(other.getType()))
                        {
                            String message = "Two elements in the content model have the same name " + Err.wrap(decl.getDisplayName(), Err.ELEMENT) +
                                    " but different types. This violates the constraint 'Element Declarations Consistent'.";
                            compiler.error(message, this);
                            return false;
                        }
                        if (!decl.hasSameTypeTable(other))
                        {
                            String message = "Two elements in the content model have the same name " + Err.wrap(decl.getDisplayName(), Err.ELEMENT) +
                                    " but different type alternatives. This violates the constraint 'Element Declarations Consistent'.";
                            compiler.error(message, this);
                            return false;
                        }
                    }
                }


            }

            // Following check can fail only if elements are in the substitution group

            iter = map.valueIterator();
            // Substitution group members can also appear in the content model, so a head element
            // entered in the map is compared with any local member of the same name.
            while (iter.MoveNext())
            {
                ElementDecl e = iter.Current;
                if (e.isGlobal())
                {
                    foreach (ElementDecl substitute in e.getSubstitutionGroupMembers())
                    {
                        ElementDecl decl = map.get(substitute.getFingerprint());
                        // The member declaration itself is skipped; only a different declaration
                        // with the same name can conflict.
                        if (decl != null && decl != substitute)
                        {

                            // Check the substitute element, because its type might differ and not the head element

                            if (!e.getType().isSameType(decl.getType()))
                            {
                                String message = "An element " + Err.wrap(substitute.getDisplayName(), Err.ELEMENT) + " appears in the content " +
                                        "model both as a local element and also as a member of the substitution " +
                                        "group of element " + Err.wrap(e.getDisplayName(), Err.ELEMENT) + ", and the two element declarations have different types. " +
                                        "This violates the constraint 'Element Declarations Consistent'.";
                                compiler.error(message, this);
                                setValidationStatus(SchemaValidationStatus.INVALID);
                                return false;
                            }
                            if (!e.hasSameTypeTable(decl))
                            {
                                String message = "An element " + Err.wrap(substitute.getDisplayName(), Err.ELEMENT) + " appears in the content " +
                                        "model both as a local element and also as a member of the substitution " +
                                        "group of element " + Err.wrap(e.getDisplayName(), Err.ELEMENT) + ", and the two element declarations have different type alternatives. " +
                                        "This violates the constraint 'Element Declarations Consistent'.";
                                compiler.error(message, this);
                                return false;
                            }
                        }
                    }
                }
            }

            // The wildcard rule below applies only to XSD 1.1 and only when the model has a
            // wildcard.
            if (wilds.Count == 0 || compiler.getConfiguration().getXsdVersion() == Configuration.XSD10)
            {
                return true;
            }
            
            iter = map.valueIterator();
            while (iter.MoveNext())
            {
                ElementDecl e = iter.Current;
                if (!e.isGlobal())
                {
                    ElementDecl other = compiler.getPreparedSchema().getElementDecl(e.getComponentName());
                    if (other != null)
                    {
                        foreach (ElementWildcard ew in wilds)
                        {
                            Wildcard w = ew.getWildcard();
                            // A skip wildcard never assigns a type, so only strict or lax
                            // wildcards that could match the global element can cause a type
                            // alternative conflict.
                            if (!w.getProcessContents().Equals("skip") &&
                                    w.matches(other.getComponentName(), true, getConfiguration(), null) &&
                                    !e.hasSameTypeTable(other))
                            {
                                String message = "A local element " + Err.wrap(e.getDisplayName(), Err.ELEMENT) + " appears in the content " +
                                        "model that has the same name as a global element declaration " +
                                        "that could match a strict or lax wildcard in the content model. " +
                                        "The table of type alternatives differs between the local element declaration " +
                                        "and the global element declaration, which violates the Element Declarations Consistent constraint.";
                                compiler.error(message, this);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Identify the schema type of an element that appears as a child of this particle in the content model.
        /// If the element appears more than once with different types, return anyType.
        /// This method may cause elements and model groups referenced by this particle to be fixed up.
        /// </summary>
        /// <param name="elementName">integer code representing the element name</param>
        /// <returns>the type of the named element if found, otherwise null</returns>
        
        public SchemaType getElementParticleType(int elementName)
        {
            // Returns the type from the first particle that knows the element; later particles are
            // not consulted.
            foreach (Particle particle in getParticles())
            {
                SchemaType type = particle.getElementParticleType(elementName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Identify the cardinality of an element that appears as a child of this particle in the content model.
        /// </summary>
        /// <param name="elementName">integer code representing the element name</param>
        /// <returns>the cardinality of the named element within this particle and its descendants</returns>
        
        public int getElementParticleCardinality(int elementName)
        {
            // Starts from EMPTY so a name that never occurs reports EMPTY.
            int card = StaticProperty.EMPTY;
            foreach (Particle particle in getParticles())
            {
                int c = particle.getElementParticleCardinality(elementName);
                if (c != StaticProperty.EMPTY)
                {

                    // In a sequence every occurrence adds up, so an element twice in a sequence
                    // counts as more than one; in a choice or all group only one branch or count
                    // applies, so cardinalities are united.
                    if (this is SequenceModelGroup)
                    {
                        card = Cardinality.sum(card, c);

                    }
                    else
                    {
                        card = Cardinality.union(card, c);
                    }
                }
            }
            return card;
        }

        /// <summary>
        /// Test whether the compositor contains an element wildcard
        /// </summary>
        /// <returns>true if the compositor contains an element wildcard</returns>
        
        public bool containsElementWildcard()
        {
            foreach (Particle p in getParticles())
            {
                if (p.containsElementWildcard())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gather all the element declarations that are permitted in this model group and its
        /// descendant particles and model groups
        /// </summary>
        /// <param name="result">the set of element names to which the element names of all permitted particles should be added</param>
        /// <param name="ignoreWildcards">if true, xs:any wildcards are ignored. If false, an error is reported when an element
        /// wildcard is found.</param>
        
        public void gatherAllPermittedElements(IntHashSet result, bool ignoreWildcards)
        {
            foreach (Particle p in getParticles())
            {
                p.gatherAllPermittedElements(result, ignoreWildcards);
            }
        }

        /// <summary>
        /// Check that each branch of the content model within this model group is
        /// deterministic (formerly unambiguous)
        /// </summary>
        /// <param name="compiler">the schema compiler</param>
        /// <exception cref="SchemaException">if any content model branch is ambiguous</exception>

        public void compile(SchemaCompiler compiler)
        {
            foreach (Particle p in getParticles())
            {
                p.compile(compiler);
            }
        }


        public override bool fixup(SchemaCompiler compiler)
        {
            // The status is set to VALIDATING before the children are fixed up, so a re-entry does
            // nothing further; any call ends with status VALIDATED.
            if (getFixupStatus() == SchemaValidationStatus.UNVALIDATED)
            {
                setFixupStatus(SchemaValidationStatus.VALIDATING);
                foreach (Particle p in contentModel)
                {
                    p.fixup(compiler);
                }
                // Cycle detection runs after all particles have been fixed up and are able to
                // resolve their targets.
                lookForCycles(new Stack<Saxon.Hej.type.SchemaComponent>(), compiler);
            }
            setFixupStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }



        public Term getTerm()
        {
            return this;
        }

        public virtual void serialize(SchemaModelSerializer serializer)
        {
            String compositor = getCompositorName();
            serializer.startElement(compositor);
            foreach (Particle p in getParticles())
            {
                p.serializeParticle(serializer);
            }
            serializer.endElement();
        }

        public override Function getComponentAsFunction()
        {
            // Captured so the delegate returns this instance under the implementation key.
            ModelGroup thisModelGroup = this;

            var structFunc = new CallableDelegate(
                 delegate (XPathContext context, Sequence[] arguments)
                 {
                     // Only the first argument is read and is used as a property name; unknown
                     // names give an empty sequence.
                     String category = arguments[0].head().getStringValue();
                     switch (category)
                     {
                         case "class":
                             return StringValue.bmp("Model Group");
                         case "implementation":
                             return new ObjectValue<ModelGroup>(thisModelGroup);
                         case "compositor":
                             return new StringValue(getCompositorName());
                         case "particles":
                             List<Item> items = new List<Item>();
                             foreach (Particle particle in getParticles())
                             {
                                 items.Add(particle.getComponentAsFunction());
                             }
                             return SequenceExtent.makeSequenceExtent(items);
                         default:
                             return EmptySequence.getInstance();
                     }
                 });
            return new CallableFunction(1,
                        structFunc, SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }


	}
}
