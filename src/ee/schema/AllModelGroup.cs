using System;
using System.Collections.Generic;
using Saxon.Impl.Helpers;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.util;
using Saxon.Hej;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.z;
using Boolean = System.Boolean;
using BigInteger = System.Numerics.BigInteger;
using AssertionError = Saxon.Ejava.lang.AssertionError;

namespace Saxon.Eej.ee.schema {

    /// <summary>
    /// An <c>all</c> model group.<p />
    /// <p>This object is serially reusable within one compilation episode, but
    /// it is not thread-safe during the compilation episode.</p>
    /// </summary>

    public class AllModelGroup : ModelGroup {

        /*@Nullable*/
        private int[] minima;
        /*@Nullable*/
        private int[] maxima;
        /*@Nullable*/
        private StructuredQName[] elementNames;
        /// <summary>
        /// Counts every particle that is not a wildcard; wildcards are kept separately in the
        /// wildcards list.
        /// </summary>
        private int numberOfElementParticles;
        /*@Nullable*/
        private IntToIntMap counterMap;
        /*@Nullable*/
        private IntHashMap<ElementDecl> declarationMap;
        /*Nullable*/
        private IList<ElementWildcard> wildcards;

        public AllModelGroup() :base(){ }
        
        /// <summary>
        /// Wildcards are recorded in declaration order because their position gives their counter
        /// number in elaborate and in the minimum checks.
        /// </summary>
        public override void addParticle(Particle particle) {
            base.addParticle(particle);
            if (particle is ElementWildcard) {
                if (wildcards == null) {
                    wildcards = new List<ElementWildcard>(4);
                }
                wildcards.Add((ElementWildcard) particle);
            } else {
                numberOfElementParticles++;
            }
        }

        public int getNumberOfElementParticles() {
            return numberOfElementParticles;
        }

        /// <summary>
        /// Every instance reports that it contains an all group, whatever the simplified flag.
        /// </summary>
        public override Boolean containsAll(Boolean simplified) {
            return true;
        }

