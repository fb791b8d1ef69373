using System;
using System.Collections.Generic;
using System.Text;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.schema.fsa {
	/// <summary>
	/// A state of a finite state machine that models a content model. It holds its element edges
	/// (indexed by element fingerprint), its wildcard edges, and for a counting state the
	/// occurrence limits and the edge taken once the maximum count is reached.
	/// </summary>
	public abstract class AutomatonState : State
	{
		/// <summary>The position of this state in its machine, allocated when the state is made.</summary>
		public int stateNumber;

		private readonly FiniteStateMachine machine;
		private bool finalState;
		private readonly List<Edge> specificEdges = new List<Edge>(4);
		private readonly Dictionary<int, Edge> edgesByFingerprint = new Dictionary<int, Edge>(4);
		private readonly List<Edge> wildcardEdges = new List<Edge>(1);
		private Edge maxTransition;
		private int minOccurs = -1;
		private int maxOccurs = -1;

		/// <summary>
		/// Create a state belonging to the given machine; the machine allocates its state number.
		/// </summary>
		protected AutomatonState(FiniteStateMachine machine)
		{
			this.machine = machine;
			machine.allocateStateNumber(this);
		}

		public FiniteStateMachine getMachine()
		{
			return machine;
		}

		public int getStateNumber()
		{
			return stateNumber;
		}

		public void setFinalState(bool isFinal)
		{
			finalState = isFinal;
		}

		/// <summary>
		/// Whether the content may end here without condition. A counting state whose minimum is
		/// above zero is final only once enough occurrences have been counted (see CountingState).
		/// </summary>
		public bool isFinalState()
		{
			return finalState && minOccurs <= 0;
		}

		/// <summary>
		/// Whether the content may end here provided the occurrence limits of a counting state are
		/// met. For a state without limits this is the same as isFinalState.
		/// </summary>
		public bool isConditionallyFinalState()
		{
			return finalState;
		}

		/// <summary>Set the occurrence limits of a counting state; -1 as max means unbounded.</summary>
		public void setLimits(int min, int max)
		{
			minOccurs = min;
			maxOccurs = max;
		}

		/// <summary>The minimum count of a counting state, or -1 if this is not a counting state.</summary>
		public int getMinOccurs()
		{
			return minOccurs;
		}

		/// <summary>The maximum count of a counting state, or -1 if unbounded or not counting.</summary>
		public int getMaxOccurs()
		{
			return maxOccurs;
		}

		/// <summary>True if this state counts the occurrences of its looping term.</summary>
		public bool requiresCounter()
		{
			return minOccurs != -1;
		}

		/// <summary>
		/// Set the edge that is taken automatically when a counting state reaches its maximum
		/// count (its term is Edge.MaxOccursTerm).
		/// </summary>
		public void setMaxTransition(Edge edge)
		{
			maxTransition = edge;
		}

		public Edge getMaxTransition()
		{
			return maxTransition;
		}

		/// <summary>
		/// Add an edge whose term is an element declaration. In a deterministic machine two edges
		/// for the same element name that come from different particles break the unique particle
		/// attribution rule and stop the compile.
		/// </summary>
		public void addSpecificTransition(Edge edge, SchemaCompiler compiler)
		{
			ElementDecl decl = (ElementDecl)edge.getTerm();
			int fp = decl.getFingerprint();
			if (edgesByFingerprint.TryGetValue(fp, out Edge existing)) {
				if (existing == edge) {
					return;
				}
				if (this is DeterminizedState && compiler != null && existing.getParticle() != null &&
						edge.getParticle() != null && existing.getParticle() != edge.getParticle()) {
					throw new SchemaException("The content model is not deterministic (cos-nonambig): element " +
							decl.getDisplayName() + " can match more than one particle");
				}
			} else {
				edgesByFingerprint[fp] = edge;
			}
			foreach (Edge w in wildcardEdges) {
				checkCompetingWildcard(compiler, w, edge);
			}
			specificEdges.Add(edge);
		}

		/// <summary>Add an edge whose term is a wildcard.</summary>
		public void addWildcardTransition(SchemaCompiler compiler, Edge edge)
		{
			if (!wildcardEdges.Contains(edge)) {
				foreach (Edge e in getEdges()) {
					checkCompetingWildcard(compiler, edge, e);
				}
				wildcardEdges.Add(edge);
			}
		}

		/// <summary>
		/// In a deterministic machine a wildcard edge competes with an edge of another particle whose
		/// wildcard overlaps it, or, under XSD 1.0 only, whose element it matches (XSD 1.1 lets the
		/// element declaration win). Either breaks unique particle attribution and stops the compile.
		/// </summary>
		private void checkCompetingWildcard(SchemaCompiler compiler, Edge wildcardEdge, Edge other)
		{
			if (!(this is DeterminizedState) || compiler == null || other.getParticle() == wildcardEdge.getParticle()) {
				return;
			}
			Wildcard w = (Wildcard)wildcardEdge.getTerm();
			Configuration config = compiler.getConfiguration();
			if (other.getTerm() is Wildcard ? w.overlaps((Wildcard)other.getTerm()) :
					config.getXsdVersion() == Configuration.XSD10 &&
					w.matches(((ElementDecl)other.getTerm()).getFingerprint(), true, config, machine.getComplexType())) {
				throw new SchemaException("The content model is not deterministic (cos-nonambig): " +
						"a wildcard and another particle can match the same element");
			}
		}

		public Edge getTransition(int token, UserComplexType type)
		{
			if (edgesByFingerprint.TryGetValue(token, out Edge edge)) {
				return edge;
			}
			if (wildcardEdges.Count != 0) {
				UserComplexType parent = type ?? machine.getComplexType();
				foreach (Edge w in wildcardEdges) {
					if (((Wildcard)w.getTerm()).matches(token, true, parent.getConfiguration(), parent)) {
						return w;
					}
				}
			}
			return null;
		}

		public Edge[] getWildcardEdges()
		{
			return wildcardEdges.ToArray();
		}

		public IEnumerable<Edge> getEdges()
		{
			List<Edge> all = new List<Edge>(specificEdges.Count + wildcardEdges.Count);
			all.AddRange(specificEdges);
			all.AddRange(wildcardEdges);
			return all;
		}

		/// <summary>All edges including those that repeat an element name (used in determinization).</summary>
		internal IList<Edge> getAllEdges()
		{
			List<Edge> all = new List<Edge>(specificEdges.Count + wildcardEdges.Count + 1);
			all.AddRange(specificEdges);
			all.AddRange(wildcardEdges);
			if (maxTransition != null) {
				all.Add(maxTransition);
			}
			return all;
		}

		public string listAllowedElements()
		{
			ISet<string> names = new SortedSet<string>(StringComparer.Ordinal);
			foreach (Edge e in specificEdges) {
				names.Add(((ElementDecl)e.getTerm()).getDisplayName());
			}
			if (names.Count == 0 && wildcardEdges.Count == 0) {
				return isConditionallyFinalState() ? "No further elements are allowed here." : "";
			}
			StringBuilder sb = new StringBuilder(64);
			if (names.Count != 0) {
				sb.Append("Allowed here: ");
				sb.Append(string.Join(", ", names));
				if (wildcardEdges.Count != 0) {
					sb.Append(", or an element matching an xs:any wildcard");
				}
			} else {
				sb.Append("Allowed here: an element matching an xs:any wildcard");
			}
			sb.Append('.');
			return sb.ToString();
		}

		/// <summary>Write this state and its edges to the logger, for diagnostics.</summary>
		public void displayState(Logger err)
		{
			StringBuilder sb = new StringBuilder(64);
			sb.Append("State ").Append(stateNumber);
			if (finalState) {
				sb.Append(minOccurs > 0 ? " (final when count reached)" : " (final)");
			}
			if (minOccurs != -1) {
				sb.Append(" counting ").Append(minOccurs).Append("..").Append(maxOccurs == -1 ? "unbounded" : "" + maxOccurs);
			}
			err.info(sb.ToString());
			foreach (Edge e in getEdges()) {
				err.info("   " + e.ToString());
			}
			if (maxTransition != null) {
				err.info("   after max -> " + maxTransition.getTargetState().stateNumber);
			}
			displayLambdaTransitions();
		}

		/// <summary>Show the lambda transitions of the state, if it has any (a non-determinized state).</summary>
		public virtual void displayLambdaTransitions() {}

		/// <summary>
		/// Write the state to an SCM export: its number, finality, occurrence limits, the target of
		/// its after-max edge, and one edge element per element or wildcard edge.
		/// </summary>
		public void serialize(SchemaModelSerializer serializer)
		{
			serializer.startElement("state");
			serializer.emitAttribute("nr", "" + stateNumber);
			serializer.emitAttribute("final", finalState ? "true" : "false");
			if (minOccurs != -1) {
				serializer.emitAttribute("minOccurs", "" + minOccurs);
				serializer.emitAttribute("maxOccurs", maxOccurs == -1 ? "unbounded" : "" + maxOccurs);
			}
			if (maxTransition != null) {
				serializer.emitAttribute("afterMax", "" + maxTransition.getTargetState().getStateNumber());
			}
			foreach (Edge e in getEdges()) {
				serializer.startElement("edge");
				serializer.emitAttribute("term", serializer.getId((Saxon.Hej.type.SchemaComponent)e.getTerm(), false));
				serializer.emitAttribute("to", "" + e.getTargetState().getStateNumber());
				serializer.endElement();
			}
			serializer.endElement();
		}
	}
}
