using System;
using System.Collections.Generic;
using Saxon.Impl.Helpers;
using Saxon.Eej.ee.schema;
using Saxon.Ejava.util;
using Saxon.Ejava.lang;
using Saxon.Hej.lib;
using Saxon.Hej.type;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema.fsa

{
    /// <summary>
    /// An Automaton based (non-deterministic) implementation of a schema
    /// content model
    /// </summary>
    public class FiniteStateMachine
    {
        private int statesUsed;
        private AutomatonState[] states = new AutomatonState[20];
        private AutomatonState initialState;
        private readonly ISet<TermParticlePair> alphabet = new HashSet<TermParticlePair>(20);
        private Wildcard openContentWildcard;
        private bool openContentInterleaved;
        private readonly UserComplexType complexType;

        /// <summary>
        /// Creates the finite state machine, together with its initial state.
        /// </summary>
        /// <param name="type">the complex type whose content model is being modeled</param>
        /// <param name="determinized">true if this is to be a determinized finite state machine</param>
        public FiniteStateMachine(UserComplexType type, bool determinized )
        {
            complexType = type;
            if (determinized) {
                initialState = new DeterminizedState(this);
            } else {
                initialState = new NonDeterminizedState(this);
            }
        }

        /// <summary>
        /// Method called by <see cref="State"/> to allocate a state number
        /// when first used.
        /// </summary>
        /// <param name="state">state to which the state number will be allocated.</param>
        internal void allocateStateNumber(AutomatonState state)
        {
            // When the array is full its length is doubled, so 20 slots grow to 40, then 80. The
            // state number is the index at which the state is stored, and numbers are handed out
            // densely from 0.
            if (statesUsed > states.Length - 1) {
                states = Arrays.copyOf(states, statesUsed * 2);
            }
            states[statesUsed] = state;
            state.stateNumber = statesUsed++;
        }

        /// <summary>
        /// Get the type whose content model is being modelled
        /// </summary>
        /// <returns>the complexType (UserComplexType object)</returns>
        public UserComplexType getComplexType()
        {
            return complexType;
        }

        /// <summary>
        /// Get the number of states in this FSA.
        /// </summary>
        /// <returns> the number of state objects created, which is the number
        /// of States defined.
        /// </returns>
        public int getNumberOfStates()
        {
            return statesUsed;
        }

        /// <summary>
        /// Get the initial state
        /// </summary>
        /// <returns> the initial state </returns>
        public AutomatonState getInitialState()
        {
            return initialState;
        }

        /// <summary>
        /// Explicitly set the initial state
        /// </summary>
        /// <param name="initialState"> the initial state </param>
        public void setInitialState(AutomatonState initialState)
        {
            this.initialState = initialState;
        }

        /// <summary>
        /// Get a state, given its state number. The state number is not the same thing
        /// as the object reference. Every state has a state number which is its position
        /// in the array of states. But a state object can be referenced many times: specifically
        /// it can be pointed to by many different transitions.
        /// </summary>
        /// <param name="number">the state number of the state object to be returned</param>
        /// <returns>the requested state object</returns>
        public AutomatonState getState(int number)
        {
            return states[number];
        }

        /// <summary>
        /// Set an open content wildcard for the FSA. All elements not explicitly
        /// defined in the content model are matched against the wildcard. This feature
        /// is an XSD 1.1 extension.
        /// </summary>
        /// <param name="wildcard">the wildcard to be used for matching elements.</param>
        /// <param name="interleaved">If true, matching elements may be present anywhere in
        ///                    the content. If false, they may be only at the beginning or
        ///                    only at the end, according to mode.</param>
        public void setOpenContentWildcard(Wildcard wildcard, bool interleaved)
        {
            openContentWildcard = wildcard;
            openContentInterleaved = interleaved;
        }

        /// <summary>
        /// Constructs a state machine, recursively, to represent a given particle. This is
        /// then cross-referenced, by appending state to the list already built, with the endState.
        /// </summary>
        /// <param name="compiler">the schema compiler being used to compile the schema</param>
        /// <param name="particle">the particle for which the FSA is to be constructed</param>
        /// <param name="endState">the state that the new states will have a lambda-transition to</param>
        /// <param name="subjectType">the type for which this FSA is being constructed</param>
        /// <param name="machine">the finite state machine that is being constructed</param>
        /// <returns>the start state of the NFSA, which for a zero-length particle is endState</returns>
        public static NonDeterminizedState compileParticle(SchemaCompiler compiler, Particle particle,
                               NonDeterminizedState endState, UserComplexType subjectType,
                               FiniteStateMachine machine)
        {

            // We build the machine starting at the end.

            NonDeterminizedState startFragment = endState;
            int maxOccurs = particle.getMaxOccurs();
            int minOccurs = particle.getMinOccurs();

            // Only a single element or wildcard with a count above 1 gets a counting state. Model
            // groups and particles with both counts at most 1 fall through to the unrolled
            // construction below.
            if ((particle.getTerm() is ElementDecl || particle.getTerm() is Wildcard) && 
                (minOccurs > 1 || maxOccurs > 1)) {
                // A counting state is used when the count is exact, or when the particle reports
                // itself as not vulnerable. A vulnerable min..max range is unrolled instead.
                if (minOccurs == maxOccurs || !particle.isVulnerable()) {
                    // subgraph 1 (of 3):
                    // a counting state that loops back to itself on the term
                    NonDeterminizedState looper = new NonDeterminizedState(machine);

                    compileCountingTerm(particle, looper, minOccurs, maxOccurs, subjectType, compiler, machine);

                    // subgraph 2 (of 3):

                    if (minOccurs == maxOccurs) {

                        // case minOccurs == maxOccurs == N
                        // the counting state leaves via a MaxOccursTerm transition to the endState

                        Edge maxEdge = new Edge();
                        maxEdge.setTerm(Edge.MaxOccursTerm.getInstance());
                        maxEdge.setTargetState(endState);
                        looper.setMaxTransition(maxEdge);
                        // The counting state may finish only if the end state is final. The
                        // MaxOccursTerm edge is added to the alphabet so that determinization also
                        // follows it.
                        looper.setFinalState(endState.isFinalState());
                        machine.alphabet.Add(
                                new TermParticlePair(Edge.MaxOccursTerm.getInstance(), Edge.MAX_OCCURS_PARTICLE));

                    } else {

                        // case min..max: the counting state has a lambda transition to the endState

                        looper.addLambdaTransition(endState);
                    }

                    // The term is compiled once more in front of the looper. The machine therefore
                    // reads one occurrence before it enters the counting state.
                    NonDeterminizedState result = compileTerm(compiler, particle, looper, subjectType, machine);

                    // subgraph 3 (of 3):
                    // for the min = 0 case, a lambda transition allows the term to be skipped

                    if (minOccurs == 0) {
                            result.addLambdaTransition(endState);
                        }

                    return result;
                }

            }

            // Otherwise the subgraph for the term is generated once for each permitted occurrence

            int[] occurrenceLimit = compiler.getOccurrenceLimits();

            // Counts above the compiler's limits are clamped rather than unrolled. For example,
            // with limits {100, 1000}, maxOccurs 5000 becomes unbounded (-1) and minOccurs 500
            // becomes 100. This bounds the number of states the loops below create.
            if (maxOccurs > occurrenceLimit[1]) {
                compiler.warning("maxOccurs value of " + maxOccurs + " treated as unbounded", subjectType);
                maxOccurs = -1;
            }
            if (minOccurs > occurrenceLimit[0]) {
                compiler.warning("minOccurs value of " + minOccurs + " treated as " + occurrenceLimit[0], subjectType);
                minOccurs = occurrenceLimit[0];
            }

            // The unbounded case replaces startFragment. The mandatory copies added afterwards are
            // then chained in front of the loop.
            if (maxOccurs == -1) {
                // if unbounded, the equivalent is:
                // S0 -l-> loopExitState
                // S0 -term(wraps state)-> loopExitState
                // loopExitState -l-> S0
                NonDeterminizedState loopResultState = new NonDeterminizedState(machine);
                NonDeterminizedState loopExitState = compileTerm(compiler, particle, loopResultState, subjectType, machine);
                loopExitState.addLambdaTransition(startFragment);
                loopResultState.addLambdaTransition(loopExitState);
                startFragment = loopExitState;
            } else if (!(particle.getTerm() is AllModelGroup)) {

                // Each optional occurrence gets its own copy of the term plus a lambda exit to
                // endState. For example, min 2 and max 5 give 3 optional copies here and 2
                // mandatory copies below. An all group is never unrolled here, so it is compiled
                // only by the mandatory loop.
                int numSequentialStates = maxOccurs - minOccurs;
                for (int i = 0; i < numSequentialStates; i++) {
                    NonDeterminizedState exitState = compileTerm(compiler, particle, startFragment, subjectType, machine);
                    exitState.addLambdaTransition(endState);
                    startFragment = exitState;
                }
            }

            // The mandatory copies are prepended last, so they must be matched before any optional
            // or looping occurrence.
            for (int i = 0; i < minOccurs; i++) {
                startFragment = compileTerm(compiler, particle, startFragment, subjectType, machine);
            }

            return startFragment;
        }

        /// <summary>
        /// Create the non-deterministic FSA to describe a particular term for a given state. The creation of transitions
        /// for all supported terms in done here as well.
        /// </summary>
        /// <param name="compiler">the schema compiler being used to build the schema</param>
        /// <param name="particle">to be graph-wrapped</param>
        /// <param name="endState">state that this graph will be tied into</param>
        /// <param name="subjectType">the type that the fsa will be built for</param>
        /// <param name="machine">the finite state machine that is being constructed</param>
        /// <returns>the substate that will replace the existing endState (for the counter in particle)</returns>
        private static NonDeterminizedState compileTerm(SchemaCompiler compiler, Particle particle, NonDeterminizedState endState,
                            UserComplexType subjectType,
                            FiniteStateMachine machine)
        {

            Term term = particle.getTerm();

            if (term is Wildcard) {

                // Every term that labels an edge is recorded in the alphabet. Determinization only
                // explores the pairs held there.
                machine.alphabet.Add(new TermParticlePair(term, particle));

                NonDeterminizedState exitState = new NonDeterminizedState(machine);

                Edge transition = new Edge();
                transition.setTerm(term);
                transition.setParticle(particle);
                transition.setTargetState(endState);
                exitState.addWildcardTransition(compiler, transition);
                return exitState;

            } else if (term is ElementDecl) {

                machine.alphabet.Add(new TermParticlePair(term, particle));

                NonDeterminizedState exitState = new NonDeterminizedState(machine);

                Edge transition = new Edge();
                transition.setTerm(term);
                transition.setParticle(particle);
                transition.setTargetState(endState);
                exitState.addSpecificTransition(transition, compiler);

                int fingerprint = ((ElementDecl)term).getFingerprint();
                // Each substitution group member other than the head gets its own edge to the same
                // target. Members are compared by fingerprint, which skips the head, but every
                // member, head included, is told that this type uses it.
                foreach (ElementDecl subElement in ((ElementDecl)term).getSubstitutionGroupMembers()) {
                    if (subElement.getFingerprint() != fingerprint) {
                        transition = new Edge();
                        transition.setTerm(subElement);
                        machine.alphabet.Add(new TermParticlePair(subElement, particle));
                        transition.setParticle(particle);
                        transition.setTargetState(endState);
                        exitState.addSpecificTransition(transition, compiler);
                    }
                    subElement.registerComplexTypeUsingThisElement(subjectType);
                }
                return exitState;

            } else if (term is ChoiceModelGroup || term is AllModelGroup) {

                NonDeterminizedState exitState = new NonDeterminizedState(machine);
                foreach (Particle child in ((ModelGroup)term).getParticles()) {
                    NonDeterminizedState subExit = compileParticle(compiler, child, endState, subjectType, machine);
                    exitState.addLambdaTransition(subExit);
                }
                return exitState;

            } else if (term is SequenceModelGroup || term is ModelGroupDefinition) {

                NonDeterminizedState exitState = endState;

                // build the sequence "in reverse order".

                IList<Particle> particleArray = new List<Particle>(10);
                foreach (Particle child in ((ModelGroup)term).getParticles()) {
                    particleArray.Insert(0, child);
                }

                foreach (Particle child in particleArray) {
                    exitState = compileParticle(compiler, child, exitState, subjectType, machine);
                }
                return exitState;
            } else

                throw new IllegalStateException("Unknown type of term " + term.GetType());
        }

        /// <summary>
        /// A special handling if min and max occurs are integers and between them (not degenerate,
        /// unbounded or exact).
        /// </summary>
        /// <param name="particle">the particle to wrap be wrapped</param>
        /// <param name="countingState">the new "looping" state that is being created /defined</param>
        /// <param name="min">minOccurs @int</param>
        /// <param name="max">maxOccurs @int</param>
        /// <param name="subjectType">the type for which this is being made</param>
        /// <param name="compiler">the schema compiler that is being used to build the schema</param>
        /// <param name="machine">the finite state machine that is being constructed</param>
        private static void compileCountingTerm(Particle particle, NonDeterminizedState countingState, int min, int max, UserComplexType subjectType,
                                    SchemaCompiler compiler, FiniteStateMachine machine)
        {

            Term term = particle.getTerm();

            machine.alphabet.Add(new TermParticlePair(term, particle));

            Edge transition = new Edge();
            transition.setTerm(term);
            transition.setParticle(particle);
            transition.setTargetState(countingState);

            // The min and max are stored on the state itself, and counting happens at run time
            // rather than through extra states.
            countingState.setLimits(min, max);

            // Any term that is not an element declaration is treated as a wildcard here. Callers
            // only pass element declarations or wildcards.
            if (term is ElementDecl) {

                countingState.addSpecificTransition(transition, compiler);

                int fingerprint = ((ElementDecl)term).getFingerprint();
                foreach (ElementDecl element in ((ElementDecl)term).getSubstitutionGroupMembers()) {
                    if (element.getFingerprint() != fingerprint) {
                        machine.alphabet.Add(new TermParticlePair(element, particle));
                        transition = new Edge();
                        transition.setParticle(particle);
                        transition.setTerm(element);
                        transition.setTargetState(countingState);
                        countingState.addSpecificTransition(transition, compiler);
                    }
                    element.registerComplexTypeUsingThisElement(subjectType);
                }
            } else {
                countingState.addWildcardTransition(compiler, transition);
            }
        }

        /// <summary>
        /// Display the FSA for diagnostics. Show all states and transitions
        /// </summary>
        /// <param name="err">the logger to which the diagnostics are written</param>
        public void display(Logger err)
        {
            err.info("Initial state: " + initialState.stateNumber);

            // The states are displayed in reverse order of their state numbers.

            for (int i = statesUsed - 1; i >= 0; i--) {
                states[i].displayState(err);
            }
        }

        /// <summary>
        /// Test to see if base machine "subsumes" sub machine, which is the XSD definition of type
        /// restriction.
        /// </summary>
        /// <param name="base">base content finite state machine</param>
        /// <param name="sub">derived (sub-type) content finite state machine</param>
        /// <param name="compiler">schema compiler</param>
        /// <returns>null if derived type is OK with respect to the base
        /// type, else a representation of the problem.</returns>
        public static string subsumesMachine(FiniteStateMachine @base, FiniteStateMachine sub, SchemaCompiler compiler)
        {

            IList<State[]> active = new List<State[]>(30);
            IList<State[]> done = new List<State[]>(30);

            ISet<State> finishingStates = new HashSet<State>(30);
            // Empty content is checked first. A derived type whose initial state may end must be
            // matched by a base type whose initial state may also end.
            if (sub.initialState.isFinalState() && sub.initialState.getMinOccurs() <= 0) {
                finishingStates.Add(sub.initialState);
                if (!(@base.initialState.isFinalState() && @base.initialState.getMinOccurs() <= 0)) {
                    return "The derived type permits empty content, but the base type does not";
                }
            }
            // Each pair holds a base state and a sub state. The loop walks the product of the two
            // machines, driven by the sub machine's edges.
            State[] blanket = {@base.getInitialState(), sub.getInitialState()};
            active.Add(blanket);

            // The head of active is processed, then moved to done. A pair already in either list
            // is never queued again, so the loop ends on a finite product.
            while (active.Count != 0) {

                State[] entry = active[0];

                State baseState = entry[0];
                State subState = entry[1];

                foreach (Edge edge in subState.getEdges()) {
                    State targetSubState;
                    try {
                        targetSubState = edge.makeTransition(subState);
                    } catch (ValidationException) {
                        throw new AssertionError("Invalid derived transition");
                    }

                    if (targetSubState.isFinalState()) {
                        finishingStates.Add(targetSubState);
                    }

                    Edge matchingBaseEdge = null;
                    if (edge.getTerm() is ElementDecl) {
                        matchingBaseEdge = baseState.getTransition(((ElementDecl)edge.getTerm()).getFingerprint(),
                                                                                         @base.complexType);
                        // The sentinel "No match" covers a missing base edge. The strings returned
                        // by matches are compared against the literals "No match" and "Not final"
                        // below.
                        String problem = "No match";
                        if (matchingBaseEdge != null) {
                            try {
                                problem = matchingBaseEdge.matches(edge, compiler);
                            } catch (MissingComponentException err) {
                                return "Cannot prove the restriction is valid, because there are missing schema components. " +
                                        err.Message;
                            }
                        }
                        if (problem == null) {
                            // the element matches
                        } else if (problem.Equals("No match")) {
                            return "The restricted type allows element " + ((ElementDecl)edge.getTerm()).getDisplayName() +
                                   " where the base type does not";
                        } else if (problem.Equals("Not final")) {
                            return "The restricted type allows the content to finish after element " + ((ElementDecl)edge.getTerm()).getDisplayName() +
                                    " where the base type does not";
                        } else {
                            return "The definition of element " + ((ElementDecl)edge.getTerm()).getDisplayName() +
                                   " differs between the restricted type and the base type. " + problem;
                        }

                    } else {
                        // wild card
                        Edge[] edges = baseState.getWildcardEdges();
                        bool pass = false;
                        string last = null;
                        // A sub wildcard passes if any base wildcard edge accepts it. The message
                        // from the last failure is reported when none does.
                        foreach (Edge baseEdge in edges) {
                            matchingBaseEdge = baseEdge;
                            try {
                                last = matchingBaseEdge.matches(edge, compiler);
                            } catch (MissingComponentException err) {
                                return "Cannot prove the restriction is valid, because there are missing schema components. " +
                                        err.Message;
                            }
                            if (last == null) {
                                pass = true;
                                break;
                            }
                        }
                        if (!pass) {
                            return "The restricted type allows xs:any content that is not allowed by the base type. " + last;
                        }
                    }

                    bool seen = false;
                    State[] nextBlanket;
                    try {
                        // matchingBaseEdge is never null here, because any failure above has
                        // already returned. A ValidationException while advancing the base state
                        // means that its count limits were exceeded.
                        nextBlanket = new State[2] {
                                matchingBaseEdge.makeTransition(baseState), targetSubState
                            };
                    } catch (ValidationException) {
                        return "Occurrence limits on the restricted type exceed those on base type";
                    }
                    foreach (State[] testBlanket in active) {
                        if (testBlanket[0].Equals(nextBlanket[0]) && testBlanket[1].Equals(nextBlanket[1])) {
                            seen = true;
                            break;
                        }
                    }
                    foreach (State[] testBlanket in done) {
                        if (testBlanket[0].Equals(nextBlanket[0]) && testBlanket[1].Equals(nextBlanket[1])) {
                            seen = true;
                            break;
                        }
                    }
                    if (!seen) {
                        active.Add(nextBlanket);
                    }

                }
                ListUtils.Remove(active, 0);

                done.Add(entry);

            }

            // Every sub state that can end must never be paired with a base state that cannot end.
            foreach (State state in finishingStates) {
                IEnumerator<State[]> iter = done.GetEnumerator();
                bool matching = false;
                while (iter.MoveNext()) {
                    var doneEntry = iter.Current;
                if (doneEntry[1].Equals(state) && !doneEntry[0].isFinalState()) {
                    matching = true;
                    break;
                }
                }
                if ( matching ) {
                    return "The restricted type allows a final state that is not allowed by the base type";
                }
            }

            return null;
        }

        /// <summary>
        /// Turn a non-deterministic FSA into a deterministic one.
        /// </summary>
        /// <param name="compiler">the schema compiler being used</param>
        /// <param name="nfsa">the non-deterministic finite state machine</param>
        /// <returns>the equivalent deterministic finite state machine</returns>
        public static FiniteStateMachine determinize(SchemaCompiler compiler, FiniteStateMachine nfsa)
        {
            FiniteStateMachine dfsa = new FiniteStateMachine(nfsa.complexType, true);
            dfsa.setOpenContentWildcard(nfsa.openContentWildcard, nfsa.openContentInterleaved);

            LinkedList<AutomatonState> unprocessed = new LinkedList<AutomatonState>();
            Dictionary<IntSet, AutomatonState> unprocessedIndex = new Dictionary<IntSet, AutomatonState>(20);
            DeterminizedState initial = (DeterminizedState) dfsa.getInitialState();
            // The DFA's initial state is the lambda closure of the NFA's initial state. Provenance
            // sets, keyed by state numbers, identify DFA states, so equal closures map to one DFA
            // state.
            initial.setProvenance(lambdaClosure(new MonoIterator<AutomatonState>(nfsa.getInitialState())));
            initial.setFinalState(containsFinalState(nfsa, initial.getProvenance()));
            initial.setLimits(nfsa.getInitialState().getMinOccurs(),
                              nfsa.getInitialState().getMaxOccurs());
            unprocessed.AddLast(initial);
            MapUtils.Put(unprocessedIndex, initial.getProvenance(), initial);

            while (unprocessed.Count != 0) {
                DeterminizedState dState = (DeterminizedState) LinkedListUtils.PollFirst(unprocessed);
                // Each alphabet pair is tried from every DFA state, and only non-empty reachable
                // sets produce an edge.
                foreach (TermParticlePair pair in nfsa.alphabet) {
                    var particle = pair.particle;
                    var term = pair.term;
                    ISet<AutomatonState> reachable = dState.reachableStates(pair, nfsa);
                    if (reachable.Count != 0) {
                        IntSet closure = lambdaClosure(reachable.GetEnumerator());
                        DeterminizedState targetState =
                            (DeterminizedState) MapUtils.Get(unprocessedIndex, closure);
                        if (targetState == null) {
                            targetState = new DeterminizedState(dfsa);
                            targetState.setProvenance(closure);
                            targetState.setFinalState(containsFinalState(nfsa, closure));
                            // The DFA state takes the limits of the first counting state in its
                            // closure, or {-1, -1} when the closure has none.
                            int[] limits = getOccurrenceLimits(nfsa, closure);
                            targetState.setLimits(limits[0], limits[1]);
                            unprocessed.AddLast(targetState);
                            MapUtils.Put(unprocessedIndex, closure, targetState);
                        }
                        dState.addEdge(compiler, term, particle, targetState);
                    }
                }
            }

            // Get rid of the provenances to save space

            for (int i = dfsa.getNumberOfStates() - 1; i >= 0; i--) {
                ((DeterminizedState) dfsa.getState(i)).setProvenance(null);
            }
            return dfsa;
        }

        private static bool containsFinalState(FiniteStateMachine machine, IntSet states)
        {
            IntIterator iter = states.iterator();
            while (iter.hasNext()) {
                int sn = iter.next();
                // Conditional finality counts here, so a closure ending in a counting state is
                // marked final.
                if (machine.getState(sn).isConditionallyFinalState()) {
                    return true;
                }
            }
            return false;
        }

        private static int[] getOccurrenceLimits(FiniteStateMachine machine, IntSet states)
        {
            IntIterator iter = states.iterator();
            while (iter.hasNext()) {
                int sn = iter.next();
                AutomatonState s = machine.getState(sn);
                if (s.getMinOccurs() != -1) {
                    return new int[] {s.getMinOccurs(), s.getMaxOccurs()};
                }
            }
            return new int[] {-1, -1};
        }

        /// <summary>
        /// Get the open content wildcard
        /// </summary>
        /// <returns>the wildcard, or null if open content has not been specified for this content model</returns>
        public Wildcard getOpenContentWildcard()
        {
            return openContentWildcard;
        }

        /// <summary>
        /// Determine whether open content elements may be interleaved with
        /// elements in the main content model, or whether, according to mode, they are confined to the beginning
        /// or end
        /// </summary>
        /// <returns>true if interleaving of open content elements is permitted</returns>
        public bool isOpenContentInterleaved()
        {
            return openContentInterleaved;
        }

        /// <summary>
        /// Compute lambda closure of a set of FSA states. This closure of
        /// a set S is defined to be the set of states that are reachable from
        /// any state in S by following a series of zero or more lambda transitions.
        /// This method computes the closure whether or not S is closed.
        /// </summary>
        /// <param name="T_iter">iterator over the set of FSA states for which the closure is to be computed.</param>
        /// <returns>The set of state numbers of the states in the lambda closure. Each state in the closure is
        ///          represented just once.</returns>

        private static IntSet lambdaClosure(IEnumerator<AutomatonState> T_iter)
        {
            Stack<AutomatonState> stateStack = new Stack<AutomatonState>();
            IntRangeSet closureMask = new IntRangeSet();
            while (T_iter.MoveNext()) {
                var s = T_iter.Current;
                // Only non-determinized states are expected here, because lambda transitions exist
                // only on them.
                NonDeterminizedState t = (NonDeterminizedState)s;
                int stateNumber = t.stateNumber;
                closureMask.add(stateNumber);
                stateStack.Push(t);
            }

            while (stateStack.Count != 0) {
                NonDeterminizedState state = (NonDeterminizedState)stateStack.Pop();
                IList<AutomatonState> lambdaTransitions = state.getLambdaTransitions();
                if (lambdaTransitions != null) {
                    foreach (AutomatonState newState in lambdaTransitions) {
                        // add returns false for a state number already present, so each state is
                        // pushed at most once and lambda cycles terminate.
                        if (closureMask.add(newState.stateNumber)) {
                            stateStack.Push(newState);
                        }
                    }
                }
            }
            return closureMask;
        }

        /// <summary>
        /// Serialize a finite state machine for export or debugging
        /// </summary>
        /// <param name="serializer">responsible for the output format</param>

        public void serialize(SchemaModelSerializer serializer)
        {
            serializer.startElement("finiteStateMachine");
            serializer.emitAttribute("initialState", "" + initialState.getStateNumber());
            for (int i = 0; i < statesUsed; i++) {
                states[i].serialize(serializer);
            }
            serializer.endElement();
        }

        /// <summary>
        /// Helper class to associate a term and a defining particle. This simplifies the alphabet.
        /// </summary>
        protected internal class TermParticlePair
        {
            public Term term;
            public Particle particle;

            internal TermParticlePair(Term t, Particle p)
            {
                term = t;
                particle = p;
            }

            public override bool Equals(object obj)
            {
                // Equality compares references, not values. Two pairs are equal only when they
                // hold the same term object and the same particle object.
                return obj is TermParticlePair
                       ? (object)term == (object)((TermParticlePair)obj).term && (object)particle == (object)((TermParticlePair)obj).particle
                       : false;
            }

            public override int GetHashCode()
            {
                return term.GetHashCode() ^ particle.GetHashCode();
            }
        }
    }
}