        /// <summary>
        /// The group is emptiable only if every particle in it is; an empty group is emptiable.
        /// </summary>
        public override Boolean isEmptiable() {
            foreach (Particle p in contentModel) {
                if (!p.isEmptiable()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Never reported as pointless, so the all group is never removed when simplifying its
        /// container.
        /// </summary>
        public override Boolean isPointless(/*@Nullable*/ ModelGroup container) {
            return false;
        }

        protected internal override Boolean checkElements(
                IntHashMap<ElementDecl> map, /*@NotNull*/ SchemaCompiler compiler) {
            // A non-empty map means an enclosing compositor has already registered elements, and
            // an all group may not be nested inside another compositor.
            if (map.size() > 0) {
                compiler.error(
                        "<xs:all> cannot appear within the content model of another compositor", this);
                return false;
            }
            foreach (Particle _p in getSimplifiedContentModel()) {
                if (_p is ElementParticle) {
                    ElementParticle p = (ElementParticle) _p;
                    int fp = ((ElementDecl)p.getTarget()).getFingerprint();
                    // Each element name may appear only once in the group; a duplicate fails at
                    // the first repeat.
                    if (map.get(fp) == null) {
                        map.put(fp, p.getDeclaration());
                    } else {
                        String message = "Two elements with the same name " + Err.wrap(p.getName(), Err.ELEMENT) +
                                " appear in the content model of <xs:all>. This violates the Unique Particle Attribution constraint.";
                        compiler.error(message, this);
                        return false;
                    }
                }
            }

            // check overlap with subsitution group members

            IntHashMap<ElementDecl> fpMap = new IntHashMap<ElementDecl>(20);
            // Only global declarations can head substitution groups; a member seen under two
            // different heads means two particles could match it.
            IEnumerator<ElementDecl> declIter = map.valueIterator();
            while (declIter.MoveNext()) {
                ElementDecl e = declIter.Current;
                if (e.isGlobal()) {
                    foreach (ElementDecl sem in e.getSubstitutionGroupMembers()) {
                        ElementDecl previous = fpMap.put(sem.getFingerprint(), e);
                        if (previous != null) {
                            String message = "An element " + Err.wrap(sem.getDisplayName(), Err.ELEMENT) +
                                    " appears implicitly in the expansion of more than one particle of the xs:all group," +
                                    " because it is a member of the substitution groups of both element " +
                                    Err.wrap(previous.getDisplayName(), Err.ELEMENT) +
                                    " and element " + Err.wrap(e.getDisplayName(), Err.ELEMENT) +
                                    ". This violates the Unique Particle Attribution constraint.";
                            compiler.error(message, this);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }
                }
            }

            // check overlap between two element wildcards (or "##other" and "##local")

            if (wildcards != null) {
                // Compares every unordered pair of wildcards once, j < i; with n wildcards that is
                // n(n-1)/2 tests, so 3 wildcards give 3.
                for (int i = 0; i < wildcards.Count; i++) {
                    for (int j = 0; j < i; j++) {
                        if (wildcards[j].getWildcard().overlaps(wildcards[i].getWildcard())) {
                            String message = "The <xs:all> content model contains two <xs:any> wildcards that overlap each other " +
                                    "(there are elements that could match either wildcard). This violates the Unique Particle Attribution Constraint.";
                            compiler.error(message, this);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }
                }
            }

            return true;

        }

        /*@NotNull*/
        public override String getCompositorName() {
            return "all";
        }

        /**
     * Get the simplified content model as a list of particles, after simplification of model groups;
     * a derived ModelGroup (i.e. xs:sequence) is replaced by a ModelGroupParticle wrapping a primitive
     * group (i.e. xsd:all)
     */

        /*@NotNull*/
        public override IList<Particle> getSimplifiedContentModel() {
            // Computed once and cached; later calls return the same list even if particles are
            // added afterwards.
            if (simplifiedContentModel == null) {
                IList<Particle> plist = base.getSimplifiedContentModel();
                IList<Particle> list = new List<Particle>();
                foreach (Particle child in plist) {
                    // The contents of a nested group are spliced in directly, one level deep per
                    // call, giving a flat list of particles.
                    if (child is ModelGroupParticle) {
                        // the only means of achieving this is in redefinition, as the simplifyParticles() routine cannot
                        // detect an "all" child group at that time
                        foreach (Particle particle in ((ModelGroup) child.getTarget()).getSimplifiedContentModel()) {
                            list.Add(particle);
                        }
                    } else {
                        list.Add(child);
                    }
                }
                simplifiedContentModel = list;
            }
            return simplifiedContentModel;
        }


        /**
         * Validate that the model group satisfies the Unique Particle Attribution rule
         */

        public override Boolean validate(SchemaCompiler compiler) {
            
            if (!base.validate(compiler)) {
                return false;
            }
            // Checks the declared particles, not the simplified list, so that group references are
            // still visible here.
            foreach (Particle p in getParticles()) {
                if (p is ModelGroupParticle) {
                    // xsd:all is not allowed to contain a group ref or an all group. However, when chameleon
                    // content is supplied by redefinition, it is allowed to refer to an <xs:group> element
                    // (which itself must contain an <xs:all>). In this case, there is no error, but in the expath
                    // content model, the group's all-group is supplied directly as a child of the parent
                    // <xs:all> group.
                    ModelGroupParticle mgp = (ModelGroupParticle) p;
                    if (mgp.isResolved()) {
                        Boolean ok = false;
                        // A referenced group is accepted only when it occurs exactly once and
                        // consists solely of one all group that also occurs exactly once.
                        if (mgp.getMinOccurs() == 1 && mgp.getMaxOccurs() == 1) {
                            IList<Particle> children = ((ModelGroupDefinition) mgp.getGroup()).getParticles();
                            if (children.Count == 1 && children[0] is ModelGroupParticle) {
                                ModelGroupParticle child = (ModelGroupParticle) children[0];
                                if (child.getMinOccurs() == 1 && child.getMaxOccurs() == 1 && child.getTarget() is AllModelGroup) {
                                    ok = true;
                                }
                            }
                        }
                        if (!ok) {
                            String message = "Group " + mgp.getTargetComponentName().getDisplayName() +
                                    " is referenced in an xs:all group, so it must itself contain an xs:all group with minOccurs = maxOccurs = 1";
                            compiler.error(message, mgp);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            return false;
                        }
                    }

                } else {
                    // The result of validating an individual particle is ignored here; only group
                    // references can make this method return false.
                    p.validate(compiler);
                }
            }


            // Builds the counter tables only after validation succeeds, so before that the getters
            // below return null.
            elaborate(compiler);
            return true;
        }


        /// <summary>
        /// Gives each particle a counter slot: wildcards take 0..w-1 in order, and element
        /// particles take w onwards. For example, with 2 wildcards and 3 elements the elements use
        /// slots 2, 3 and 4.
        /// </summary>
        public override void elaborate(SchemaCompiler compiler) {
            IList<Particle> children = getSimplifiedContentModel();
            int size = children.Count;
            minima = new int[size];
            maxima = new int[size];
            elementNames = new StructuredQName[size];
            // Below eight entries an array-backed map is used, otherwise a hashed map; both are
            // sized one above the particle count.
            if (children.Count < 8) {
                counterMap = new IntToIntArrayMap(children.Count + 1);
            } else {
                counterMap = new IntToIntHashMap(children.Count + 1);
            }
            declarationMap = new IntHashMap<ElementDecl>(children.Count + 1);
            int ix = 0;
            // Element slots start after the wildcard slots, so the wildcards list and the minimum
            // checks can use the same indexes.
            int jx = wildcards == null ? 0 : wildcards.Count;
            foreach (Particle part in children) {
                if (part is ElementParticle) {
                    minima[jx] = part.getMinOccurs();
                    maxima[jx] = part.getMaxOccurs();
                    ElementDecl decl = ((ElementParticle) part).getDeclaration();
                    int fp = decl.getFingerprint();
                    elementNames[jx] = part.getTargetComponentName();
                    counterMap.put(fp, jx);
                    declarationMap.put(fp, decl);
                    // ensure that all possible substitutes are mapped to the same counter
                    foreach (ElementDecl sub in decl.getSubstitutionGroupMembers()) {
                        fp = sub.getFingerprint();
                        counterMap.put(fp, jx);
                        declarationMap.put(fp, sub);
                    }
                    jx++;
                } else {
                    minima[ix] = part.getMinOccurs();
                    maxima[ix] = part.getMaxOccurs();
                    ix++;
                }
            }
        }

        /*@NotNull*/

        public int[] getMaxima() {
            return maxima;
        }

        /*@NotNull*/

        public int[] getMinima() {
            return minima;
        }

        /*@NotNull*/

        public StructuredQName[] getNameCodes() {
            return elementNames;
        }

        /*@NotNull*/

        public IntToIntMap getCounterMap() {
            return counterMap;
        }

        /*@NotNull*/

        public IntHashMap<ElementDecl> getDeclarationMap() {
            return declarationMap;
        }

        /*@NotNull*/

        public IList<ElementWildcard> getWildcards() {
            // Returns a fresh empty list when there are no wildcards, so callers never see null.
            if (wildcards == null) {
                return new List<ElementWildcard>();
            }
            return wildcards;
        }

        /**
         * Method used to determine whether this <c>xs:all</c> content model
         * subsumes the content model of a derived complex type
         *
         * @param base     The content model of the base complex type (which must be <c>local::allContentModel</c> or an equivalent ExpandedGroup
         * @param sub      The derived content model to be tested
         * @param compiler the schema compiler
         * @return null if the subsumption holds
         */

        protected internal static String allSubsumes(/*@NotNull*/ UserComplexType @base, /*@NotNull*/ ComplexType sub, /*@NotNull*/ SchemaCompiler compiler) {
            ModelGroupParticle all = @base.getAllCompositor();
            // Only a user-defined complex type can be checked here; any other kind of derived type
            // is reported as an invalid restriction.
            if (sub is UserComplexType usub) {
                Particle subp = usub.makeExtendedParticle(compiler);
                return subsumesParticle(all, subp, compiler);
            }
            return "Type " + sub.getDescription() + " is not a valid restriction of a type defined using <xs:all>";
        }

        /**
         * Test subsumption of one particle by another, given an "all" group as the base
         *
         * @param all      The base group. The all group must be the top-level group of the particle
         * @param subp     The derived particle, appearing in the corresponding position in the derived complex type
         * @param compiler The schema compiler
         * @return If subp subsumes all, return null. Otherwise, a reason for the non-subsumption.
         */

        private static String subsumesParticle(/*@NotNull*/ ModelGroupParticle all, /*@NotNull*/ Particle subp, /*@NotNull*/ SchemaCompiler compiler) {

            // Unwraps groups that occur exactly once and hold a single particle, so a lone element
            // nested in such groups is compared directly.
            while (subp is ModelGroupParticle && subp.getMinOccurs() == 1 && subp.getMaxOccurs() == 1) {
                if (((ModelGroupParticle) subp).getGroup().getSimplifiedContentModel().Count != 1) {
                    break;
                }
                subp = ((ModelGroupParticle) subp).getGroup().getSimplifiedContentModel()[0];
            }

            if (subp is ElementParticle || subp is ElementWildcard) {
                // A single element or wildcard is wrapped in a one-particle sequence, so it can be
                // compared through the sequence rules.
                SequenceModelGroup dummy = new SequenceModelGroup();
                dummy.addParticle(subp);
                return ((AllModelGroup) all.getGroup()).subsumesAllOrSequence(dummy, compiler);
            } else if (subp is ModelGroupParticle) {
                ModelGroup subg = ((ModelGroupParticle) subp).getGroup();
                // The occurrence range of the derived group must lie within the base range; a base
                // maxOccurs of 0 or less skips the upper check, and -1 means unbounded.
                if (all.getMinOccurs() > subp.getMinOccurs()) {
                    return "The derived type has a lower minOccurs (" + subp.getMinOccurs() +
                            ") than the base type (" + all.getMinOccurs() + ")";
                }
                if (all.getMaxOccurs() > 0 && (subp.getMaxOccurs() == -1 || all.getMaxOccurs() < subp.getMaxOccurs())) {
                    return "The derived type has a greater maxOccurs (" + (subp.getMaxOccurs() == -1 ? "unbounded" : "" + subp.getMaxOccurs()) +
                            ") than the base type (" + all.getMaxOccurs() + ")";
                }
                if (subg is AllModelGroup || subg is SequenceModelGroup || subg is ModelGroupDefinition) {
                    return ((AllModelGroup) all.getGroup()).subsumesAllOrSequence(subg, compiler);
                } else if (subg is ChoiceModelGroup) {
                    ChoiceModelGroup cg = (ChoiceModelGroup) subg;
                    // Every branch of a choice must be a valid restriction on its own, and the
                    // first failing branch is reported by its 1-based position.
                    int i = 1;
                    foreach (Particle p1 in cg.getParticles()) {
                        String reason = subsumesParticle(all, p1, compiler);
                        if (reason != null) {
                            return (i == 1 ? "The first branch" : ("Branch " + i)) +
                                    " of the choice is not a valid restriction of the content model of the base type. " +
                                    reason;
                        }
                        i++;
                    }
                    return null;
                }
                // Only all, sequence, choice and group-definition groups are expected here.
                throw new AssertionError("Unknown class of ModelGroup " + subg.GetType().Name);
            }
            throw new AssertionError("Unknown class of particle " + subp.GetType().Name);
        }


        /**
         * Check whether the derived group (which may also be an all group) is a valid derivation of this group
         * conforming to the rules for XML Schema complex type derivation
         */


        private String subsumesAllOrSequence(ModelGroup subg, SchemaCompiler compiler) {
            // See XML Schema part 1 section 3.9. Particle Derivability; and bug 7536

            IList<Particle> children = getSimplifiedContentModel();

            // count elements will be used to keep count of occurrences of each element in the derived group

            IntHashMap<ElementParticle> uses = new IntHashMap<ElementParticle>(children.Count);
            // The counter arrays are sized by the slots from elaborate, so elaborate must have run
            // first. Wildcards and elements share one index space.
            int[] matchCounters = new int[getMinima().Length];       // indexed by counter No
            int[] maxCounters = new int[getMaxima().Length];         // indexed by counter No
            ElementParticle[] particlesByCounter = new ElementParticle[getMinima().Length];
            foreach (Particle p in children) {
                if (p is ElementParticle) {
                    int fp = ((ElementParticle) p).getDeclaration().getFingerprint();
                    uses.put(fp, (ElementParticle) p);
                    // Keeps the base particle for each element counter; substitute names that
                    // resolve to the same counter find it here.
                    particlesByCounter[counterMap.get(fp)] = (ElementParticle) p;
                }
            }

            IList<Particle> derivedParticles = subg.getSimplifiedContentModel();
            // Nested derived groups are flattened, with their occurrence bounds multiplied out,
            // before being matched against the base.
            derivedParticles = flattenParticleList(derivedParticles, 1, 1);

            for (int i = 0; i < derivedParticles.Count; i++) {
                if (derivedParticles[i] is ElementParticle) {
                    ElementParticle ep = (ElementParticle) derivedParticles[i];

                    // check that the minOccurs and maxOccurs of the particle is consistent with the base group
                    // (taking into account substitutionGroups)

                    int fp = ep.getDeclaration().getFingerprint();
                    int counter = counterMap.get(fp);
                    // A fingerprint with no counter, which is the map's default value, means
                    // neither the element nor its substitution group appears in the base.
                    if (counter == counterMap.getDefaultValue()) {
                        String display = ep.getDisplayName();
                        return "The derived type allows element " + Err.wrap(display, Err.ELEMENT) +
                                " but the base type does not";
                    }
                    // Minimums from every derived particle that maps to this counter are summed,
                    // so repeated or substituted elements count together toward the base minimum.
                    matchCounters[counter] += ep.getMinOccurs();
                    if (ep.getMaxOccurs() == -1) {
                        if (maxima[counter] != -1) {
                            String display = ep.getDisplayName();
                            return "The derived type allows unlimited occurrences of element " + Err.wrap(display, Err.ELEMENT) +
                                    " but the base type does not";
                        }
                    } else {
                        // Maximums are summed the same way. For example, two derived particles
                        // with maxOccurs 2 against a base maximum of 3 give 4, which fails.
                        maxCounters[counter] += ep.getMaxOccurs();
                        int max = getMaxima()[counter];
                        if (max != -1 && maxCounters[counter] > max) {
                            String display = ep.getDisplayName();
                            return "The derived type allows more occurrences (" + maxCounters[counter] + ") of element "
                                    + Err.wrap(display, Err.ELEMENT) +
                                    " than the base type allows (" + max + ")";
                        }
                    }

                    // check that the element in the derived group corresponds correctly to that in the base group,
                    // allowing the possibility that the element in the derived group is a substitute for the element
                    // particle declared in the base group

                    ElementDecl baseDecl = particlesByCounter[counter].getDeclaration();
                    String candidateProblem = UserComplexType.elementParticleMatches(baseDecl, ep.getDeclaration(), compiler);
                    if (candidateProblem != null) {
                        return candidateProblem;
                    }

                    // check that the two element declarations are consistent
                    try {
                        // The derived element type must derive from the base element type while
                        // respecting the block set of the base type.
                        ep.getDeclaration().getType().checkTypeDerivationIsOK(baseDecl.getType(), baseDecl.getType().getBlock());
                    } catch (SchemaException) {
                        String display = ep.getDisplayName();
                        return "The type of element " + Err.wrap(display, Err.ELEMENT) + " in the derived type is not validly " +
                                "derived from the type of the corresponding element in the base type";
                    }

                } else if (derivedParticles[i] is ElementWildcard) {
                    ElementWildcard ew = (ElementWildcard) derivedParticles[i];
                    Wildcard wild = ew.getWildcard();
                    // Follows the wildcard slot numbering from elaborate, increasing only when a
                    // wildcard in the base is visited.
                    int counter = 0;    // used to count the element wildcards of the base group
                    Wildcard baseUnion = null;
                    int maxOccurrences = 0;
                    foreach (Particle eep1 in children) {
                        if (eep1 is ElementWildcard) {
                            ElementWildcard ee1 = (ElementWildcard) eep1;
                            Wildcard ewc1 = ee1.getWildcard();
                            if (ewc1.overlaps(wild)) {
                                if (baseUnion == null) {
                                    baseUnion = ewc1;
                                } else {
                                    // Every base wildcard that overlaps the derived wildcard is
                                    // merged into one union; the derived wildcard must fit inside
                                    // that union, which is checked after the loop.
                                    baseUnion = Wildcard.makeUnion(baseUnion, ewc1, compiler.getNamePool());
                                }
                                if (baseUnion.isInexpressible()) {
                                    return "The union of the wildcards in the base type that match a wildcard in the derived type is inexpressible";
                                }
                                // Unbounded (-1) propagates: once any overlapping base wildcard is
                                // unbounded, the total stays unbounded.
                                if (ee1.getMaxOccurs() == -1 || maxOccurrences == -1) {
                                    maxOccurrences = -1;
                                } else {
                                    maxOccurrences += ee1.getMaxOccurs();
                                }
                                if (ew.getMaxOccurs() != -1) {
                                    maxCounters[counter] += ew.getMaxOccurs();
                                    int max = ee1.getMaxOccurs();
                                    if (max != -1 && maxCounters[counter] > max) {
                                        return "The derived type allows more occurrences (" + maxCounters[counter] + ") of a wildcard than the base type allows (" + max + ")";
                                    }
                                }
                                // The derived wildcard may not use a weaker processContents than
                                // an overlapping base wildcard.
                                if (ewc1.compareStrength(wild) > 0) {
                                    return "A wildcard in the derived type has a less strict processContents than the corresponding wildcard in the base type";
                                }
                            }
                            // Only a base wildcard that wholly contains the derived wildcard is
                            // credited with its minOccurs.
                            if (wild.isSubset(ewc1, getConfiguration().getNamePool())) {
                                matchCounters[counter] += ew.getMinOccurs();
                            }

                            counter++;
                        } else if (eep1 is ElementParticle) {
                            ElementParticle ep1 = (ElementParticle) eep1;
                            // If the derived wildcard also matches a named base element that the
                            // derived type does not list itself, that element must have type
                            // anyType in the base, since the wildcard admits any content for it.
                            if (ew.getWildcard().matches(ep1.getTargetComponentName(), true, getConfiguration(), null)) {
                                Boolean exactMatch = false;
                                foreach (Particle particle in derivedParticles) {
                                    if (particle is ElementParticle && particle.getTargetComponentName().Equals(ep1.getTargetComponentName())) {
                                        exactMatch = true;
                                    }
                                }
                                if (!exactMatch) {
                                    if (ep1.getDeclaration().getType() != AnyType.getInstance()) {
                                        return "The derived type contains a wildcard which matches elements named " +
                                                Err.wrap(ep1.getDisplayName(), Err.ELEMENT) +
                                                " but which allows element content that the element particle for " +
                                                Err.wrap(ep1.getDisplayName(), Err.ELEMENT) +
                                                " in the base type does not allow";
                                    }
                                }
                            }
                        }
                    }
                    if (maxOccurrences != -1) {
                        // check that max occurs of the wildcard in the derived group is consistent
                        // with the maximum over the corresponding wildcard in the base group
                        if (maxOccurrences == 0) {
                            return "A wildcard in the derived type allows elements that are not permitted by the base type";
                        } else if (ew.getMaxOccurs() == -1) {
                            return "A wildcard in the derived type allows unlimited occurrences, but the base type imposes a limit";
                        } else if (ew.getMaxOccurs() > maxOccurrences) {
                            return "A wildcard in the derived type allows more occurrences (" + ew.getMaxOccurs() +
                                    ") than the maximum allowed by the base type (" + maxOccurrences + ")";
                        }
                    }
                    // Runs only after the loop; if nothing overlapped, the earlier zero-total
                    // check has already returned.
                    if (!wild.isSubset(baseUnion, compiler.getNamePool())) {
                        return "A wildcard in the derived type allows elements that do not match any wildcard in the base type";
                    }

                } else {
                    return "?A type derived by restriction from <xs:all> must only contain element particles " +
                            "and wildcard particles in its content model";
                }
            }

            // check that the minimum occurrence constraints are satisfied

            for (int i = 0; i < children.Count; i++) {
                Particle child = children[i];
                if (child is ElementParticle) {
                    int counter = counterMap.get(((ElementParticle) child).getDeclaration().getFingerprint());
                    if (matchCounters[counter] < child.getMinOccurs()) {
                        String display = child.getTargetComponentName().getDisplayName();
                        if (matchCounters[counter] == 0) {
                            if (maxCounters[counter] == 0) {
                                return "Element " + Err.wrap(display, Err.ELEMENT) + " is mandatory in the base type, but is not permitted in the derived type";
                            }
                            return "Element " + Err.wrap(display, Err.ELEMENT) +
                                    " is mandatory in the base type, but is not mandatory in the derived type";
                        }
                        return "Element " + Err.wrap(display, Err.ELEMENT) +
                                " allows a smaller number of occurrences (" + matchCounters[counter] +
                                ") in the derived type than the minimum required by the base type (" +
                                child.getMinOccurs() + ")";
                    }
                }
            }

            if (wildcards != null) {
                for (int i = 0; i < wildcards.Count; i++) {
                    // Wildcard indexes 0..w-1 match the first slots of matchCounters, as set up in
                    // elaborate.
                    if (matchCounters[i] < wildcards[i].getMinOccurs()) {
                        if (matchCounters[i] == 0) {
                            return "A wildcard is mandatory in the base type, but is not permitted in the derived type";
                        }
                        return "A wildcard in the base type allows a smaller number of occurrences (" + matchCounters[i] +
                                ") in the derived type than the minimum required by the base type (" +
                                wildcards[i].getMinOccurs() + ")";
                    }
                }
            }

            return null;
        }

        /**
         * Flatten a list of particles by unwrapping any wrapped groups. The distinctive feature of this routine
         * is that it knows about "all" groups and behaves slightly differently in this case; it also checks
         * the UPA constraint for restrictions of "all" groups
         *
         * @param particles the list of particles to be flattened
         * @param min       A multiplier to be applied to the minOccurs of each particle
         * @param max       A multiplier to be applied to the maxOccurs of each particle
         * @return the flattened list of particles
         */

        private IList<Particle> flattenParticleList(/*@NotNull*/ IList<Particle> particles, int min, int max) {
            // This first bit is Saxon performance optimisation for the case where no flattening is needed
            if (min == 1 && max == 1) {
                // With unit multipliers and no nested groups, the input list is returned unchanged
                // rather than copied.
                Boolean flattenNeeded = false;
                foreach (Particle p in particles) {
                    if (p is ModelGroupParticle) {
                        flattenNeeded = true;
                        break;
                    }
                }
                if (!flattenNeeded) {
                    return particles;
                }
            }

            // OK, we have some work to do
            IList<Particle> plist = new List<Particle>();
            foreach (Particle p in particles) {
                if (p is ModelGroupParticle) {
                    ModelGroup mg = (ModelGroup) p.getTarget();
                    int newMin = min * p.getMinOccurs();
                    // Inside a choice any single branch may be absent, so its children get a
                    // minimum multiplier of 0.
                    if (mg is ChoiceModelGroup) {
                        newMin = 0;
                    }
                    int newMax;
                    // An unbounded maximum at any level makes every flattened maximum unbounded.
                    // For example, 2 times 3 gives 6, but 2 times -1 gives -1.
                    if (max == -1 || p.getMaxOccurs() == -1) {
                        newMax = -1;
                    } else {
                        newMax = max * p.getMaxOccurs();
                    }
                    IList<Particle> children = flattenParticleList(mg.getSimplifiedContentModel(), newMin, newMax);
                    ListUtils.AddAll(plist, children);
                } else if (min == 1 && max == 1) {
                    plist.Add(p);
                } else if (p is ElementParticle) {
                    // The particle is copied before its bounds are scaled, so the particle in the
                    // source group keeps its own minOccurs and maxOccurs.
                    ElementParticle ep = ((ElementParticle) p).copy();
                    ep.setMinOccurs(p.getMinOccurs() * min);
                    ep.setMaxOccurs(max == -1 || p.getMaxOccurs() == -1 ? -1 : p.getMaxOccurs() * max);
                    plist.Add(ep);
                } else if (p is ElementWildcard) {
                    ElementWildcard ew = ((ElementWildcard) p).copy();
                    ew.setMinOccurs(p.getMinOccurs() * min);
                    ew.setMaxOccurs(max == -1 || p.getMaxOccurs() == -1 ? -1 : p.getMaxOccurs() * max);
                    plist.Add(ew);
                }
            }
            return plist;
        }
    }
}
