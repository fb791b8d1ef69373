using System.Collections.Generic;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A state of the deterministic automaton made from a non-deterministic one. While the machine
	/// is being built, its provenance is the set of numbers of the non-deterministic states that it
	/// stands for.
	/// </summary>
	public class DeterminizedState : AutomatonState
	{
		private IntSet provenance;

		/// <summary>Create a state belonging to the given (deterministic) machine.</summary>
		public DeterminizedState(FiniteStateMachine machine) : base(machine) {}

		public void setProvenance(IntSet provenance)
		{
			this.provenance = provenance;
		}

		public IntSet getProvenance()
		{
			return provenance;
		}

		/// <summary>
		/// The states of the non-deterministic machine reached from any state of this state's
		/// provenance by an edge labelled with the pair's term and particle. The pair of
		/// Edge.MaxOccursTerm follows the after-max edges of counting states.
		/// </summary>
		internal ISet<AutomatonState> reachableStates(FiniteStateMachine.TermParticlePair pair, FiniteStateMachine nfsa)
		{
			ISet<AutomatonState> result = new HashSet<AutomatonState>();
			IntIterator iter = provenance.iterator();
			while (iter.hasNext()) {
				AutomatonState s = nfsa.getState(iter.next());
				if (pair.term is Edge.MaxOccursTerm) {
					Edge max = s.getMaxTransition();
					if (max != null) {
						result.Add(max.getTargetState());
					}
					continue;
				}
				foreach (Edge e in s.getAllEdges()) {
					if ((object)e.getTerm() == (object)pair.term && (object)e.getParticle() == (object)pair.particle) {
						result.Add(e.getTargetState());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Add an edge to the target state labelled with the term: the after-max edge for
		/// Edge.MaxOccursTerm, an element edge for an element declaration, else a wildcard edge.
		/// </summary>
		public void addEdge(SchemaCompiler compiler, Term term, Particle particle, DeterminizedState target)
		{
			Edge edge = new Edge();
			edge.setTerm(term);
			edge.setParticle(particle);
			edge.setTargetState(target);
			if (term is Edge.MaxOccursTerm) {
				setMaxTransition(edge);
			} else if (term is ElementDecl) {
				addSpecificTransition(edge, compiler);
			} else {
				addWildcardTransition(compiler, edge);
			}
		}
	}
}
